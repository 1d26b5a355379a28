// The main window, its tray menu, the second-start message, the friend list, and the
// window's place and group chats kept by a close.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BrileRex;
using JalvoVan.Framework;
using Xunit;

[Collection("ui")]
public class MainWindowTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from the config
    /// Ui.WriteConfig writes.
    /// </summary>
    public MainWindowTests()
    {
        Ui.WriteConfig();
    }

    [Fact]
    public void StartShowsMainScreenWithFriendList()
    {
        Ui.Run(form =>
        {
            XFormsAppWindow w = Ui.Window(form);
            foreach (string id in new[] { "TitleLabel", "BADGE", "DELETE_BTN", "UPLOAD_BTN", "Tab1", "Tab2" })
                Assert.NotNull(w.All(id));
            Assert.EndsWith("form/Tab1.jalsafen", Ui.Page(form).Src());
            // FriendList holds 50 items, counted in the scroll test as 10 headers and 40 friends.
            Assert.Equal(50, Ui.Page(form).All("FriendList").ChildCount());
            Assert.Equal("BrileRex v2.7", form.Text);
        });
    }

    [Fact]
    public void CloseFromTrayMenuAsksFirst()
    {
        Ui.Run(form =>
        {
            ToolStripMenuItem close = Ui.Field<ToolStripMenuItem>(form, "toolStripMenuItemClose");
            // Cancel is given as the answer to the question the click raises, and the form must
            // stay visible.
            Ui.AnswerMessageBox(form, DialogResult.Cancel);
            close.PerformClick();
            Assert.True(form.Visible);
        });
    }

    [Fact]
    public void ClosingAfterTheQuestionKeepsWindowPlaceAndGroupChats()
    {
        // The program runs as its own process here so a real close can save config.cfg and
        // group.cfg on exit.
        Ui.WriteConfig(new Hashtable { { "_wheight_", "480" } });
        string groups = Path.Combine(Ui.AppPath, "group.cfg");
        var room = new System.Collections.Generic.Dictionary<string, object> { { "directChatId", "9" }, { "nickName", "모임" } };
        Common.Util.WriteList(groups, new System.Collections.Generic.List<object> { room });
        // Window lists taken before the start let the new main window and the new question box be
        // found among existing ones.
        string[] before = Ui.Windows("BrileRex v2.7"), boxes = Ui.Windows("^Cancel$");
        Process app = Ui.Start();
        try
        {
            string window = Ui.NewWindow("BrileRex v2.7", before);
            // Deleted once the window is up, so a group.cfg found after exit can only have been
            // written at close.
            File.Delete(groups);
            // The saved _wleft_ and _wtop_ below must equal these 30 and 60.
            Ui.XDo("windowmove " + window + " 30 60");
            Ui.CloseWindow(window);
            Ui.NewWindow("^Cancel$", boxes);
            Assert.False(app.HasExited);
            // Return confirms the question; the program must then exit within 30 s.
            Ui.XDo("key Return");
            Assert.True(app.WaitForExit(30000));
        }
        finally
        {
            // Keeps a program that did not exit from outliving the test.
            if (!app.HasExited) app.Kill();
        }
        Hashtable saved = Common.Util.ReadHashtable(Path.Combine(Ui.AppPath, "config.cfg"));
        Assert.Equal("480", saved["_wheight_"]);
        Assert.Equal("30", saved["_wleft_"]);
        Assert.Equal("60", saved["_wtop_"]);
        Assert.Equal("모임", ((System.Collections.Generic.Dictionary<string, object>)Common.Util.ReadList(groups)[0])["nickName"]);
        File.Delete(groups);
    }

    [Fact]
    public void HeightAndGroupChatsComeBackAndTheTrayShowsTheWindow()
    {
        // Height, position and one group chat are written before the start; only the height and
        // the group list are checked.
        Ui.WriteConfig(new Hashtable { { "_wheight_", "480" }, { "_wleft_", "30" }, { "_wtop_", "40" } });
        var room = new System.Collections.Generic.Dictionary<string, object> { { "directChatId", "9" }, { "nickName", "모임" } };
        Common.Util.WriteList(Path.Combine(Ui.AppPath, "group.cfg"), new System.Collections.Generic.List<object> { room });
        Ui.Run(form =>
        {
            // Mono centres the window after its Load (StartPosition), so only the height stays.
            Assert.Equal(480, form.Height);
            Assert.Equal("모임", ((System.Collections.Generic.Dictionary<string, object>)form.mGroupChatList[0])["nickName"]);

            // Hidden to the tray and shown again from its menu.
            form.HideControl();
            // HideControl hides the form, and the tray menu's Open item must show it again.
            Ui.Field<ToolStripMenuItem>(form, "toolStripMenuItemOpen").PerformClick();
            Assert.True(form.Visible);
        });
        File.Delete(Path.Combine(Ui.AppPath, "group.cfg"));
    }

    [Fact]
    public void ShowMeMessageBringsHiddenWindowBack()
    {
        Ui.Run(form =>
        {
            form.HideControl();
            Assert.False(form.Visible);

            // WM_SHOWME is read from BrileRex.NativeMethods by reflection and the protected
            // WndProc is called directly, which delivers the message without posting it.
            int showMe = (int)typeof(MainForm).Assembly.GetType("BrileRex.NativeMethods").GetField("WM_SHOWME").GetValue(null);
            Message m = Message.Create(form.Handle, showMe, IntPtr.Zero, IntPtr.Zero);
            typeof(MainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { m });
            // Pumps messages for 200 ms so work the handler queued can run before the checks.
            Ui.Pump(200);
            Assert.True(form.Visible);
            Assert.Equal(FormWindowState.Normal, form.WindowState);
        });
    }

    [Fact]
    public void FriendListScrollsWithWheelWithinItsRange()
    {
        Ui.Run(form =>
        {
            XFormsRepeat list = (XFormsRepeat)Ui.Page(form).All("FriendList");
            Rect r = list.WindowRect(null);
            int x = r.left + 20, y = r.top + 20;

            // A positive delta at the top must leave the list at 0, one notch down moves it 60
            // pixels, and a hundred more notches must stop at the content height minus the visible
            // height.
            Ui.Touch(form, MotionEvent.ACTION_WHEEL, x, y, 120);
            Assert.Equal(0, list.ScrollY());
            Ui.Touch(form, MotionEvent.ACTION_WHEEL, x, y, -120);
            Assert.Equal(60, list.ScrollY());
            for (int i = 0; i < 100; i++) Ui.Touch(form, MotionEvent.ACTION_WHEEL, x, y, -120);
            // 10 headers of 24 and 40 friends of 50 fill 2240 pixels.
            Assert.Equal(2240 - list.ContentRect().height(), list.ScrollY());
        });
    }

    [Fact]
    public void ClickOnPictureFadesItIn()
    {
        Ui.Run(form =>
        {
            XFormsControl picture = Ui.Page(form).All("UserPicture");
            Ui.Click(form, picture);
            // Clicking first drops the picture's alpha below 255; a later rise above that first
            // value shows it fading in.
            Ui.Until(() => picture.Style().AlphaBlend < 255);
            int first = picture.Style().AlphaBlend;
            Ui.Until(() => picture.Style().AlphaBlend > first);
        });
    }
}
