// Rules of the framework that the screens rest on: JSON reading, text line splitting, Hangul
// letters, markup attributes, the control tree, filtered lists, drawing, and screen loading.
using System;
using System.Collections.Generic;
using System.Drawing;
using JalvoVan.Framework;
using Xunit;

/// <summary>
/// In the "ui" collection, so these tests never run alongside ChatTests.
/// </summary>
[Collection("ui")]
public class FrameworkTests
{
    [Fact]
    public void JsonReadsTalkAnswersIntoDictionariesListsAndInts()
    {
        var d = (Dictionary<string, object>)MJson.Parse(
            "{\"status\":0,\"total\":2,\"chatInfos\":[{\"chatId\":12345678901,\"lastMessage\":\"a\\\"b\\u00e9\\n\",\"x\":1.5,\"ok\":true,\"n\":null}]}");
        Assert.Equal(0, (int)d["status"]);
        var room = (Dictionary<string, object>)((List<object>)d["chatInfos"])[0];
        Assert.Equal(12345678901L, room["chatId"]);
        Assert.Equal("a\"b\u00e9\n", room["lastMessage"]);
        Assert.Equal(1.5, room["x"]);
        Assert.Equal(true, room["ok"]);
        Assert.Null(room["n"]);

        // Empty text, an unclosed object and trailing text after a complete object all give null
        // instead of throwing.
        Assert.Null(MJson.Parse(""));
        Assert.Null(MJson.Parse("{\"a\":1"));
        Assert.Null(MJson.Parse("{\"a\":1} x"));
    }

    [Fact]
    public void TextIsSplitAtSpacesOrBetweenLettersAndCutWithDots()
    {
        MGraphics g = new MGraphics();
        g.SetFont(MFontManager.GetFont(null, 10, false, false));
        // One pixel narrower than "hello world", so that text cannot fit on one line and must
        // break at its space.
        int w = g.MeasureText("hello world") - 1;

        ArrayList<string> lines = g.SplitLines("hello world\r\n\r\n가나다라마바사아자차카타파하", w, 0);
        Assert.Equal("hello", lines.get(0));
        Assert.Equal("world", lines.get(1));
        // The blank line between the two line breaks is kept as an empty line.
        Assert.Equal("", lines.get(2));
        Assert.True(lines.size() > 4);
        // The Hangul has no spaces, so it is cut between letters, each piece within w, and joined
        // back it equals the original.
        for (int i = 3; i < lines.size(); i++) Assert.True(g.MeasureText(lines.get(i)) <= w);
        Assert.Equal("가나다라마바사아자차카타파하", string.Concat(lines.GetRange(3, lines.size() - 3)));

        string cut = g.EllipsisString("hello world", w);
        Assert.EndsWith("...", cut);
        Assert.True(g.MeasureText(cut) <= w);
        Assert.Equal("hello", g.EllipsisString("hello", w));
    }

    [Fact]
    public void HangulSplitsSyllablesAndLeavesOtherLettersAlone()
    {
        char first, middle, last;
        MHangul.Split('한', out first, out middle, out last);
        Assert.Equal(new[] { 'ㅎ', 'ㅏ', 'ㄴ' }, new[] { first, middle, last });
        MHangul.Split('Ａ', out first, out middle, out last);
        // A fullwidth Latin letter is no Hangul syllable, so Split gives '\0' for its first part.
        Assert.Equal('\0', first);
    }

    [Fact]
    public void MarkupAttributesSetWhatTheyName()
    {
        XFormsCaption c = new XFormsCaption();
        c.SetAttribute("redrawclip", "true");
        c.SetAttribute("style", "margin:2;padding:5");
        Assert.True(c.FastRedraw());
        MStyle s = c.Style();
        // One margin or padding value sets all four sides; the style keeps them as bytes.
        Assert.Equal(new byte[] { 2, 2, 2, 2, 5, 5, 5, 5 },
            new[] { s.MarginLeft, s.MarginTop, s.MarginRight, s.MarginBottom, s.PaddingLeft, s.PaddingTop, s.PaddingRight, s.PaddingBottom });
    }

    [Fact]
    public void ChildrenRemovedFromAGroupCanBeAppendedElsewhere()
    {
        XFormsGroup from = new XFormsGroup(), to = new XFormsGroup();
        XFormsCaption child = new XFormsCaption();
        from.AppendChild(child);
        // With false, the removed child stays usable: appending it to another group returns the
        // same object.
        from.RemoveAllChild(false);
        Assert.Same(child, to.AppendChild(child));
    }

    class Even : IDataFilter<object>
    {
        /// <summary>
        /// Keeps even items; the filter value argument is ignored.
        /// </summary>
        public bool FilterData(object value, object item) { return (int)item % 2 == 0; }
    }

    [Fact]
    public void AFilteredListFollowsAddsAndRemoves()
    {
        MDataProvider<object> list = new MDataProvider<object>();
        list.Add(1);
        list.Add(2);
        // The filter is set after 1 and 2 and still applies to later adds: 4 shows, 5 is hidden,
        // and removing 2 leaves only 4.
        list.Filter(null, new Even());
        list.Add(4);
        list.Add(5);
        list.Remove(2);
        Assert.Equal(new object[] { 4 }, list.VisibleArray());
    }

    class Failing : XFormsControl
    {
        protected override void OnDraw(MGraphics g) { throw new InvalidOperationException(); }
    }

    [Fact]
    public void ControlsDrawInTheirPlacesAndCaptureTheirCurrentLook()
    {
        // A control that fails to draw leaves the offset as it found it for its siblings.
        Failing failing = new Failing();
        failing.Style().Left = 10;
        failing.Style().Width = 30;
        failing.Style().Height = 30;
        MGraphics g = new MGraphics();
        // Draw must absorb the exception, or the test would end here; the offset is checked
        // against 0 although Left is 10.
        failing.Draw(g);
        Assert.Equal(0, g.OffsetX());

        // A capture after a change shows the new look alone.
        XFormsCaption changed = new XFormsCaption(), fresh = new XFormsCaption();
        foreach (XFormsCaption c in new[] { changed, fresh }) c.SetAttribute("style", "width:100;height:40");
        changed.Label("hello");
        changed.Draw(g);
        changed.Label("world");
        fresh.Label("world");
        // Every pixel of both 100 x 40 captures must match, so nothing of the first label "hello"
        // may remain.
        using (Bitmap a = changed.Capture(true), b = fresh.Capture(true))
            for (int x = 0; x < 100; x++)
                for (int y = 0; y < 40; y++) Assert.Equal(b.GetPixel(x, y), a.GetPixel(x, y));

        // Wrapped lines start inside the padding.
        XFormsCaption wrapped = new XFormsCaption();
        wrapped.SetAttribute("multiline", "true");
        wrapped.SetAttribute("style", "width:60;height:60;padding-left:20");
        wrapped.Label("hello world");
        // Columns 0 to 15 must stay fully transparent, a few pixels short of the 20 of padding.
        using (Bitmap b = wrapped.Capture(true))
            for (int x = 0; x < 16; x++)
                for (int y = 0; y < 60; y++) Assert.Equal(0, b.GetPixel(x, y).A);

        // A picture fitted to a box that does not start at zero keeps the box's size.
        Assert.Equal(100, MUtils.AspectRatioRect(new Rect(10, 20, 110, 70), 200, 50).width());
        // The box from (10,20) to (110,70) is 100 x 50: a 4:1 picture fills its width of 100, and
        // a 1:4 picture its height of 50.
        Assert.Equal(50, MUtils.AspectRatioRect(new Rect(10, 20, 110, 70), 50, 200).height());
    }

    /// <summary>
    /// Records the name of each event it hears; the test registers its two methods by name.
    /// </summary>
    public class Handler
    {
        public List<string> Heard = new List<string>();
        public void OnClose(MEvent e) { Heard.Add(e.Name()); }
        public void OnReload(MEvent e) { Heard.Add(e.Name()); }
    }

    [Fact]
    public void AScreenLoadsAndReloadsAndAnInputKeepsItsPresetText()
    {
        Ui.WriteConfig();
        Ui.Run(form =>
        {
            XFormsWindow page = Ui.Page(form);
            Assert.True(page.Load("form/Tab1.jalsafen"));

            // A persistent screen reloaded stays: its handler hears one ON_RELOAD and no ON_CLOSE.
            Handler handler = new Handler();
            // Makes the window persist and sets its handler object and event methods directly, so
            // Reload can call them.
            page.mWindowData.mPersist = true;
            page.mWindowData.mClassInstance = handler;
            page.mWindowData.mEventMethods.put("OnClose", typeof(Handler).GetMethod("OnClose"));
            page.mWindowData.mEventMethods.put("OnReload", typeof(Handler).GetMethod("OnReload"));
            page.Reload();
            Assert.Equal(new[] { MEvent.ON_RELOAD }, handler.Heard);
            Assert.Equal(50, page.All("FriendList").ChildCount());

            XFormsInput input = new XFormsInput();
            input.Value("안녕");
            input.Style().FontFamily = "Verdana";
            page.AppendChild(input);
            // PrepareLoad must not replace a value set before it.
            input.PrepareLoad();
            Assert.Equal("안녕", input.Value());
        });
    }
}
