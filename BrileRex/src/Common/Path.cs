/*
 * Maps paths of the form "/a/b" under the program folder or under another root folder.
 */
namespace Common
{
    public class Path
    {
        /// <summary>
        /// The folder of the program's assembly, without a trailing slash.
        /// </summary>
        public static string AppPath
        {
            get { return System.IO.Path.GetDirectoryName(typeof(Path).Assembly.Location); }
        }

        public static string MapPath(string path)
        {
            return MapPath(path, AppPath);
        }

        public static string MapPath(string path, string root)
        {
            root = root.TrimEnd('/', '\\');
            if (!path.StartsWith("/") && !path.StartsWith("\\")) path = "/" + path;
            return root + path;
        }
    }
}
