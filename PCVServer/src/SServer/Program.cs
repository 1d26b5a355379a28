/*
 * The media server's start: start({program folder, port, media folder, "1234"}) loads Server.xml,
 * opens the log and runs the HTTP server on the port with the pages of SServer.cssp, until the
 * process ends. A page is asked for by its class name with the .cssp extension (/drv.cssp); the
 * segments of a live stream (/<id>-<n>.ts) go to Live, any other path to Default (a file of the
 * media folder).
 */
using System;
using System.IO;
using System.Threading;

namespace SServer
{
    public class Program
    {
        public static Http.Config Config;
        public static Common.LogFile Log;

        public static void start(string[] args)
        {
            string appPath = args[0];
            int port = int.Parse(args[1]);
            string folder = System.IO.Path.GetFullPath(args[2]);

            Log = new Common.LogFile(Common.Path.MapPath("/PCVServer.log", appPath));
            Config = new Http.Config();
            Config.Load(Common.Path.MapPath("/Server.xml", appPath));
            Directory.CreateDirectory(Config.TEMP_PATH);

            // ffmpegs.exe 는 프로그램 폴더에서 이름만으로 실행됨 (Mono 는 현재 폴더에서 찾음)
            Environment.CurrentDirectory = Config.APP_PATH;

            Http.HttpServer server = new Http.HttpServer(CreatePage, new global::cssp.Server(folder, Config.TEMP_PATH));
            server.Start(port);
            Log.WriteLine("PCVServer port {0} folder '{1}'", port, folder);

            Thread.Sleep(Timeout.Infinite);
        }

        public static global::cssp._Base CreatePage(string name)
        {
            if (name.EndsWith(".cssp", StringComparison.OrdinalIgnoreCase))
            {
                string className = System.IO.Path.GetFileNameWithoutExtension(name);
                foreach (Type type in typeof(Program).Assembly.GetTypes())
                {
                    if (type.Namespace == "SServer.cssp" && type.IsSubclassOf(typeof(cssp._Base))
                        && string.Equals(type.Name, className, StringComparison.OrdinalIgnoreCase))
                        return (global::cssp._Base)Activator.CreateInstance(type);
                }
            }
            else if (name.EndsWith(".ts", StringComparison.OrdinalIgnoreCase))
            {
                return new cssp.Live();
            }
            return new cssp.Default();
        }
    }
}
