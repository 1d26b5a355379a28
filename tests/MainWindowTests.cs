// B1 and B2: the main window, its tray menu, the second-start message, and the friend list.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using BrileRex;
using JalvoVan.Framework;
using Xunit;

[Collection("ui")]
public class MainWindowTests
{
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
            Ui.AnswerMessageBox(form, DialogResult.Cancel);
            close.PerformClick();
            Assert.True(form.Visible);

            Ui.AnswerMessageBox(form, DialogResult.OK);
            close.PerformClick();
            Assert.False(form.Visible);
            // The window's size and place are kept for the next start.
            Hashtable saved = Common.Util.ReadHashtable(Path.Combine(Ui.AppPath, "config.cfg"));
            Assert.Equal("" + form.Height, saved["_wheight_"]);
        });
    }

    [Fact]
    public void ShowMeMessageBringsHiddenWindowBack()
    {
        Ui.Run(form =>
        {
            form.HideControl();
            Assert.False(form.Visible);

            int showMe = (int)typeof(MainForm).Assembly.GetType("BrileRex.NativeMethods").GetField("WM_SHOWME").GetValue(null);
            Message m = Message.Create(form.Handle, showMe, IntPtr.Zero, IntPtr.Zero);
            typeof(MainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { m });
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
            Ui.Until(() => picture.Style().AlphaBlend < 255);
            int first = picture.Style().AlphaBlend;
            Ui.Until(() => picture.Style().AlphaBlend > first);
        });
    }
}
