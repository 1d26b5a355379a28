/*
 * Builds an HLS playlist for one media file and runs an ffmpeg batch job that writes its numbered
 * .ts segments into a per-id temp folder. Prepare must run first: it probes the file, stores the
 * video height in the shared config that Start reads, writes M3u8 and starts a watcher on the
 * segment folder. Start records the requested segment index and launches the encoder from that
 * point. Each new segment file raises FileCreated, which moves tsEndIndex. Quit, then
 * DeleteTS_DirBat, stop the encoder and remove its files; these two and Start share the lock on
 * this instance.
 */
using System;
using System.Text;
using Common;
using System.IO;
using System.Diagnostics;

namespace SServer
{
    public class HttpStreaming
    {
        public string Src;
        public string Id;
        public string M3u8;
        string tsPath;

        FileSystemWatcher watcher;
        Process ffmpegProcess;
        /// <summary>
        /// Segment number the running encoder began at; -1 means no encode is active (set in
        /// Prepare and Quit).
        /// </summary>
        int tsStartIndex;
        int tsEndIndex;
        /// <summary>
        /// Next segment number the client is expected to ask for; IsValidIndex compares against it
        /// and NextIndex advances it.
        /// </summary>
        int tsLastReq;
        bool pause;

        public string TSPath
        {
            get { return tsPath; }
        }

        public int TSStartIndex
        {
            get { return tsStartIndex; }
        }

        public void Prepare(string id, string src, string drv_path)
        {
            tsStartIndex = -1;
            tsEndIndex = -1;

            this.Src = Common.Path.MapPath(src, drv_path);
            this.Id = id;
            string duration = "";
            int width = 0;
            int height = 0;
            // A probe failure aborts preparation, so no playlist or watcher is created for an
            // unreadable file.
            if (GetMediaInfo(this.Src, ref duration, ref width, ref height) == false)
            {
                throw new Exception(string.Format("Media failed! '{0}'", this.Src));
            }
            // Stored globally rather than on this object; Start later reads it to pick the output
            // size.
            Program.Config.V_HEIGHT = height;
            Program.Log.WriteLine(duration);
            var hmsd = duration.Split(':');
            float hours = float.Parse(hmsd[0]);
            float minutes = float.Parse(hmsd[1]);
            float seconds = float.Parse(hmsd[2]);

            // Rounds to whole seconds, e.g. "00:01:23.45" gives 83.45 + 0.5 = 83, so 16 full
            // 5-second segments and a 3-second remainder.
            int total_ts = (int)(hours * 3600 + minutes * 60 + seconds + 0.5);
            int lines = total_ts / 5;
            int remainder = total_ts % 5;

            int dot = Src.LastIndexOf('.');
            if (dot != -1)
            {
                string ext = Src.Substring(dot + 1).ToUpper();
                if (ext.Equals("MP3") || ext.Equals("AAC") || ext.Equals("OGG"))
                {
                    // Audio-only files count segments in 4.5-second steps instead, e.g. 100 s
                    // gives (int)22.2 - 1 = 21 entries and remainder (int)(100 % 4.5) = 1.
                    lines = (int)((float)total_ts/ 4.5) - 1;
                    remainder = (int)((float)total_ts % 4.5);
                }
            }
            var sb = new StringBuilder();
            sb.AppendLine("#EXTM3U");
            sb.AppendLine(string.Format("#EXT-X-TARGETDURATION:{0}", 5));
            sb.AppendLine("#EXT-X-MEDIA-SEQUENCE:0");
            // Segment URLs are 1-based, "/id-1.ts" to "/id-N.ts", and the partial remainder
            // segment takes number N + 1.
            for (int i = 0; i < lines; i++)
            {
                sb.AppendLine("#EXTINF:5,");
                sb.AppendLine(string.Format("/{0}-{1}.ts", this.Id, i + 1));
            }
            if (remainder > 0)
            {
                sb.AppendLine(string.Format("#EXTINF:{0},", remainder));
                sb.AppendLine(string.Format("/{0}-{1}.ts", this.Id, lines + 1));
            }
            // ENDLIST marks the playlist as complete, so a player treats it as on-demand content
            // rather than a live stream.
            sb.AppendLine("#EXT-X-ENDLIST");
            M3u8 = sb.ToString();
            Program.Log.WriteLine(M3u8);

            tsPath = Common.Path.MapPath("/" + id, Program.Config.TEMP_PATH);
            Directory.CreateDirectory(tsPath);
            // A watcher failure is only logged; playback can still start, but tsEndIndex will not
            // track new segments.
            try
            {
                watcher = new FileSystemWatcher(tsPath);
                watcher.EnableRaisingEvents = true;
                watcher.Created += new FileSystemEventHandler(FileCreated);
                
            }
            catch (Exception ex)
            {
                Program.Log.WriteException(ex);
            }
        }

        /// <summary>
        /// True only for the exact next expected segment, so out-of-order or repeated requests are
        /// rejected until NextIndex is called.
        /// </summary>
        public bool IsValidIndex(int index)
        {
            if (index == tsLastReq)
                return true;
            return false;
        }

        public void NextIndex()
        {
            tsLastReq += 1;
        }

        public void Start(int index)
        {
            lock (this)
            {
                // The client may jump to any segment; the encoder restarts from there and the
                // window is set to 40 segments ahead.
                tsStartIndex = index;
                tsEndIndex = index + 40;
                tsLastReq = index;
                
                // Index is 1-based and each segment is 5 s, e.g. index 13 gives 60 s and timeStart
                // "0:1:0" (fields are not zero-padded).
                int start_ts = (index - 1) * 5;
                int ss = start_ts % 60;
                int mm = start_ts / 60 % 60;
                int hh = start_ts / 3600;
                string timeStart = string.Format("{0}:{1}:{2}", hh, mm, ss);

                Program.Log.WriteLine(timeStart);
                // The configured command line is a template whose @NAME@ placeholders are filled
                // in from this stream and the config.
                string ffmpeg_args = Program.Config.STREAMING_FFMPEG_PARAMS;
                ffmpeg_args = ffmpeg_args.Replace("@SRC@", Src);
                ffmpeg_args = ffmpeg_args.Replace("@HOST@", "http://" + Common.Util.GetIP());
                ffmpeg_args = ffmpeg_args.Replace("@ID@", Id);
                ffmpeg_args = ffmpeg_args.Replace("@START_TIME@", timeStart);
                // Only source heights of 240 or 480 get 320x240; any other height, including 0 for
                // audio, gets 480x272.
                if (Program.Config.V_HEIGHT == 240 || Program.Config.V_HEIGHT == 480)
                {
                    ffmpeg_args = ffmpeg_args.Replace("@SIZE@", "320x240");
                    ffmpeg_args = ffmpeg_args.Replace("@ASPECT@", "320:240");
                }
                else
                {
                    ffmpeg_args = ffmpeg_args.Replace("@SIZE@", "480x272");
                    ffmpeg_args = ffmpeg_args.Replace("@ASPECT@", "480:272");
                }

                ffmpeg_args = ffmpeg_args.Replace("@BITRATE@", Program.Config.BITRATE);
                ffmpeg_args = ffmpeg_args.Replace("@FPS@", Program.Config.FPS);
                // check mp3
                var dot = Src.LastIndexOf('.');
                if (dot != -1)
                {
                    string ext = Src.Substring(dot + 1).ToUpper();
                    if (ext.Equals("MP3") || ext.Equals("AAC") || ext.Equals("OGG"))
                    {
                        int bit = int.Parse(Program.Config.BITRATE);
                        // At 512 or below only the "-vol 500" part is dropped; above it the whole
                        // audio option string is swapped for stream copy, which only takes effect
                        // if the template contains that exact text.
                        if (bit <= 512)
                        {
                            ffmpeg_args = ffmpeg_args.Replace("-vol 500", "");
                            Program.Log.WriteLine("-ab 64k");
                        }
                        else
                        {
                            ffmpeg_args = ffmpeg_args.Replace("-acodec libmp3lame -ar 44100 -ab 64k -ac 2 -vol 500", "-acodec copy");
                            Program.Log.WriteLine("-acodec copy");
                        }
                    }
                }

                // The command line is written to a batch file so it can be handed to the shell as
                // a single file.
                string ffmpeg_bat = Common.Path.MapPath("/temp/" + Id + ".bat");
                Common.Util.WriteTextToFile(ffmpeg_bat, ffmpeg_args, Program.Log);

                ffmpegProcess = new Process();
                ffmpegProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                ffmpegProcess.StartInfo.RedirectStandardInput = false;
                ffmpegProcess.StartInfo.RedirectStandardOutput = false;
                ffmpegProcess.StartInfo.UseShellExecute = true;
                ffmpegProcess.StartInfo.WorkingDirectory = Program.Config.APP_PATH;
                // Mono 6.8 doesn't hand a file that isn't executable to the shell (xdg-open): name it
                ffmpegProcess.StartInfo.FileName = "xdg-open";
                ffmpegProcess.StartInfo.Arguments = "\"" + ffmpeg_bat + "\"";
                Program.Log.WriteLine("start ffmpeg index {0}", index);
                ffmpegProcess.Start();
            }
        }

        /// <summary>
        /// Takes the digits between the last '-' and the last '.', e.g. "abc-12.ts" gives 12; a
        /// name with no dot or a non-numeric part returns -1.
        /// </summary>
        public int IndexFromName(string name)
        {
            try
            {
                int start = name.LastIndexOf('-');
                int dot = name.LastIndexOf('.');
                string sIndex = name.Substring(start + 1, dot - start - 1);
                return int.Parse(sIndex);
            }
            catch (Exception ex) { } 
            return -1;
        }


        private void FileCreated(object sender, FileSystemEventArgs args)
        {
            {
                string name = args.Name;
                int index = IndexFromName(name);
                if (index != -1)
                {
                    // Segment numbers are added to the start index, e.g. start 13 and file
                    // "x-3.ts" give tsEndIndex 16.
                    tsEndIndex = tsStartIndex + index;
                }
            }
        }

        /// <summary>
        /// Disposes the watcher first so deleting the folder raises no more events; errors are
        /// logged, not thrown.
        /// </summary>
        public void DeleteTS_DirBat()
        {
            lock (this)
            {
                if (watcher != null) watcher.Dispose();
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(this.TSPath);
                    dir.Delete(true);
                    FileInfo file = new FileInfo(this.TSPath + ".bat");
                    file.Delete();
                }
                catch (Exception e)
                {
                    Program.Log.WriteLine(e.Message);
                }
            }
        }

        public void Quit()
        {
            lock (this)
            {
                tsStartIndex = -1;
                tsEndIndex = -1;

                if (ffmpegProcess != null)
                {
                    Util.KillProcess(ffmpegProcess.Id);

                    pause = false;

                    System.Threading.Thread.Sleep(0);
                }
                // Empties the segment folder but keeps the folder and watcher, so Start can be
                // called again afterwards.
                try
                {
                    foreach (string name in Directory.GetFiles(TSPath))
                    {
                        FileInfo file = new FileInfo(name);
                        file.Delete();
                    }
                }
                catch (Exception e)
                {
                    Program.Log.WriteLine(e.Message);
                }
            }
        }

        #region Helper Methods

        /// <summary>
        /// Returns the text between the first strStart and the next strEnd after it, e.g. ("a[b]c",
        /// "[", "]") gives "b"; "" if either is missing.
        /// </summary>
        public static string GetSubString(string strSrc, string strStart, string strEnd)
        {
            int i = strStart.Length;
            int j = strSrc.IndexOf(strStart);
            if (j != -1)
            {
                int k = strSrc.IndexOf(strEnd, j + i);
                if (k != -1)
                {
                    return strSrc.Substring(j + i, k - (j + i));
                }
            }
            return "";
        }

        /// <summary>
        /// Runs the bundled ffmpegs.exe with only an input file, so it prints stream details to
        /// stderr and exits; that text is parsed for duration and frame size.
        /// </summary>
        static bool GetMediaInfo(String mediaPath, ref String duration, ref int width, ref int height)
        {
            try
            {
                var ffmpegInfo = new ProcessStartInfo();

                ffmpegInfo.WindowStyle = ProcessWindowStyle.Hidden;

                ffmpegInfo.FileName = "ffmpegs.exe";
                ffmpegInfo.UseShellExecute = false;
                ffmpegInfo.RedirectStandardError = true;
                ffmpegInfo.WorkingDirectory = Program.Config.APP_PATH;
                // Quotes are stripped from the path so it cannot break out of the quoted argument.
                ffmpegInfo.Arguments = string.Format("-i \"{0}\"", mediaPath.Replace("\"", ""));
                var process = Process.Start(ffmpegInfo);
                // Stderr is read to the end before WaitForExit, so a full pipe buffer cannot block
                // the child while the caller waits for it.
                string outOfReader = process.StandardError.ReadToEnd();
                Program.Log.WriteLine(outOfReader);
                process.WaitForExit();
                process.Close();

                var i = outOfReader.IndexOf("Duration:");
                var j = outOfReader.IndexOf(',', i + 10);
                // Skips "Duration: " (10 characters) and stops at the next comma, e.g. "Duration:
                // 00:01:23.45, start" gives "00:01:23.45".
                duration = outOfReader.Substring(i + 10, j - i - 10).Trim();
                Program.Log.WriteLine(duration);

                i = outOfReader.IndexOf("Video:", j);
                // No video stream, as for audio files, reports 0x0 and still succeeds.
                if (i == -1)
                {
                    width = 0;
                    height = 0;
                }
                else
                {
                    var s = GetSubString(outOfReader, "Video:", "\n");
                    Program.Log.WriteLine(s);
                    // commas inside brackets, as in yuv420p(tv, bt709, progressive), are no field bounds
                    s = System.Text.RegularExpressions.Regex.Replace(s, @"\([^)]*\)", "");

                    // The frame size is the third comma field, e.g. " h264 , yuv420p, 1920x1080
                    // [SAR 1:1], 25 fps" gives "1920x1080", ending at '[' or else at the next
                    // comma.
                    i = s.IndexOf(',', 0);
                    i = s.IndexOf(',', i + 1);
                    j = s.IndexOf('[', i + 1);
                    if (j == -1)
                        j = s.IndexOf(',', i + 1);
                    var resolutin = s.Substring(i + 1, j - i - 1).Trim();
                    Program.Log.WriteLine(resolutin);

                    string[] wh = resolutin.Split('x');
                    width = int.Parse(wh[0]);
                    height = int.Parse(wh[1]);
                }
            }
            catch (Exception ex)
            {
                Program.Log.WriteLine(ex.Message);
                return false;
            }
            return true;
        }
        #endregion
    }
}
