/*
 * Appends timestamped lines to a log file, and to the console when ConsoleOut is set. m_main is the
 * main window, which the screens' code-behinds reach through MainForm.Log.
 */
using System;
using System.IO;
using System.Text;

namespace Common
{
    public class LogFile
    {
        private string mPath;

        public bool ConsoleOut = true;
        public BrileRex.MainForm m_main;

        public LogFile(string path)
        {
            mPath = path;
        }

        /// <summary>
        /// Without arguments the text is written as it is, so JSON and other texts with braces
        /// need no escaping.
        /// </summary>
        public void WriteLine(string format, params object[] args)
        {
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text;
            lock (this)
            {
                if (ConsoleOut) Console.WriteLine(line);
                try
                {
                    File.AppendAllText(mPath, line + Environment.NewLine, Encoding.UTF8);
                }
                catch (Exception)
                {
                }
            }
        }

        public void WriteException(Exception ex)
        {
            WriteLine("EXCEPTION {0}\n{1}", ex.Message, ex.StackTrace);
        }
    }
}
