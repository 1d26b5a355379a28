/*
 * Static helpers for a Windows desktop chat client: file and XML value access, struct marshalling,
 * process control through WMI and Win32 thread calls, HTTP posting, uploading and downloading,
 * date formatting, binary serialization of collections, and an emoticon table. The HTTP methods
 * share the static request and reader fields, so each call overwrites what the previous call left
 * there, and their finally blocks close whichever reader is stored at that moment. Most helpers
 * swallow exceptions and report failure through a sentinel return such as an empty string, false
 * or null, so callers must check that value rather than expect an exception. mEmot stays null
 * until LoadEmot has run.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Web;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using Common;
using System.Management;
using System.Globalization;

namespace Common
{
    /// <summary>
    /// A holder for static utilities and shared state; the one instance method, AspectRatioRect,
    /// reads no fields, so any instance can call it.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// The bit values match the Win32 thread access rights passed to OpenThread and can be
        /// OR-ed because of Flags, though the calls in this class request SUSPEND_RESUME alone.
        /// </summary>
        [Flags]
        public enum ThreadAccess : int
        {
            TERMINATE = (0x0001),
            SUSPEND_RESUME = (0x0002),
            GET_CONTEXT = (0x0008),
            SET_CONTEXT = (0x0010),
            SET_INFORMATION = (0x0020),
            QUERY_INFORMATION = (0x0040),
            SET_THREAD_TOKEN = (0x0080),
            IMPERSONATE = (0x0100),
            DIRECT_IMPERSONATION = (0x0200)
        }

        /// <summary>
        /// Response stream of the latest DownloadFile2 or GetHtml call, closed in their finally
        /// blocks.
        /// </summary>
        private static System.IO.Stream m_ReceiveStream = null;
        /// <summary>
        /// Reader over the latest HTTP response body, assigned by the POST, upload and GetHtml
        /// methods and closed in their finally blocks.
        /// </summary>
        private static StreamReader m_sr = null;
        public static string mChatID = "";
        public static string mFriendsList = "";
        /// <summary>
        /// Most recently created HTTP request; every network method except DownloadFile assigns it
        /// first, so it lasts only until the next such call.
        /// </summary>
        private static HttpWebRequest m_req;
        /// <summary>
        /// Cache of the last value returned by GetMAC; it stays "" until GetMAC runs.
        /// </summary>
        public static string mMAC = "";
        public static JalvoVan.IxneLio.EmotiItem mSendEmot = null;
        /// <summary>
        /// Last process started by ShellExec, replaced on each call.
        /// </summary>
        private static System.Diagnostics.Process ExeProcess = null;
        /// <summary>
        /// Map from emoticon file name to its item, built by LoadEmot.
        /// </summary>
        public static Dictionary<string, object> mEmot;

        /// <summary>
        /// OpenThread returns IntPtr.Zero on failure; the callers below test for that before using
        /// the handle and release each opened handle with CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr OpenThread(ThreadAccess dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        /// <summary>
        /// Each SuspendThread call raises the thread's suspend count by one; the returned previous
        /// count is ignored here.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern uint SuspendThread(IntPtr hThread);

        /// <summary>
        /// ResumeThread lowers the suspend count by one and a thread runs again only when its count
        /// reaches zero, so two SuspendProcess calls need two ResumeProcess calls.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int ResumeThread(IntPtr hThread);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr hObject);


        /// <summary>
        /// Resolves the local host name and returns whichever address the resolver lists first,
        /// which may be IPv4 or IPv6; an empty address list throws IndexOutOfRangeException to the
        /// caller.
        /// </summary>
        public static string GetIP()
        {
            System.Net.IPAddress ip = System.Net.Dns.Resolve(System.Net.Dns.GetHostName()).AddressList[0];
            return ip.ToString();
        }

        /// <summary>
        /// Formats the current local time with the general "G" pattern of the ko-KR culture, short
        /// date plus long time, whatever the machine's own culture is.
        /// </summary>
        public static string GetLongDateTime()
        {
            DateTime datetime = DateTime.Now;
            return datetime.ToString("G", CultureInfo.CreateSpecificCulture("ko-KR"));
        }

        /// <summary>
        /// Left-pads each part to two digits: (9, 5) gives "09:05"; longer values pass through, so
        /// (123, 7) gives "123:07". A negative value such as -1 is already two characters long and
        /// is not padded.
        /// </summary>
        public static string GetTimeString(Int32 hh, Int32 mm)
        {
            String str_hh = hh.ToString();
            if (str_hh.Length == 1) str_hh = "0" + str_hh;
            String str_mm = mm.ToString();
            if (str_mm.Length == 1) str_mm = "0" + str_mm;
            return str_hh + ":" + str_mm;
        }

        /// <summary>
        /// Reads the whole file with the system default code page. Failure returns "" after logging
        /// to lf when one is given, so an empty file and an unreadable file look alike to the
        /// caller.
        /// </summary>
        public static string GetTextFromFile(string path, LogFile lf = null)
        {
            try
            {
                StreamReader reader = new StreamReader(path, Encoding.Default);
                String data = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();

                return data;
            }
            catch (Exception ex)
            {
                if (lf != null) lf.WriteException(ex);
            }

            return "";
        }

        /// <summary>
        /// Same as the overload above but decodes with the named encoding, such as "utf-8"; an
        /// unknown name throws inside the try and also ends in "".
        /// </summary>
        public static string GetTextFromFile(string path, string encode, LogFile lf = null)
        {
            try
            {
                Encoding enc = Encoding.GetEncoding(encode);
                StreamReader reader = new StreamReader(path, enc);
                String data = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();

                return data;
            }
            catch (Exception ex)
            {
                if (lf != null) lf.WriteException(ex);
            }

            return "";
        }

        /// <summary>
        /// Creates or overwrites the file, since append is false, in the default code page; true
        /// only when write, flush and close all finished.
        /// </summary>
        public static bool WriteTextToFile(string path, string text, LogFile lf = null)
        {
            try
            {
                StreamWriter writer = new StreamWriter(path, false, Encoding.Default);
                writer.Write(text);
                writer.Flush();
                writer.Close();
                writer.Dispose();

                return true;
            }
            catch (Exception ex)
            {
                if (lf != null) lf.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// The encoding lookup sits inside the try, so a bad encoding name returns false rather
        /// than throwing.
        /// </summary>
        public static bool WriteTextToFile(string path, string text, string encode, LogFile lf = null)
        {
            try
            {
                Encoding enc = Encoding.GetEncoding(encode);
                StreamWriter writer = new StreamWriter(path, false, enc);
                writer.Write(text);
                writer.Flush();
                writer.Close();
                writer.Dispose();

                return true;
            }
            catch (Exception ex)
            {
                if (lf != null) lf.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Sizes the buffer from FileInfo.Length and fills it with one Read call; returns null on
        /// failure, with the exception logged when lf is not null.
        /// </summary>
        public static byte[] GetBinaryFromFile(string path, LogFile lf)
        {
            try
            {
                FileInfo fi = new FileInfo(path);
                long fileLen = fi.Length;

                byte[] data = new byte[fileLen];
                FileStream stream = fi.OpenRead();
                stream.Read(data, 0, (int)fileLen);
                stream.Close();
                stream.Dispose();

                return data;
            }
            catch (Exception ex)
            {
                if (lf != null) lf.WriteException(ex);
            }

            return null;
        }

        public static bool IsFileExist(string path)
        {
            return File.Exists(path);
        }

        public static bool WriteBinaryToFile(string path, byte[] data, LogFile lf)
        {
            try
            {
                FileInfo fi = new FileInfo(path);
                // The existing file is deleted first because OpenWrite does not truncate: writing
                // 10 bytes over a 50-byte file would otherwise leave the old last 40 bytes in
                // place. FileInfo.Delete does nothing when the file is absent.
                fi.Delete();

                FileStream stream = fi.OpenWrite();
                stream.Write(data, 0, data.Length);
                stream.Flush();
                stream.Close();
                stream.Dispose();

                return true;
            }
            catch (Exception ex)
            {
                if (lf != null) lf.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns the Value of the first match, which holds text for attribute or text nodes; an
        /// element match has a null Value and so yields defValue, as does no match at all. A
        /// malformed xpath throws XPathException to the caller.
        /// </summary>
        public static string GetXPathValue(XmlNode context, string xpath, string defValue)
        {
            string value = defValue;

            XmlNode node = context.SelectSingleNode(xpath);
            if (node != null)
            {
                value = node.Value;
                if (value == null) value = defValue;
            }

            return value;
        }

        /// <summary>
        /// Same lookup with prefixes resolved through xmlnsManager, which is needed whenever the
        /// xpath uses namespace prefixes.
        /// </summary>
        public static string GetXPathValue(XmlNode context, string xpath, string defValue, XmlNamespaceManager xmlnsManager)
        {
            string value = defValue;

            XmlNode node = context.SelectSingleNode(xpath, xmlnsManager);
            if (node != null)
            {
                value = node.Value;
                if (value == null) value = defValue;
            }

            return value;
        }

        /// <summary>
        /// Parses the matched value as a decimal integer; text like "12a" throws FormatException
        /// and "99999999999" throws OverflowException, neither caught here. A missing node or null
        /// value gives defValue.
        /// </summary>
        public static int GetXPathValue(XmlNode context, string xpath, int defValue)
        {
            int value = defValue;

            XmlNode node = context.SelectSingleNode(xpath);
            if (node != null)
            {
                String temp = node.Value;
                if (temp != null)
                    value = Int32.Parse(temp);
            }

            return value;
        }

        /// <summary>
        /// Parses hexadecimal digits without a prefix: "1F" gives 31 and "ff" gives 255, while
        /// "0x1F" throws FormatException.
        /// </summary>
        public static int GetXPathValueHex(XmlNode context, string xpath, int defValue)
        {
            int value = defValue;

            XmlNode node = context.SelectSingleNode(xpath);
            if (node != null)
            {
                String temp = node.Value;
                if (temp != null)
                    value = Int32.Parse(temp, System.Globalization.NumberStyles.HexNumber);
            }

            return value;
        }

        /// <summary>
        /// Boolean.Parse accepts "true" or "false" in any letter case with surrounding white space;
        /// "1" or "yes" throw FormatException.
        /// </summary>
        public static bool GetXPathValue(XmlNode context, string xpath, bool defValue)
        {
            bool value = defValue;

            XmlNode node = context.SelectSingleNode(xpath);
            if (node != null)
            {
                String temp = node.Value;
                if (temp != null)
                    value = Boolean.Parse(temp);
            }

            return value;
        }

        /// <summary>
        /// Writes value.ToString() into the first matched node and returns true, or false when
        /// nothing matched. A null value throws NullReferenceException, and setting Value on an
        /// element node throws InvalidOperationException, so the xpath has to select an attribute
        /// or text node.
        /// </summary>
        public static bool SetXPathValue(XmlNode context, string xpath, object value)
        {
            XmlNode node = context.SelectSingleNode(xpath);

            if (node != null)
            {
                node.Value = value.ToString();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the unmanaged layout of a struct, as the marshaller defines it, into a new byte
        /// array through a temporary HGlobal block. The array length is Marshal.SizeOf, which can
        /// differ from the managed size when fields are padded or converted; a type the marshaller
        /// cannot lay out makes SizeOf throw ArgumentException.
        /// </summary>
        public static byte[] StructureToByteArray(object obj)
        {
            int len = Marshal.SizeOf(obj);

            byte[] arr = new byte[len];

            IntPtr ptr = Marshal.AllocHGlobal(len);

            // fDeleteOld is false because the block was just allocated and holds no earlier
            // structure whose fields would need freeing.
            Marshal.StructureToPtr(obj, ptr, false);

            Marshal.Copy(ptr, arr, 0, len);

            Marshal.FreeHGlobal(ptr);

            return arr;
        }

        /// <summary>
        /// Reverse of StructureToByteArray: obj serves both as the type template and as the output.
        /// Its unmanaged size decides how many bytes are read, so bytearray must hold at least that
        /// many or Marshal.Copy throws; extra bytes are ignored. obj is replaced by a new boxed
        /// instance of the same type.
        /// </summary>
        public static void ByteArrayToStructure(byte[] bytearray, ref object obj)
        {
            int len = Marshal.SizeOf(obj);

            IntPtr i = Marshal.AllocHGlobal(len);

            Marshal.Copy(bytearray, 0, i, len);

            obj = Marshal.PtrToStructure(i, obj.GetType());

            Marshal.FreeHGlobal(i);
        }

        /// <summary>
        /// Cuts the string at its first NUL character: "abc\0def" gives "abc", and a string without
        /// NUL comes back unchanged. A null str throws NullReferenceException.
        /// </summary>
        public static String TrimNullString(String str)
        {
            int idx = str.IndexOf('\0');
            if (idx != -1)
            {
                str = str.Substring(0, idx);
            }

            return str;
        }
        /// <summary>
        /// Splits a command line on spaces while keeping double- or single-quoted runs together.
        /// Trace for run "a b" c: the first token ends at the space and gives run, the quoted run
        /// is taken up to its closing quote and stripped of double quotes to give a b, then c
        /// remains with no space left and is added last, three items in all. Single quotes stay in
        /// the token because only double quotes are trimmed.
        /// </summary>
        public static String[] ParseCmdLine(String str)
        {
            if (str == null || str.Length <= 0)
                return (new String[0]);

            str = str.Trim();
            int idx = str.IndexOf(" ");
            if (idx == -1)
            {
                return (new String[] { str });
            }

            int len = str.Length;
            int idx1;
            int idx2;

            ArrayList args = new ArrayList();
            String sVal;
            String temp;
            while (len > 0)
            {
                if (str[0] == '\"')
                {
                    // A closing quote preceded by a backslash is passed over and the search goes
                    // on; the backslash itself stays in the token.
                    idx1 = str.IndexOf("\"", 1, str.Length - 1);
                    while (str[idx1 - 1] == '\\')
                    {
                        idx1 = str.IndexOf("\"", idx1 + 1, str.Length - idx1 - 1);
                    }
                    idx = idx1 + 1;
                }

                if (str[0] == '\'')
                {
                    idx2 = str.IndexOf("'", 1, str.Length - 1);
                    while (str[idx2 - 1] == '\\')
                    {
                        idx2 = str.IndexOf("'", idx2 + 1, str.Length - idx2 - 1);
                    }
                    idx = idx2 + 1;
                }

                // When the token is not quoted, idx still holds the next space found by the step
                // before, so the token ends there.
                sVal = str.Substring(0, idx);

                // The remainder is trimmed so that runs of several spaces do not produce empty
                // tokens.
                str = str.Substring(idx, len - idx).Trim();
                args.Add(sVal.Trim(new char[] { '\"' }));

                len = str.Length;
                idx = str.IndexOf(" ");
                if (idx == -1)
                {
                    // The last token is taken once no space remains; trimming quotes and spaces
                    // leaves nothing for an empty tail, which is then dropped.
                    temp = str.Trim(new char[] { '\"', ' ' });
                    if (temp.Length > 0)
                        args.Add(temp);
                    break;
                }
            }

            return ((String[])args.ToArray(typeof(String)));
        }

        /// <summary>
        /// Writes raw UTF-8 bytes with no byte order mark and no length prefix; the stream is
        /// neither flushed nor closed here.
        /// </summary>
        public static void StreamWriteUtf8(Stream stream, string data)
        {
            byte[] writeData = Encoding.UTF8.GetBytes(data);
            stream.Write(writeData, 0, writeData.Length);
        }

        /// <summary>
        /// Kills the process tree rooted at pid depth first: every process whose parent
        /// GetParentProcess reports as pid is killed by a recursive call before pid itself. The
        /// scan costs one WMI query per running process at each level. Returns true when pid was
        /// killed, or when pid could not be killed but at least one descendant was.
        /// </summary>
        public static bool KillProcess(int pid)
        {
            bool killed = false;

            try
            {
                // find every child process recursively
                Process[] prcs = Process.GetProcesses();
                for (int i = 0; i < prcs.Length; i++)
                {
                    int parentPID = Util.GetParentProcess(prcs[i].Id);

                    // if it is child of given process id
                    if (parentPID == pid)
                    {
                        if (Util.KillProcess(prcs[i].Id))
                            killed = true;
                    }
                }

                // The inner try lets a parent that has already exited or refuses the kill fall
                // through to the descendant result instead of discarding it.
                try
                {
                    // kill given process id
                    Process prc = Process.GetProcessById(pid);
                    prc.Kill();
                    return true;
                }
                catch
                {
                }

            }
            catch (Exception) { }

            return killed;
        }

        /// <summary>
        /// Names are matched without the ".exe" extension, as Process.GetProcessesByName expects.
        /// One try wraps the whole loop, so a Kill that throws leaves the remaining matches
        /// running.
        /// </summary>
        public static void KillProc(string strExe)
        {
            try
            {
                Process[] myprocess = Process.GetProcessesByName(strExe);
                foreach (Process myproc in myprocess)
                {
                    myproc.Kill();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads ParentProcessId through a WMI object path built from the numeric id; Get loads the
        /// instance and throws when none exists.
        /// </summary>
        static private int GetParentProcess(int Id)
        {
            int parentPid = 0;
            try
            {
                using (ManagementObject mo = new ManagementObject("win32_process.handle='" + Id.ToString() + "'"))
                {
                    mo.Get();
                    parentPid = Convert.ToInt32(mo["ParentProcessId"]);

                }
            }
            catch (Exception) { } // a process that has ended or denies access is nobody's child here
            return parentPid;
        }

        /// <summary>
        /// Returns the first process in enumeration order whose parent is pid and whose name,
        /// without extension, equals name exactly; null when none matches or the scan throws. Only
        /// direct children are checked.
        /// </summary>
        public static Process FindChildProcess(int pid, string name)
        {
            try
            {
                Process[] prcs = Process.GetProcesses();
                for (int i = 0; i < prcs.Length; i++)
                {
                    int parentPID = Util.GetParentProcess(prcs[i].Id);

                    // if it is child of given process id
                    if ((parentPID == pid) && (prcs[i].ProcessName == name))
                    {
                        return prcs[i];
                    }
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Fits an image of cxImage by cyImage inside rect while keeping its aspect. A 200x100
        /// image in 400x300 is smaller on both axes and is centered unscaled at (100, 100). An
        /// 800x300 image gives ratios 2 and 1, so it is fit by width: X 0, height 300 / 2 = 150, Y
        /// (300 - 150) &gt;&gt; 1 = 75. Offsets start from zero, so rect's own X and Y are dropped.
        /// </summary>
        public Rectangle AspectRatioRect(Rectangle rect, int cxImage, int cyImage)
        {
            Rectangle newRect = rect;

            float ratioScale = (float)cxImage / (float)newRect.Width;
            float ratioScaleY = (float)cyImage / (float)newRect.Height;

            bool isHorizen = false;
            // The axis with the larger image-to-rect ratio limits the fit; equal ratios fall to
            // the height-fit branch.
            if (ratioScale > ratioScaleY) {
                isHorizen = true;
            }

            if (ratioScale < 1 && ratioScaleY < 1)
            {
                // Both ratios below 1 mean the image fits without scaling; >> 1 halves the spare
                // space on each axis to center it.
                newRect.X = (newRect.Width - cxImage) >> 1;
                newRect.Width = cxImage;
                newRect.Y = (newRect.Height - cyImage) >> 1;
                newRect.Height = cyImage;
            }
            else if (isHorizen) {
                newRect.X = 0;
                newRect.Y = (newRect.Height - (int)(cyImage / ratioScale)) >> 1;
                newRect.Height = (int)(cyImage / ratioScale);
            }
            else {
                newRect.Y = 0;
                newRect.X = (newRect.Width - (int)(cxImage / ratioScaleY)) >> 1;
                newRect.Width = (int)((cxImage / ratioScaleY));
            }

            return newRect;
        }

        /// <summary>
        /// Suspends the process's threads one by one through Win32. GetProcessById throws
        /// ArgumentException when no such process runs. The loop stops at the first thread that
        /// cannot be opened, so threads after it keep running.
        /// </summary>
        public static void SuspendProcess(int PID)
        {
            Process proc = Process.GetProcessById(PID);

            if (proc.ProcessName == string.Empty)
                return;

            foreach (ProcessThread pT in proc.Threads)
            {
                IntPtr pOpenThread = OpenThread(ThreadAccess.SUSPEND_RESUME, false, (uint)pT.Id);

                if (pOpenThread == IntPtr.Zero)
                {
                    break;
                }

                // The handle is closed right after use; the suspension itself persists once the
                // handle is gone.
                SuspendThread(pOpenThread);
                CloseHandle(pOpenThread);
            }
        }

        /// <summary>
        /// Mirror of SuspendProcess, lowering each thread's suspend count once; threads suspended
        /// more often than this is called stay suspended.
        /// </summary>
        public static void ResumeProcess(int PID)
        {
            Process proc = Process.GetProcessById(PID);

            if (proc.ProcessName == string.Empty)
                return;

            foreach (ProcessThread pT in proc.Threads)
            {
                IntPtr pOpenThread = OpenThread(ThreadAccess.SUSPEND_RESUME, false, (uint)pT.Id);

                if (pOpenThread == IntPtr.Zero)
                {
                    break;
                }

                ResumeThread(pOpenThread);
                CloseHandle(pOpenThread);
            }
        }

        /// <summary>
        /// Posts UTF-8 form data with the header values from Http.Config and returns the decoded
        /// response body. Gzip bodies are unwrapped through GZipStream because Accept-Encoding is
        /// set by hand without automatic decompression. On a WebException whose response carries a
        /// Location header the method returns that URL instead of a body, so either kind of string
        /// can come back; every other failure returns "".
        /// </summary>
        public static string HttpPost_Velrivia(string url, string postData)
        {
            System.IO.Stream writer = null;
            Encoding encoding = Encoding.GetEncoding("UTF-8");
            byte[] postBytes = encoding.GetBytes(postData);
            string result = "";

            try
            {
                m_req = (HttpWebRequest)WebRequest.Create(url);
                m_req.Timeout = 15000;
                m_req.KeepAlive = false;
                m_req.AllowAutoRedirect = true;
                // ServicePointManager settings are process-wide, so this turns off the Expect:
                // 100-continue handshake for all later requests, not only this one.
                ServicePointManager.Expect100Continue = false;
                m_req.Method = "POST";
                m_req.ContentLength = postBytes.Length;
                m_req.ContentType = "application/x-www-form-urlencoded";
                m_req.UserAgent = Http.Config.VELRIVIA_UA;
                m_req.Headers.Add("Accept-Encoding", "gzip");
                m_req.Headers.Add("Cache-Control", "no-cache");
                m_req.Headers.Add("Content-Transfer-Encoding", "UTF-8");
                m_req.Headers.Add("A", Http.Config.VELRIVIA_A);
                m_req.Headers.Add("S", Http.Config.VELRIVIA_S);
                writer = m_req.GetRequestStream();
                writer.Write(postBytes, 0, postBytes.Length);
                writer.Close();

                HttpWebResponse m_res = (HttpWebResponse)m_req.GetResponse();
                if (!m_res.ContentEncoding.Contains("gzip"))
                {
                    // The response's character set picks the decoder; an unknown or empty name
                    // makes GetEncoding throw, which ends in "".
                    Encoding enc = Encoding.GetEncoding(m_res.CharacterSet);
                    m_sr = new StreamReader(m_res.GetResponseStream(), enc);
                    result = m_sr.ReadToEnd();
                    m_res.Close();
                }
                else
                {

                    System.IO.Compression.GZipStream outStream = new System.IO.Compression.GZipStream(m_res.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress);
                    Encoding enc = Encoding.GetEncoding(m_res.CharacterSet);
                    m_sr = new StreamReader(outStream, enc);
                    result = m_sr.ReadToEnd();
                    m_res.Close();
                    outStream.Close();
                }
                return result;

            }
            catch (WebException wex)
            {
                // Responses that raised a WebException, such as redirects the request did not
                // follow, arrive here; a non-empty Location header is handed back to the caller.
                HttpWebResponse webResponse = (HttpWebResponse)wex.Response;
                if (webResponse != null)
                {
                    string newUrl = webResponse.Headers["Location"];
                    if (newUrl != null && !newUrl.Equals(""))
                    {
                        webResponse.Close();
                        return newUrl;
                    }

                    webResponse.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (m_sr != null)
                    m_sr.Close();
            }

            return "";
        }

        /// <summary>
        /// Same POST as HttpPost_Velrivia with header values from the main form's Config. When
        /// TALK_URL is set, the scheme, host and port of url are replaced by it and the path and
        /// query kept, so a url whose path and query is /a?x=1 becomes TALK_URL followed by /a?x=1.
        /// That rewrite runs outside the try, so a relative url throws UriFormatException to the
        /// caller.
        /// </summary>
        public static string HttpPost(string url, string postData)
        {
            if (BrileRex.MainForm.Config.TALK_URL.Length > 0) url = BrileRex.MainForm.Config.TALK_URL + new Uri(url).PathAndQuery;
            System.IO.Stream writer = null;
            Encoding encoding = Encoding.GetEncoding("UTF-8");
            byte[] postBytes = encoding.GetBytes(postData);
            string result = "";

            try
            {
                m_req = (HttpWebRequest)WebRequest.Create(url);
                m_req.Timeout = 15000;
                m_req.KeepAlive = false;
                m_req.AllowAutoRedirect = true;
                ServicePointManager.Expect100Continue = false;
                m_req.Method = "POST";
                m_req.ContentLength = postBytes.Length;
                m_req.ContentType = "application/x-www-form-urlencoded";
                m_req.UserAgent = BrileRex.MainForm.Config.AD_UA;
                m_req.Headers.Add("Accept-Encoding", "gzip");
                m_req.Headers.Add("Cache-Control", "no-cache");
                m_req.Headers.Add("Content-Transfer-Encoding", "UTF-8");
                m_req.Headers.Add("A", BrileRex.MainForm.Config.AD_A);
                m_req.Headers.Add("S", BrileRex.MainForm.Config.AD_S);
                writer = m_req.GetRequestStream();
                writer.Write(postBytes, 0, postBytes.Length);
                writer.Close();

                HttpWebResponse m_res = (HttpWebResponse) m_req.GetResponse();
                if (!m_res.ContentEncoding.Contains("gzip"))
                {
                    Encoding enc = Encoding.GetEncoding(m_res.CharacterSet);
                    m_sr = new StreamReader(m_res.GetResponseStream(), enc);
                    result = m_sr.ReadToEnd();
                    m_res.Close();
                } else {

                    System.IO.Compression.GZipStream outStream =new System.IO.Compression.GZipStream(m_res.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress);
                    Encoding enc = Encoding.GetEncoding(m_res.CharacterSet);
                    m_sr = new StreamReader(outStream, enc);
                    result = m_sr.ReadToEnd();
                    m_res.Close();
                    outStream.Close();
                }
                return result;

            }
            catch (WebException wex)
            {
                HttpWebResponse webResponse = (HttpWebResponse)wex.Response;
                if (webResponse != null)
                {
                    string newUrl = webResponse.Headers["Location"];
                    if (newUrl != null && !newUrl.Equals(""))
                    {
                        webResponse.Close();
                        return newUrl;
                    }
                    
                    webResponse.Close();
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (m_sr != null)
                    m_sr.Close();
            }

            return "";
        }

        /// <summary>
        /// Epoch has Kind Unspecified, but DateTime subtraction ignores Kind, so UtcNow minus Epoch
        /// counts UTC time since the Unix epoch.
        /// </summary>
        static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// The long cast truncates fractional milliseconds toward zero.
        /// </summary>
        public static long CurrentTimeMillis()
        {
            return (long) (DateTime.UtcNow - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Treats date as whole seconds since the Unix epoch: "90" becomes 90000 ms, then ticks,
        /// then local time, formatted as a short time in the current culture with no date part.
        /// Non-numeric text throws FormatException.
        /// </summary>
        public static String GetDateTimeString(String date)
        {
            long time = Int64.Parse(date) * 1000;
            DateTime dt1 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime dt2 = dt1.Add(new TimeSpan(time * TimeSpan.TicksPerMillisecond));
            DateTime dt3 = dt2.ToLocalTime();
            String time2 = dt3.ToShortTimeString();

            return time2;
        }

        /// <summary>
        /// Same seconds-to-local-time conversion, returning the DateTime itself.
        /// </summary>
        public static DateTime GetDateTime(String date)
        {
            long time = Int64.Parse(date) * 1000;
            DateTime dt1 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime dt2 = dt1.Add(new TimeSpan(time * TimeSpan.TicksPerMillisecond));
            DateTime dt3 = dt2.ToLocalTime();
            return dt3;
        }

        /// <summary>
        /// True when both values fall on the same calendar day; time of day and Kind are ignored,
        /// so both should be in the same zone before comparing.
        /// </summary>
        public static bool CompareDateTime(DateTime src, DateTime des)
        {
            if (src.Year == des.Year && src.Month == des.Month && src.Day == des.Day)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Under ko-KR, builds year, month and day with Korean unit words plus the weekday from an
        /// array indexed by DayOfWeek, which counts Sunday as 0; any other culture gets an English
        /// layout ending with the enum name, such as Monday.
        /// </summary>
        public static string GetYMDWeek(DateTime src)
        {
            string cul = CultureInfo.CurrentCulture.Name;
            if (cul.Equals("ko-KR"))
            {
                string[] DayOfWeekKr = { "일", "월", "화", "수", "목", "금", "토" };
                return String.Concat(src.Year, "년 ", src.Month, "월 ", src.Day, "일 ", DayOfWeekKr[(int)src.DayOfWeek], "요일");
            }
            else
            {
                string sw = String.Format("{0}", src.DayOfWeek);
                return String.Concat("Year ", src.Year, " Month ", src.Month, " Day ", src.Day, " ", sw);
            }
        }

        /// <summary>
        /// Uploads one file as multipart/form-data with three parts: user_id, attachment_type and
        /// the file as attachment under its bare name. ContentLength is declared before sending as
        /// header bytes plus closing boundary bytes plus file length, so the file must keep its
        /// size between FileInfo.Length and the read loop or the declared and written lengths
        /// differ. Returns the body, a Location URL from a WebException, or "".
        /// </summary>
        public static string HttpPostUpload(string url, string strFilePath, string user_id, string attachment_type)
        {
            System.IO.Stream writer = null;
            FileStream fStream = null;
            string result = "";

            try
            {
                m_req = (HttpWebRequest)WebRequest.Create(url);
                m_req.Timeout = 8000;
                m_req.KeepAlive = false;
                m_req.AllowAutoRedirect = true;
                ServicePointManager.Expect100Continue = false;
                m_req.Method = "POST";
                m_req.UserAgent = BrileRex.MainForm.Config.AD_UA;
                m_req.Headers.Add("Accept-Encoding", "gzip");
                m_req.Headers.Add("Cache-Control", "no-cache");
                m_req.Headers.Add("A", BrileRex.MainForm.Config.AD_A);
                m_req.Headers.Add("S", BrileRex.MainForm.Config.AD_S);
                // TickCount yields a numeric boundary; once it has wrapped negative it carries a
                // leading minus sign, which is still a legal boundary character.
                String boundary = Environment.TickCount.ToString();
                m_req.ContentType = "multipart/form-data; boundary=" + boundary;

                // Each part opens with --boundary and CRLF; the two text parts end with CRLF plus
                // the next delimiter, so the file part header follows directly.
                string nextFormData = "--" + boundary + "\r\n";
                string body = "Content-Disposition: form-data; name=\"user_id\"\r\nContent-Type: text/plain; charset=UTF-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n" + user_id + "\r\n--" + boundary + "\r\n";
                string body2 = "Content-Disposition: form-data; name=\"attachment_type\"\r\nContent-Type: text/plain; charset=UTF-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n" + attachment_type + "\r\n--" + boundary + "\r\n";
                
                // set file
                FileInfo fInfo = new FileInfo(strFilePath);
                long length = fInfo.Length;
                String fName = fInfo.Name;

                String fileheader = "Content-Disposition: form-data; name=\"attachment\"; filename=\"" + fName + "\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n";
                // The closing delimiter starts with CRLF to end the file bytes and carries the two
                // trailing dashes that mark the last part.
                String endBoundary = "\r\n--" + boundary + "--\r\n";

                Encoding enc = Encoding.GetEncoding("utf-8");
                byte[] headerbytes = enc.GetBytes(nextFormData + body + body2 + fileheader);
                byte[] endbytes = enc.GetBytes(endBoundary);

                fStream = fInfo.OpenRead();
                BinaryReader br = new BinaryReader(fStream);
                byte[] buf = new byte[204800];

                long allDataSize = headerbytes.Length + endbytes.Length + length;

                // write file
                m_req.ContentLength = allDataSize;
                writer = m_req.GetRequestStream();
                writer.Write(headerbytes, 0, headerbytes.Length);

                int size = 0;
                int total = 0;
                // Copies 200 KB chunks until Read returns 0 at end of file; all bytes go out
                // between the header bytes and the closing delimiter.
                while (total <= length)
                {
                    size = br.Read(buf, 0, 204800);
                    if (size == 0) break;
                    writer.Write(buf, 0, size);
                    total += size;
                }
                writer.Write(endbytes, 0, endbytes.Length);

                writer.Close();
                writer.Dispose();

                br.Close();
                fStream.Close();
                fStream.Dispose();

                HttpWebResponse m_res = (HttpWebResponse)m_req.GetResponse();
                if (!m_res.ContentEncoding.Contains("gzip"))
                {
                    Encoding encHttpWebResponse = Encoding.GetEncoding(m_res.CharacterSet);
                    m_sr = new StreamReader(m_res.GetResponseStream(), encHttpWebResponse);
                    result = m_sr.ReadToEnd();
                    m_res.Close();
                }
                else
                {

                    System.IO.Compression.GZipStream outStream = new System.IO.Compression.GZipStream(m_res.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress);
                    Encoding encHttpWebResponse = Encoding.GetEncoding(m_res.CharacterSet);
                    m_sr = new StreamReader(outStream, encHttpWebResponse);
                    result = m_sr.ReadToEnd();
                    m_res.Close();
                    outStream.Close();
                }
                return result;
            }
            catch (WebException wex)
            {
                HttpWebResponse webResponse = (HttpWebResponse)wex.Response;
                if (webResponse != null)
                {
                    string newUrl = webResponse.Headers["Location"];
                    if (newUrl != null && !newUrl.Equals(""))
                    {
                        webResponse.Close();
                        return newUrl;
                    }
                    webResponse.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (m_sr != null)
                    m_sr.Close();
                // fStream has usually been closed inside the try already; a second Close has no
                // effect.
                if (fStream != null) fStream.Close();
            }

            return "";
        }

        /// <summary>
        /// Starts strExe through the Windows shell, so it may be a program or a file with an
        /// associated handler; strDir sets the working directory. The command is logged before
        /// Start, which throws on failure without being caught here.
        /// </summary>
        public static void ShellExec(string strExe, string strParam, string strDir)
        {
            ExeProcess = new System.Diagnostics.Process();
            ExeProcess.StartInfo.RedirectStandardInput = false;
            ExeProcess.StartInfo.RedirectStandardOutput = false;
            ExeProcess.StartInfo.UseShellExecute = true;
            ExeProcess.StartInfo.WorkingDirectory = strDir;
            ExeProcess.StartInfo.FileName = strExe;
            ExeProcess.StartInfo.Arguments = strParam;
            BrileRex.MainForm.Log.WriteLine("start {0} {1}", strExe, strParam);
            ExeProcess.Start();
        }

        /// <summary>
        /// Before downloading, clears bit 0x1000000 in the private m_Flags field of the shared http
        /// and https UriParser objects, reached through reflection. Those parsers are process-wide,
        /// so the change affects every Uri parsed afterwards; when the private members are missing
        /// on the running framework the lookups return null and the step is skipped.
        /// </summary>
        public static string DownloadFile(string url, string id, string path)
        {
            Type type = typeof(System.UriParser);
            System.Reflection.MethodInfo getSyntax = type.GetMethod("GetSyntax", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            System.Reflection.FieldInfo flagsField = type.GetField("m_Flags", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            if (getSyntax != null && flagsField != null)
            {
                foreach (string scheme in new[] { "http", "https" })
                {
                    System.UriParser parser = (System.UriParser)getSyntax.Invoke(null, new object[] { scheme });
                    if (parser != null)
                    {
                        int flagsValue = (int)flagsField.GetValue(parser);
                        if ((flagsValue & 0x1000000) != 0)
                            flagsField.SetValue(parser, flagsValue & ~0x1000000);
                    }
                }
            }

            try
            {
                // WebClient writes the body straight to path; id comes back on success and null on
                // any error.
                WebClient client = new WebClient();
                client.DownloadFile(url, path);

                return id;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads url to path with a streamed GET and browser-style headers, returning id on
        /// success or null on failure. "&amp;amp;" is turned back into "&amp;" first, so URLs taken
        /// from HTML or XML markup resolve. The same reflection step as in DownloadFile runs here,
        /// inside the try.
        /// </summary>
        public static string DownloadFile2(string url, string id, string path)
        {
            StringBuilder sb = new StringBuilder();
            FileStream nfs = null;

            try
            {
                url = url.Replace("&amp;", "&");

                Type type = typeof(System.UriParser);
                System.Reflection.MethodInfo getSyntax = type.GetMethod("GetSyntax", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                System.Reflection.FieldInfo flagsField = type.GetField("m_Flags", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

                if (getSyntax != null && flagsField != null)
                {
                    foreach (string scheme in new[] { "http", "https" })
                    {
                        System.UriParser parser = (System.UriParser)getSyntax.Invoke(null, new object[] { scheme });
                        if (parser != null)
                        {
                            int flagsValue = (int)flagsField.GetValue(parser);
                            if ((flagsValue & 0x1000000) != 0)
                                flagsField.SetValue(parser, flagsValue & ~0x1000000);
                        }
                    }
                }


                m_req = (HttpWebRequest)WebRequest.Create(url);
                m_req.Method = "GET";
                m_req.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-ms-application, application/vnd.ms-xpsdocument, application/xaml+xml, application/x-ms-xbap, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
                m_req.Headers.Add("Accept-Encoding", "gzip, deflate");
                // AutomaticDecompression unpacks gzip or deflate bodies, so the bytes written to
                // disk are the decoded content.
                m_req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                m_req.Headers.Add("UA-CPU", "x86");
                m_req.Headers.Add("Accept-Language", "ko");
                m_req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.0; SLCC1; .NET CLR 2.0.50727; InfoPath.2; .NET CLR 3.5.21022; .NET CLR 3.5.30729; .NET CLR 3.0.30618)";

                HttpWebResponse mWebResponse = (HttpWebResponse)m_req.GetResponse();

                m_ReceiveStream = mWebResponse.GetResponseStream();
                // FileMode.Create truncates any existing file; a failure after this point leaves a
                // partial file at path.
                nfs = new FileStream(path, FileMode.Create);
                byte[] Buffer = new byte[1024 * 100];

                int readSize = m_ReceiveStream.Read(Buffer, 0, Buffer.Length);
                while (readSize > 0)
                {
                    nfs.Write(Buffer, 0, readSize);
                    readSize = m_ReceiveStream.Read(Buffer, 0, Buffer.Length);
                }

                return id;
            }
            catch (WebException e)
            {
                HttpWebResponse webResponse = (HttpWebResponse)e.Response;

                if (webResponse != null)
                {
                    webResponse.Close();
                }

                sb.Append("다운로드 오류 입니다.");
                
            }
            catch (Exception)
            {
                sb.Append("다운로드 오류 입니다.");
            }
            finally
            {
                if (m_ReceiveStream != null) m_ReceiveStream.Close();
                if (nfs != null) nfs.Close();
            }

            return null;
        }

        /// <summary>
        /// Serializes the table with BinaryFormatter, replacing any file at path. Every key and
        /// value must be serializable; otherwise the exception is swallowed and a truncated file
        /// may remain.
        /// </summary>
        public static void WriteHashtable(string path, Hashtable h)
        {
            System.IO.FileStream fs = null;
            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter ser = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                fs = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                ser.Serialize(fs, h);


                fs.Flush();
                fs.Close();
                fs.Dispose();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Returns null for a missing file or any read or cast failure; the file must hold a
        /// Hashtable as WriteHashtable writes it.
        /// </summary>
        public static Hashtable ReadHashtable(string path)
        {
            System.IO.FileStream fs = null;
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(path);
                if (!fi.Exists)
                {
                    return null;
                }

                fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bs = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                Hashtable h = (Hashtable)bs.Deserialize(fs);

                fs.Close();
                fs.Dispose();

                return h;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (fs != null) fs.Close();
            }

            return null;
        }

        /// <summary>
        /// Queries WMI network adapter configurations and returns the MacAddress of the first
        /// IP-enabled one with colons removed, so six colon-separated pairs become twelve hex
        /// digits. With no such adapter the fixed string below is returned. Both paths also store
        /// the result in mMAC; a WMI failure throws to the caller.
        /// </summary>
        public static string GetMAC()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if ((bool)mo["IPEnabled"])
                {
                    mMAC = mo["MacAddress"].ToString().Replace(":", "");
                    return mMAC;
                }
            }

            mMAC = "1234567890";
            return mMAC;
        }

        /// <summary>
        /// UTF-8 bytes, then Base64: "hi" gives "aGk=". An empty string returns "" early, and null
        /// throws NullReferenceException before the try.
        /// </summary>
        public static string Base64Enc(string dataString)
        {
            if (dataString.Equals("")) return "";

            string result = "";
            try
            {
                UTF8Encoding encoder = new UTF8Encoding();
                byte[] data = encoder.GetBytes(dataString);
                result = Convert.ToBase64String(data, 0, data.Length);
            }
            catch (Exception) { }

            return result;
        }

        /// <summary>
        /// Reverse of Base64Enc; invalid Base64 such as "a" ends in "". Bytes that are not valid
        /// UTF-8 decode to replacement characters rather than throwing.
        /// </summary>
        public static string Base64Dec(string dataString)
        {
            if (dataString.Equals("")) return "";

            string result = "";
            try
            {
                byte[] data = Convert.FromBase64String(dataString);
                UTF8Encoding decoder = new UTF8Encoding();
                result = decoder.GetString(data, 0, data.Length);
            }
            catch (Exception) { }

            return result;
        }

        /// <summary>
        /// Fetches url with a five-second timeout and decodes the body as ksc5601 whatever charset
        /// the server declares. Any failure returns "".
        /// </summary>
        public static string GetHtml(string url)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                m_req = (HttpWebRequest)WebRequest.Create(url);
                m_req.Timeout = 5000;
                m_req.Method = "GET";
                m_req.UserAgent = "Mozilla/4.0 (compatiable; MSIE 7.0; Windows NT 5.0; .NET CLR 2.0.50727)";

                HttpWebResponse result = (HttpWebResponse)m_req.GetResponse();

                m_ReceiveStream = result.GetResponseStream();

                Encoding enc = Encoding.GetEncoding("ksc5601");
                m_sr = new StreamReader(m_ReceiveStream, enc);
                
                String msg = m_sr.ReadToEnd();

                return msg;
            }
            catch (WebException e)
            {
                string err = e.Message;

                HttpWebResponse webResponse = (HttpWebResponse)e.Response;

                if (webResponse != null)
                {
                    err = webResponse.StatusDescription;
                    webResponse.Close();
                }

                sb.Append("GetHtml 오류 입니다.\r\n");

                if (err != null)
                {
                    sb.Append(err);
                }
            }
            catch (Exception ex)
            {
                sb.Append("GetHtml 오류 입니다.\r\n");
                sb.Append(ex.Message);

            }
            finally
            {
                if (m_ReceiveStream != null) m_ReceiveStream.Close();
                if (m_sr != null) m_sr.Close();
            }

            return "";
        }

        /// <summary>
        /// Same fetch with a caller-named encoding and no explicit timeout, so HttpWebRequest's
        /// default of 100 seconds applies.
        /// </summary>
        public static string GetHtml(string url, string enc)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                m_req = (HttpWebRequest)WebRequest.Create(url);
                m_req.Method = "GET";
                m_req.UserAgent = "Mozilla/4.0 (compatiable; MSIE 7.0; Windows NT 5.0; .NET CLR 2.0.50727)";

                HttpWebResponse result = (HttpWebResponse)m_req.GetResponse();

                m_ReceiveStream = result.GetResponseStream();

                Encoding encode = Encoding.GetEncoding(enc);
                m_sr = new StreamReader(m_ReceiveStream, encode);

                String msg = m_sr.ReadToEnd();

                return msg;
            }
            catch (WebException e)
            {
                string err = e.Message;

                HttpWebResponse webResponse = (HttpWebResponse)e.Response;

                if (webResponse != null)
                {
                    err = webResponse.StatusDescription;
                    webResponse.Close();
                }

                sb.Append("GetHtml 오류 입니다.\r\n");

                if (err != null)
                    sb.Append(err);
            }
            catch (Exception ex)
            {
                sb.Append("GetHtml 오류 입니다.\r\n");
                sb.Append(ex.Message);
            }
            finally
            {
                if (m_ReceiveStream != null) m_ReceiveStream.Close();
                if (m_sr != null) m_sr.Close();
            }

            return "";
        }

        /// <summary>
        /// List counterpart of WriteHashtable; each element must be serializable.
        /// </summary>
        public static void WriteList(string path, List<object> h)
        {
            System.IO.FileStream fs = null;
            try
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter ser = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                fs = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                ser.Serialize(fs, h);


                fs.Flush();
                fs.Close();
                fs.Dispose();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Returns null for a missing file, a read failure, or content that is not a
        /// List&lt;object&gt;.
        /// </summary>
        public static List<object> ReadList(string path)
        {
            System.IO.FileStream fs = null;
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(path);
                if (!fi.Exists)
                {
                    return null;
                }

                fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bs = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                List<object> h = (List<object>)bs.Deserialize(fs);

                fs.Close();
                fs.Dispose();

                return h;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (fs != null) fs.Close();
            }

            return null;
        }

        /// <summary>
        /// Rebuilds mEmot from scratch with 120 entries: two series of 60 file names,
        /// 1110001.emot_001.gif to 1110001.emot_060.gif and the same under 1110002, each paired
        /// with the display name at the same index in emot_name.
        /// </summary>
        public static void LoadEmot()
        {
            mEmot = new Dictionary<String, object>();

            ArrayList arr = new ArrayList();
            for (int i = 0; i < 60; i++)
            {
                // {0:00} pads i + 1 to two digits after the literal 0, so i = 0 gives emot_001 and
                // i = 59 gives emot_060.
                arr.Add(String.Format("1110001.emot_0{0:00}.gif", i + 1));
            }

            for (int i = 0; i < 60; i++)
            {
                arr.Add(String.Format("1110002.emot_0{0:00}.gif", i + 1));
            }

            // Order matters: names 0 to 59 label the first series and 60 to 119 the second, so
            // inserting or removing a name shifts every later label, and fewer than 120 names
            // makes the loop below throw IndexOutOfRangeException.
            string[] emot_name = { 
                "안녕", "굿모닝", "굿나잇", "Bye~", "미안", "최고", "굿", "예스", "노", "가고있어"
                , "커피한잔?", "파이팅", "\u00A0생일축하해", "전화해", "축하해", "열공중", "노래방", "여행중", "야근중", "샤워중"
                , "사랑해", "사랑해", "뽀뽀", "뽀뽀", "운동중", "하하", "빅웃음", "ㅋㅋㅋ", "풋", "겁나좋군"
                , "헉", "뭬야?", "오마이갓", "오싹", "장실중", "엉엉", "어흑", "흑흑", "멘붕", "심심해"
                , "죽을래", "죽어", "너..불끈", "흥", "좌절", "귀찮아", "아파", "코피팍", "룰루~", "부끄부끄"
                , "배불러", "배고파", "어이없음", "고민", "번뜩", "빨리빨리", "뭐래", "지켜보고있다", "자뻑", "니가그렇지"
                , "Hi~", "Goodbye", "Thank you", "Sorry", "I ♥ YOU", "Have a good day", "Happy B-day", "OK", "What?", "Happy New Year"
                , "하트", "쪼개진 하트", "키스(뽀뽀)", "승리", "최고", "다운", "주먹질", "근육팔뚝", "네일아트"
                , "사탕", "초콜렛", "피자", "아이스크림", "커피", "녹차", "햄버거와 콜라", "맥주와 치킨", "와인", "팝콘"
                , "풍선", "케익", "선물상자", "꽃다발", "담배", "권총", "돈뭉치", "폭탄", "쇼핑백", "운전중"
                , "취침중", "수업중", "약", "감기", "카메라", "고양이", "댄스댄스", "전화해", "맑음", "흐림"
                , "비", "눈", "선풍기", "수영", "바캉스", "할로윈 호박", "유령", "산타", "루돌프", "트리"
                , "크리스마스 리스"
            };

            // Keys are distinct by construction; a repeated file name would make Add throw
            // ArgumentException. Display names may repeat, since they are not keys.
            for (int i = 0; i < arr.Count; i++)
            {
                mEmot.Add((String)arr[i], new JalvoVan.IxneLio.EmotiItem(emot_name[i], (String)arr[i], 124, 88));
            }
        }

        /// <summary>
        /// Turns a JSON voice-call record into a display string chosen by its type: invite,
        /// canceled and deny map to fixed messages, bye to the call length as hh:mm:ss. Duration is
        /// read before type, so a record without a usable duration comes back unchanged whatever
        /// its type; the same holds for unknown types and text that does not parse.
        /// </summary>
        public static string GetVoiceMsg(string strMsg)
        {
            if (!strMsg.Equals(""))
            {
                try
                {
                    Dictionary<string, object> map = (Dictionary<string, object>)JalvoVan.Framework.MJson.Parse(strMsg.Trim());
                    if (map != null)
                    {
                        // The unbox succeeds only when the parser produced a boxed Int32; any
                        // other type throws InvalidCastException, which the catch below absorbs.
                        Int32 duration = (Int32)map["duration"];
                        string type = map["type"].ToString();
                        if (type.Equals("invite"))
                        {
                            strMsg = "보이스톡해요~";
                        }
                        else if (type.Equals("bye"))
                        {
                            TimeSpan t = TimeSpan.FromSeconds(duration);
                            // TimeSpan.Hours drops whole days: 3725 seconds gives 01:02:05, while
                            // 90000 seconds gives 01:00:00.
                            strMsg = string.Format("{0:00}:{1:00}:{2:00}", t.Hours, t.Minutes, t.Seconds);
                        }
                        else if (type.Equals("canceled"))
                        {
                            strMsg = "취소합니다.";
                        }
                        else if (type.Equals("deny"))
                        {
                            strMsg = "종료합니다.";
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return strMsg;
        }
    }
}
