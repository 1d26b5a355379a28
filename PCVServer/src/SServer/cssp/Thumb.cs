/*
 * Builds a JPEG thumbnail for an image or video file and sends it back. Width and height come from
 * the query string; missing values or values below 8 become 48. Images go through ThumbXP, while
 * videos use ffmpegs.exe to grab one frame 3 seconds in at the requested size. The result goes to
 * a temp file with a unique name, which is sent and then deleted. A path with no extension, an
 * unknown extension or a failed image thumbnail closes the response with no body.
 */
using System;
using System.Diagnostics;
using SServer.thumb;

namespace SServer.cssp
{
    public class Thumb : _Base
    {
		public override bool UseThread() {
			return true;
		}

        public override void PageLoad()
        {
            string src = Request["file"];
            string reqWidth = Request["reqWidth"];
            string reqHeight = Request["reqHeight"];

            Program.Log.WriteLine("**** THUMB {0}", src);
            
            int width = reqWidth != null ? int.Parse(reqWidth) : 0;
            int height = reqHeight != null ? int.Parse(reqHeight) : 0;

            // A missing parameter parses as 0 here, so it also falls back to 48.
            if (width < 8)
                width = 48;
            if (height < 8)
                height = 48;

            src = Server.MapPath(src);

            int i = src.LastIndexOf('.');
            if (i == -1)
            {
                Program.Log.WriteLine("THUMB FAILED!!!!!!!");
                Response.Close();
                return;
            }

            string ext = src.Substring(i + 1).ToLower();
            string targetFile = null;
            if (ext == "jpg" || ext == "jpeg" || ext == "bmp" || ext == "png" || ext == "gif" || ext == "ico")
            {
                string tempFile = Server.TempPath() + "/" + Guid.NewGuid().ToString() + ".jpg";
                IThumbExtractor extractor = new ThumbXP();
                if (extractor.SaveThumbnail(src, tempFile, width, height))
                    targetFile = tempFile;
            }
            else if (ext == "wmv" || ext == "avi" || ext == "mp4" || ext == "mov" || ext == "mkv" ||
                ext == "divx" || ext == "flv" || ext == "m4v" || ext == "asf" || ext == "mpg" || ext == "rmvb")
            {
                string tempFile = Server.TempPath() + "/" + Guid.NewGuid().ToString() + ".jpg";
                string ffmpegPath = Common.Path.MapPath("/ffmpegs.exe");
                // "-vframes 1" writes a single frame and "-y" lets ffmpeg overwrite the temp file
                // without prompting.
                string args = "-i \"@SRC@\" -s " + width + "x" + height + " -an -ss 00:00:03 -an -vframes 1 -y \"@DST@\"";
                args = args.Replace("@SRC@", src.Replace("\"", ""));
                args = args.Replace("@DST@", tempFile);

                var process = new Process();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = false;
                process.StartInfo.RedirectStandardInput = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.Arguments = args;
                process.StartInfo.FileName = ffmpegPath;
                process.Start();
                process.WaitForExit();
                process.Close();

                // Set whether or not ffmpeg produced a file; WriteFile is then given the path
                // either way.
                targetFile = tempFile;
            }
            if (targetFile != null)
            {
                Response.WriteFile(targetFile, false);
                Response.Close();

                // The temp file is removed only after the response is closed, so it is not deleted
                // while still being sent.
                var fi = new System.IO.FileInfo(targetFile);
                fi.Delete();
            }
            else
                Response.Close();
        }
    }
}
