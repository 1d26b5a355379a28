// Rules of the framework that the screens rest on: JSON reading and text line splitting.
using System.Collections.Generic;
using JalvoVan.Framework;
using Xunit;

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

        Assert.Null(MJson.Parse(""));
        Assert.Null(MJson.Parse("{\"a\":1"));
        Assert.Null(MJson.Parse("{\"a\":1} x"));
    }

    [Fact]
    public void TextIsSplitAtSpacesOrBetweenLettersAndCutWithDots()
    {
        MGraphics g = new MGraphics();
        g.SetFont(MFontManager.GetFont(null, 10, false, false));
        int w = g.MeasureText("hello world") - 1;

        ArrayList<string> lines = g.SplitLines("hello world\r\n\r\n가나다라마바사아자차카타파하", w, 0);
        Assert.Equal("hello", lines.get(0));
        Assert.Equal("world", lines.get(1));
        Assert.Equal("", lines.get(2));
        Assert.True(lines.size() > 4);
        for (int i = 3; i < lines.size(); i++) Assert.True(g.MeasureText(lines.get(i)) <= w);
        Assert.Equal("가나다라마바사아자차카타파하", string.Concat(lines.GetRange(3, lines.size() - 3)));

        string cut = g.EllipsisString("hello world", w);
        Assert.EndsWith("...", cut);
        Assert.True(g.MeasureText(cut) <= w);
        Assert.Equal("hello", g.EllipsisString("hello", w));
    }
}
