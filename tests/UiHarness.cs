// Runs BrileRex's main window on its own STA thread with a message loop, for the UI tests; starts
// BrileRex.exe as a user does and works its windows through the X display, where a test closes it
// (the program kills its own process when it closes).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrileRex;
using JalvoVan.Framework;
using Xunit;

[CollectionDefinition("ui", DisableParallelization = true)]
public class UiCollection { }

public static class Ui
{
    public static string AppPath { get { return Common.Path.AppPath; } }

    /// <summary>
    /// Writes the paired account into config.cfg, as a paired phone does, so that the window opens
    /// on the main screen instead of pairing.
    /// </summary>
    public static void WriteConfig(Hashtable extra = null)
    {
        Hashtable h = new Hashtable();
        h["a"] = "android/test/ko"; h["s"] = "secret"; h["ua"] = "test"; h["myid"] = "1";
        if (extra != null) foreach (DictionaryEntry e in extra) h[e.Key] = e.Value;
        Common.Util.WriteHashtable(Path.Combine(AppPath, "config.cfg"), h);
    }

    /// <summary>
    /// Shows a MainForm, runs the test body on the UI thread, and closes it without the question.
    /// </summary>
    public static void Run(Action<MainForm> body)
    {
        OnUiThread(() =>
        {
            // A new start: no room open yet.
            Common.Util.mChatID = "";
            MainForm form = new MainForm();
            try
            {
                form.Show();
                Pump(500);
                body(form);
            }
            finally
            {
                form.StopPolling();
                if (form.mProfile != null) form.mProfile.Dispose();
                form.mNotSave = true;
                Field<NotifyIcon>(form, "notifyIcon1").Dispose();
                form.Dispose();
            }
        });
    }

    // Mono's Windows Forms marshals posted work through one hidden control, made on the first
    // thread that shows a window, so all the tests' windows live on that one thread.
    private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
    private static Thread uiThread;

    public static void OnUiThread(Action action)
    {
        lock (work)
        {
            if (uiThread == null)
            {
                uiThread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
                uiThread.IsBackground = true;
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();
            }
        }
        Exception error = null;
        ManualResetEvent done = new ManualResetEvent(false);
        work.Add(() =>
        {
            try { action(); }
            catch (Exception e) { error = e; }
            finally { done.Set(); }
        });
        Assert.True(done.WaitOne(120000), "UI test timed out");
        if (error != null) throw new Exception(error.Message, error);
    }

    /// <summary>
    /// Runs the message loop for the given time, so that posted events and timers are handled.
    /// </summary>
    public static void Pump(int ms)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Pumps until the condition holds, or fails after the time given.
    /// </summary>
    public static void Until(Func<bool> condition, int ms = 10000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "condition not met in time");
            Pump(20);
        }
    }

    public static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    public static XFormsAppWindow Window(MainForm form)
    {
        return Field<XFormsAppWindow>(form, "mWindow");
    }

    public static XFormsWindow Page(MainForm form)
    {
        return (XFormsWindow)Window(form).All("Page");
    }

    /// <summary>
    /// A mouse action at a point of the window, as the panel sends it.
    /// </summary>
    public static void Touch(MainForm form, int action, int x, int y, int delta = 0)
    {
        Window(form).nativeTouchEvent(new MotionEvent(action, x, y, delta));
    }

    public static void Click(MainForm form, XFormsControl c)
    {
        Rect r = c.WindowRect(null);
        int x = r.left + r.width() / 2, y = r.top + r.height() / 2;
        Touch(form, MotionEvent.ACTION_DOWN, x, y);
        Touch(form, MotionEvent.ACTION_UP, x, y);
    }

    /// <summary>
    /// Starts BrileRex.exe in its folder, as a user does (with the test's MONO_PATH and PATH).
    /// </summary>
    public static Process Start()
    {
        return Process.Start(new ProcessStartInfo("mono", "BrileRex.exe") { WorkingDirectory = AppPath, UseShellExecute = false });
    }

    /// <summary>
    /// Runs xdotool on the test's display (for at most a minute) and returns what it printed.
    /// </summary>
    public static string XDo(string args)
    {
        ProcessStartInfo info = new ProcessStartInfo("timeout", "60 xdotool " + args) { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process p = Process.Start(info))
        {
            string output = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return output;
        }
    }

    /// <summary>
    /// The visible windows of the title (a regular expression).
    /// </summary>
    public static string[] Windows(string title)
    {
        return XDo("search --onlyvisible --name \"" + title + "\"").Split('\n');
    }

    /// <summary>
    /// Waits (up to a minute) for a window of the title that is not among those before, and returns
    /// it: the tests' own disposed windows may still show.
    /// </summary>
    public static string NewWindow(string title, string[] before)
    {
        string window = null;
        for (int i = 0; window == null && i < 300; i++, Thread.Sleep(200))
            window = Windows(title).Except(before).FirstOrDefault();
        Assert.NotNull(window);
        return window;
    }

    /// <summary>
    /// Asks the X window to close, as a window manager's close button does (WM_DELETE_WINDOW).
    /// </summary>
    public static void CloseWindow(string window)
    {
        const string script = "import sys; from Xlib import display, protocol; d = display.Display(); w = d.create_resource_object('window', int(sys.argv[1])); "
            + "w.send_event(protocol.event.ClientMessage(window=w, client_type=d.intern_atom('WM_PROTOCOLS'), data=(32, [d.intern_atom('WM_DELETE_WINDOW'), 0, 0, 0, 0]))); d.flush()";
        Process.Start(new ProcessStartInfo("/usr/bin/python3", "-c \"" + script + "\" " + window) { UseShellExecute = false }).WaitForExit();
    }

    /// <summary>
    /// Answers the next message box with the given button once it shows; the timer stops then.
    /// </summary>
    public static System.Windows.Forms.Timer AnswerMessageBox(Form owner, DialogResult answer)
    {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        timer.Interval = 100;
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f != owner && f.Modal)
                {
                    timer.Stop();
                    f.DialogResult = answer;
                    return;
                }
            }
        };
        timer.Start();
        return timer;
    }
}
