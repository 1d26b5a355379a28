/*
 * Starts BrileRex. A second start finds the first one by its named mutex, asks it to come to the
 * front with the WM_SHOWME message that NativeMethods registers, and ends.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace BrileRex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            bool createdNew;
            using (Mutex mutex = new Mutex(true, "BrileRex_SingleInstance", out createdNew))
            {
                if (!createdNew)
                {
                    NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
        }
    }
}
