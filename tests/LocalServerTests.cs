// A first start of BrileRex.exe (no config.cfg yet): the PIN in the title, the local HTTP
// server on SERVER_PORT with its pages and the User table, and the client to the stand-in relay on
// PROXY_SERVER_PORT (both ports from Server.xml).
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Mono.Data.Sqlite;
using Xunit;

/// <summary>
/// Shared by every test in the class: removes config.cfg so the program starts as on its first run,
/// reads both ports from Server.xml, starts the relay script before the program so the program has
/// something to register with, and keeps the PIN the relay reports.
/// </summary>
public class FirstStart : IDisposable
{
    public Http.Config Config = new Http.Config();
    public Process Relay, App;
    public string Pin;

    public FirstStart()
    {
        File.Delete(Path.Combine(Ui.AppPath, "config.cfg"));
        Config.Load(Path.Combine(Ui.AppPath, "Server.xml"));
        Relay = Net.StandIn("stubs/relay.py", "" + Config.PROXY_SERVER_PORT);
        App = Ui.Start();
        // Net.StandIn already consumed the script's first line, so this reads the next one, which
        // the relay prints once the program has registered.
        Task<string> registered = Relay.StandardOutput.ReadLineAsync();
        Assert.True(registered.Wait(60000), "BrileRex did not register with the relay");
        // The PIN is whatever follows "registered " on that line.
        Pin = registered.Result.Replace("registered ", "");
    }

    public void Dispose()
    {
        App.Kill();
        Relay.Kill();
    }
}

[Collection("ui")]
public class LocalServerTests : IClassFixture<FirstStart>
{
    FirstStart start;
    int port;

    public LocalServerTests(FirstStart start) { this.start = start; port = start.Config.SERVER_PORT; }

    /// <summary>
    /// Returns one column of the User row for a phone as a string, or null when no row matches; the
    /// phone is bound as a parameter but the column name is pasted into the SQL, so callers pass
    /// only fixed column names.
    /// </summary>
    static string Column(string phone, string column)
    {
        using (SqliteConnection c = new SqliteConnection("Data Source=" + Common.Path.MapPath("/User.db")))
        {
            c.Open();
            SqliteCommand cmd = c.CreateCommand();
            cmd.CommandText = "SELECT " + column + " FROM User WHERE PhoneNumber = @p";
            cmd.Parameters.AddWithValue("@p", phone);
            return cmd.ExecuteScalar() as string;
        }
    }

    [Fact]
    public void FirstStartShowsThePinOfThisMachineInTheTitle()
    {
        Common.Util.GetMAC();
        Assert.Equal(Http.HttpCloudClient.GetPINCode(), start.Pin);
        // The ^ and $ anchors make the title match the PIN exactly; --sync makes the search wait
        // for such a window, and any non-empty output means one was found.
        Assert.NotEqual("", Ui.XDo("search --sync --name ^" + start.Pin + "$"));
    }

    [Fact]
    public void ConfigRegistersThePhone()
    {
        // The tick suffix gives each run a new phone number, so rows left by earlier runs can't
        // satisfy the asserts.
        string phone = "010" + DateTime.Now.Ticks % 100000000;
        // In a query a + decodes to a space; the asserts below expect the server to store the
        // address in dotted form.
        byte[] answer = Net.Get(port, "/config?phone=" + phone + "&androidip=192+168+0+5&installId=inst1&version=2.7");
        Assert.Equal("{\"result\":\"1\"}", Net.Text(answer));
        Assert.Equal("192.168.0.5", Column(phone, "RecentIP"));
        Assert.Equal("inst1", Column(phone, "installId"));
        Assert.Equal("2.7", Column(phone, "AndroidVer"));
    }

    [Fact]
    public void RepeatedParameterKeepsTheLastValue()
    {
        string phone = "011" + DateTime.Now.Ticks % 100000000;
        // version appears twice; the assert below expects the second value to win.
        Assert.Equal("{\"result\":\"1\"}", Net.Text(Net.Get(port, "/config?phone=" + phone + "&androidip=1+2+3+4&version=1&version=2")));
        Assert.Equal("2", Column(phone, "AndroidVer"));

        // a form posted to a URL whose query has the same field
        string form = "phone=" + phone + "&androidip=1+2+3+5";
        // The query and the body both carry phone, but only the body has androidip, so the stored
        // RecentIP shows the body was read; Content-Length uses the character count, which equals
        // the byte count because the form is ASCII.
        Assert.Equal("{\"result\":\"1\"}", Net.Text(Net.Send(port, "POST /config?phone=" + phone + " HTTP/1.1\r\nHost: 127.0.0.1\r\n"
            + "Content-Type: application/x-www-form-urlencoded\r\nContent-Length: " + form.Length + "\r\nConnection: close\r\n\r\n" + form)));
        Assert.Equal("1.2.3.5", Column(phone, "RecentIP"));
    }

    [Fact]
    public void PhonesRegisteringAtOnceKeepTheirOwnRows()
    {
        // one phone through the relay, the other on the local port, at the same time
        string stamp = "" + DateTime.Now.Ticks % 1000000;
        // Relayed requests carry the PIN as the first path segment; the 021 and 022 prefixes keep
        // the two sets of numbers apart.
        Task relayed = Task.Run(() =>
        {
            for (int i = 0; i < 10; i++)
                Net.Get(start.Config.PROXY_SERVER_PORT, "/" + start.Pin + "/config?phone=021" + stamp + i + "&androidip=10+0+0+1&version=1");
        });
        for (int i = 0; i < 10; i++)
            Net.Get(port, "/config?phone=022" + stamp + i + "&androidip=10+0+0+2&version=1");
        // Both loops must be done before any row is read.
        relayed.Wait();
        for (int i = 0; i < 10; i++)
        {
            Assert.Equal("10.0.0.1", Column("021" + stamp + i, "RecentIP"));
            Assert.Equal("10.0.0.2", Column("022" + stamp + i, "RecentIP"));
        }
    }

    [Fact]
    public void ConfigWithoutPhoneFails()
    {
        Assert.Equal("{\"result\":\"-1\"}", Net.Text(Net.Get(port, "/config?androidip=1+2+3+4")));
    }

    [Fact]
    public void RequestWithoutHostIsBad()
    {
        // An HTTP/1.0 request with no Host header; the whole raw answer, status line included, is
        // decoded.
        string answer = Encoding.ASCII.GetString(Net.Send(port, "GET /config?phone=1 HTTP/1.0\r\n\r\n"));
        Assert.StartsWith("HTTP/1.1 400 Bad Request", answer);
    }

    [Fact]
    public void DefaultServesFilesUnderTheRootOnly()
    {
        Directory.CreateDirectory(Common.Path.MapPath("/site"));
        File.WriteAllText(Common.Path.MapPath("/site/page.html"), "<p>local</p>");
        // Written to the parent of the program folder, which /../outside.txt would reach if the
        // server left its root.
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(Common.Path.AppPath), "outside.txt"), "secret");

        Assert.Equal("<p>local</p>", Net.Text(Net.Get(port, "/site/page.html")));
        // Empty means no bytes at all came back, not even a status line.
        Assert.Empty(Net.Get(port, "/../outside.txt"));
        Assert.Empty(Net.Get(port, "/site/missing.html"));
    }

    [Fact]
    public void RelayedRequestGetsTheSameAnswer()
    {
        int relayPort = start.Config.PROXY_SERVER_PORT;
        string path = "/config?phone=0107777&androidip=10+0+0+7&installId=r&version=1";
        string relayed = Net.Text(Net.Get(relayPort, "/" + start.Pin + path));
        Assert.Equal("{\"result\":\"1\"}", relayed);
        // The same phone is registered twice, once through the relay and once directly, and both
        // answers must be identical.
        Assert.Equal(Net.Text(Net.Get(port, path)), relayed);
        // A PIN that is not registered gets a 404.
        Assert.StartsWith("HTTP/1.1 404", Encoding.ASCII.GetString(Net.Get(relayPort, "/000000" + path)));
    }

    [Fact]
    public async Task GetMsgAndDisconnectReachTheWindow()
    {
        Assert.Equal("{\"result\":\"1\"}", Net.Text(Net.Get(port, "/getmsg?name=friend&msg=hello")));
        Assert.Equal("{\"result\":\"-1\"}", Net.Text(Net.Get(port, "/getmsg?name=friend")));

        // The window asks before it closes (a box with OK and Cancel): stay open.
        string[] boxes = Ui.Windows("^Cancel$");
        // The request runs on a pool thread so this thread stays free to handle the box.
        Task<byte[]> answer = Task.Run(() => Net.Get(port, "/disconnect"));
        Ui.NewWindow("^Cancel$", boxes);
        // Escape cancels the box; the answer is still success and the program keeps running.
        Ui.XDo("key Escape");
        Assert.Equal("{\"result\":\"1\"}", Net.Text(await answer));
        Assert.False(start.App.HasExited);
    }
}
