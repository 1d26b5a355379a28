/*
 * Enumerates the categories a file can be perceived as, starting with None.
 */
namespace Common
{
	public enum PerceivedTypes
	{
		None,
		Image,
		Text,
		Audio,
		Video,
		Compressed,
		System
	}
}
