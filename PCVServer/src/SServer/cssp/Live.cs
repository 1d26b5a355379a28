/*
 * Live streaming of a video of the media folder. /live.cssp?file=<path>&id=<id> prepares an
 * HttpStreaming (kept in the client's session, where StopLive finds it) and answers its m3u8 playlist
 * of /<id>-<n>.ts segments. A request for a segment starts ffmpeg at that segment when it lies outside
 * the running window, waits until ffmpeg has finished the segment and sends it.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace SServer.cssp
{
    public class Live : _Base
    {
        public override bool UseThread() {
            return true;
        }

        public override void PageLoad()
        {
            if (Request.Page.EndsWith(".ts", StringComparison.OrdinalIgnoreCase))
                Segment();
            else
                Playlist();
        }

        private void Playlist()
        {
            string id = Request["id"];
            string file = Request["file"];
            if (id == null || file == null)
            {
                Response.Close();
                return;
            }

            var old = (HttpStreaming)Session["HttpStreaming"];
            if (old != null)
            {
                Session["HttpStreaming"] = null;
                old.Quit();
                old.DeleteTS_DirBat();
            }

            var ms = new HttpStreaming();
            try
            {
                ms.Prepare(id, file, Server.MapPath("/"));
            }
            catch (Exception ex)
            {
                Program.Log.WriteException(ex);
                Response.Close();
                return;
            }
            Session["HttpStreaming"] = ms;

            Response.AddHeader("HTTP/1.1 200 OK");
            Response.AddHeader("Content-Type: application/vnd.apple.mpegurl");
            Response.AddHeader("Content-Length: " + Encoding.UTF8.GetByteCount(ms.M3u8));
            Response.AddHeader("");
            Response.WriteHeader();
            Response.Write(ms.M3u8);
            Response.Close();
        }

        private void Segment()
        {
            var ms = (HttpStreaming)Session["HttpStreaming"];
            if (ms == null || !Request.Page.StartsWith("/" + ms.Id + "-"))
            {
                Response.WriteFile(Server.MapPath(Request.Page), false);
                Response.Close();
                return;
            }

            int index = ms.IndexFromName(Request.Page);
            lock (ms)
            {
                if (ms.TSStartIndex == -1 || index < ms.TSStartIndex || index >= ms.TSStartIndex + 40)
                {
                    ms.Quit();
                    ms.Start(index);
                }
            }

            // ffmpeg 은 시작한 곳부터 0, 1, 2 ... 로 파일을 만들고, 다 쓴 파일을 <id>.lst 에 적음
            string name = ms.Id + "-" + (index - ms.TSStartIndex) + ".ts";
            string list = System.IO.Path.Combine(ms.TSPath, ms.Id + ".lst");
            for (int i = 0; i < 600 && !Listed(list, name); i++)
                Thread.Sleep(100);

            if (ms.IsValidIndex(index))
                ms.NextIndex();
            Response.WriteFile(System.IO.Path.Combine(ms.TSPath, name), false);
            Response.Close();
        }

        private static bool Listed(string list, string name)
        {
            try
            {
                using (var reader = new StreamReader(new FileStream(list, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        if (line.Trim() == name) return true;
                }
            }
            catch (IOException)
            {
            }
            return false;
        }
    }
}
