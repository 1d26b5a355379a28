/*
 * Code behind the chat room screen (form/Chat.jalsafen).
 */
using System.IO;

namespace JalvoVan.IxneLio
{
    public class Chat
    {
        /// <summary>
        /// True when the path names an existing folder, as a dropped project folder does.
        /// </summary>
        public static bool IsFolder(string path)
        {
            return Directory.Exists(path);
        }
    }
}
