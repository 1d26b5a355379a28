/*
 * Answers with a plain-text list of the host's drives, one line each, holding name, ready flag,
 * type, label, total and free bytes separated by spaces.
 */
using System;
using System.IO;

namespace SServer.cssp
{
    public class Drv : _Base
    {
		public override bool UseThread() {
			return false;
		}

		/// <summary>
		/// Formats a byte count with 1024-based units, e.g. 1536 gives "1.50 KB".
		/// </summary>
		private string FileSizeToString(long fileSize)
		{
			if (fileSize < 1024)
				return string.Format ("{0} B", fileSize);
			else if (fileSize < 1024 * 1024)
			    return string.Format ("{0:N2} KB", fileSize  / 1024.0);
			return string.Format ("{0:N2} MB", fileSize  / (1024.0*1024.0));
		}

		public override void PageLoad() {
			Response.AddHeader ("HTTP/1.1 200 OK");
			Response.AddHeader ("Content-Type: text/plain; charset=utf-8");
			// An empty entry follows the status and content-type lines, after which the body
			// begins.
			Response.AddHeader ("");
			Response.WriteHeader ();

			foreach (var drive in DriveInfo.GetDrives ()) {
				string label ="";
                string letter = "";
                DriveType type = DriveType.Unknown;
                bool ready = false;
                long size = 0;
                long sizeFree = 0;
                // Drive queries can throw, e.g. for removable media; the line is still written
                // with whatever was read before the error.
                try
                {
                    letter = drive.Name;
                    ready = drive.IsReady;
                    type = drive.DriveType;
                    if (ready)
                    {
                        // Spaces become underscores so each line always splits into exactly six
                        // space-separated fields.
                        label = drive.VolumeLabel.Replace(" ", "_");
                        size = drive.TotalSize;
                        sizeFree = drive.AvailableFreeSpace;
                    }
                }
                catch (Exception) { }
				Response.Write (string.Format ("{0} {1} {2} {3} {4} {5}\n", letter, ready, type, label, size, sizeFree));
			}

			Response.Close ();

		}
    }
}
