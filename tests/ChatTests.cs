// The chat list, unread polling, a chat room and the photo viewer, against the talk-service
// stand-in.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BrileRex;
using JalvoVan.Framework;
using Xunit;

/// <summary>
/// Shares the "ui" collection, whose tests xUnit runs one at a time, so these tests take turns with
/// the form, the static config and Control.CheckForIllegalCrossThreadCalls.
/// </summary>
[Collection("ui")]
public class ChatTests : IClassFixture<TalkService>
{
    TalkService talk;

    /// <summary>
    /// xUnit builds the class anew for each test, so the folders are made and group.cfg removed
    /// before every test; File.Delete does nothing when the file is absent.
    /// </summary>
    public ChatTests(TalkService talk)
    {
        this.talk = talk;
        // A first start makes these folders.
        Directory.CreateDirectory(Path.Combine(Ui.AppPath, "temp/default"));
        Directory.CreateDirectory(Path.Combine(Ui.AppPath, "temp/full"));
        File.Delete(Path.Combine(Ui.AppPath, "group.cfg"));
    }

    /// <summary>
    /// Points the app at the fixture's talk service, opens the second tab and waits until it is the
    /// current chat view before taking its List.
    /// </summary>
    XFormsRepeat OpenChatList(MainForm form)
    {
        // The tests look at the list themselves; polling would refresh it meanwhile.
        form.StopPolling();
        MainForm.Config.TALK_URL = talk.Url;
        Ui.Click(form, Ui.Window(form).All("Tab2"));
        Ui.Until(() => Common.Util.mChatID == "Tab2");
        return (XFormsRepeat)Ui.Page(form).All("List");
    }

    /// <summary>
    /// Reads the value of the control with the given id in the given row of the list.
    /// </summary>
    static string Text(XFormsRepeat list, int row, string id)
    {
        return ((XFormsRepeat.Item)list.ChildAt(row)).ById(id).Value().ToString();
    }

    static XFormsControl Control(XFormsRepeat list, int row, string id)
    {
        return ((XFormsRepeat.Item)list.ChildAt(row)).ById(id);
    }

    [Fact]
    public void ChatListShowsRoomsNewestFirst()
    {
        // With the default pairing the list expects three rooms, and the title repeats that count.
        talk.Pair();
        Ui.Run(form =>
        {
            XFormsRepeat list = OpenChatList(form);
            Assert.Equal(3, list.ChildCount());
            Assert.Equal("채팅 (3)", Ui.Window(form).All("TitleLabel").Value());

            Assert.Equal("도윤", Text(list, 0, "FriendName"));
            Assert.Equal("(이모티콘) 안녕", Text(list, 0, "MESSAGE"));
            // Row 0's unread count is both shown and made visible; row 2 below has none, so its
            // badge is hidden.
            Assert.Equal("2", Text(list, 0, "UNREAD"));
            Assert.True(Control(list, 0, "UNREAD").Visible());
            // A group room: its first two members and the count with me.
            Assert.Equal("도윤,예린 (4명)", Text(list, 1, "FriendName"));
            Assert.Equal("img/img_group_chat.png", Text(list, 1, "FriendPicture"));
            // A room without unread messages comes from the phone, under its address-book name.
            Assert.Equal("윤가람", Text(list, 2, "FriendName"));
            Assert.Equal("다음에 또 가자", Text(list, 2, "MESSAGE"));
            Assert.False(Control(list, 2, "UNREAD").Visible());
        });
    }

    [Fact]
    public void WrongSessionGivesAnEmptyList()
    {
        // A wrong session value and a phone list with no rooms leave neither source a room, so the
        // list and the title count are both 0.
        talk.Pair(new System.Collections.Hashtable { { "s", "wrong" }, { "chat_rooms", "{\"chat_rooms\":[]}" } });
        Ui.Run(form =>
        {
            XFormsRepeat list = OpenChatList(form);
            Assert.Equal(0, list.ChildCount());
            Assert.Equal("채팅 (0)", Ui.Window(form).All("TitleLabel").Value());
        });
    }

    [Fact]
    public void PollingCountsUnreadOutsideTheOpenRoom()
    {
        talk.Pair();
        Ui.Run(form =>
        {
            form.StopPolling();
            MainForm.Config.TALK_URL = talk.Url;
            // 2001 is made the open room, so only unread messages of other rooms may count toward
            // the badge.
            Common.Util.mChatID = "2001";
            // On its own thread, as the polling thread runs it, which must leave the window to the UI thread.
            Exception error = null;
            Thread poll = new Thread(() =>
            {
                // The private polling method is called by reflection; a failure reaches the catch
                // as a TargetInvocationException and is kept for the assertion after the thread
                // ends.
                try { typeof(MainForm).GetMethod("PollingRefreshChatRoom", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null); }
                catch (Exception e) { error = e; }
            });
            // With this true, WinForms throws when a control is used off its own thread; the flag
            // is static, so finally resets it for the other tests.
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                poll.Start();
                Ui.Until(() => !poll.IsAlive);
            }
            finally { System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false; }
            Assert.Null(error);
            XFormsControl badge = Ui.Window(form).All("BADGE");
            Assert.True(badge.Visible());
            Assert.Equal("2", badge.Value());
        });
    }

    [Fact]
    public void ChatRoomShowsMessagesAsBubbles()
    {
        talk.Pair();
        Ui.Run(form =>
        {
            XFormsRepeat rooms = OpenChatList(form);
            Rect r = ((XFormsControl)rooms.ChildAt(0)).WindowRect(null);
            // A point inside the first row, 100 right of and 20 below its top-left corner, where
            // down, up and double click open the room.
            int x = r.left + 100, y = r.top + 20;
            // The room's pictures are drawn from the UI thread as they arrive.
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                Ui.Touch(form, MotionEvent.ACTION_DOWN, x, y);
                Ui.Touch(form, MotionEvent.ACTION_UP, x, y);
                Ui.Touch(form, MotionEvent.ACTION_DBLCLICK, x, y);
                Ui.Until(() => Ui.Page(form).Src().EndsWith("form/Chat.jalsafen"));
                XFormsRepeat list = (XFormsRepeat)Ui.Page(form).All("List");
                Assert.Equal(7, list.ChildCount());
                Assert.Equal("도윤", Ui.Window(form).All("TitleLabel").Value());

                // day, text, own text, voice, day, photo, emoticon
                Assert.Equal("어제 사진 보내줄게", Text(list, 1, "FriendMessage"));
                // Row 1, a friend's text, is expected to be 50 high, the base that the photo row
                // below is measured from.
                Assert.Equal("한도윤", Text(list, 1, "FriendName"));
                Assert.Equal(50, ((XFormsControl)list.ChildAt(1)).Style().Height);
                Assert.Equal("응 고마워! 기다릴게", Text(list, 2, "MyMessage"));
                Assert.Equal("00:01:05", Text(list, 3, "FriendMessage"));

                XFormsControl photo = Control(list, 5, "FriendMedia");
                Assert.True(photo.Visible());
                Assert.Equal(120, photo.Style().Width);
                Assert.Equal(90, photo.Style().Height);
                // The photo row is 50 + 90 - 10 = 130: the base row, plus the 90 of the photo,
                // less 10.
                Assert.Equal(50 + 90 - 10, ((XFormsControl)list.ChildAt(5)).Style().Height);
                // The photo's value is a path under the program folder; once the file exists,
                // pumping 300 ms lets it be drawn while the cross-thread check is still on.
                Ui.Until(() => File.Exists(Path.Combine(Ui.AppPath, photo.Value().ToString())));
                Ui.Pump(300);

                XFormsControl emot = Control(list, 6, "FriendMedia");
                Assert.Equal("img/emot/1110001.emot_001.gif", emot.Value());
                Assert.Equal(124, emot.Style().Width);
                Assert.Equal("안녕", Text(list, 6, "FriendMessage"));
            }
            finally { System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false; }
        });
    }

    [Fact]
    public void PictureClickShowsDownloadedPhoto()
    {
        talk.Pair();
        Ui.Run(form =>
        {
            XFormsRepeat list = OpenChatList(form);
            // Row 2's picture opens the profile, whose PictureBox must show a file under temp/full
            // with the same bytes as the service's full-size image.
            Ui.Click(form, Control(list, 2, "FriendPicture"));
            Ui.Until(() => form.mProfile != null && form.mProfile.Visible);
            PictureBox pic = Ui.Field<PictureBox>(form.mProfile, "pic");
            Ui.Until(() => pic.ImageLocation != null && File.Exists(pic.ImageLocation));
            Assert.StartsWith(Path.Combine(Ui.AppPath, "temp/full/"), pic.ImageLocation);
            Assert.Equal(File.ReadAllBytes(Net.Repo("stubs/talk/img/u1004_full.png")), File.ReadAllBytes(pic.ImageLocation));
            Assert.Equal("윤가람 : 여행중", Ui.Field<Label>(form.mProfile, "status_label").Text);

            // Image Search hands the search address to the shell.
            string log = Path.GetTempFileName();
            // PATH puts the repository's stubs folder first so the shell command found there is
            // used, and XDG_OPEN_LOG names the file the test reads back for the escaped image
            // address.
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
            Environment.SetEnvironmentVariable("PATH", Net.Repo("stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Ui.Field<ToolStripMenuItem>(form.mProfile, "imageSearchToolStripMenuItem").PerformClick();
            Ui.Until(() => File.ReadAllText(log).Contains("searchbyimage?image_url=" + Uri.EscapeDataString(talk.Url + "/img/u1004_full.png")));
            File.Delete(log);

            // Save As has nothing to copy while a photo's download has failed: it asks for no name.
            form.mProfile.SetPicture(talk.Url + "/img/none.png", "none");
            // none.png gives a failed download; after a second of pumping, Save As is clicked with
            // an answering timer armed, and the timer must still be enabled afterwards.
            Ui.Pump(1000);
            System.Windows.Forms.Timer answer = Ui.AnswerMessageBox(form.mProfile, DialogResult.OK);
            Ui.Field<ToolStripMenuItem>(form.mProfile, "saveAsToolStripMenuItem").PerformClick();
            Assert.True(answer.Enabled);
            answer.Stop();

            // A one-to-one room from the talk service shows its member's photo and status too.
            Ui.Click(form, Control(list, 0, "FriendPicture"));
            // Waits for the status of row 0's member, which replaces the one shown for row 2 in
            // the same label.
            Ui.Until(() => form.mProfile.Visible && Ui.Field<Label>(form.mProfile, "status_label").Text == "도윤 : 졸려~");
        });
    }
}
