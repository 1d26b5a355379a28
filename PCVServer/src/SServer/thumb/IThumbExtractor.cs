/*
 * Writes a scaled thumbnail of src to target, returning success.
 */
namespace SServer.thumb
{
    internal interface IThumbExtractor
    {
        bool SaveThumbnail(string src, string target, int reqWidth, int reqHeight);
    }
}
