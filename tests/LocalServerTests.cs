// B3 and B4: BrileRex's local HTTP server, its pages, the User table, and the stand-in relay.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

public class LocalServer : IDisposable
{
    public int Port = Net.FreePort();
    public Http.HttpServer Server = new Http.HttpServer();

    public LocalServer() { Server.Start(Port); }

    public void Dispose() { Server.Close(); }
}

public class LocalServerTests : IClassFixture<LocalServer>
{
    int port;
    Http.HttpServer server;

    public LocalServerTests(LocalServer s) { port = s.Port; server = s.Server; }

    static string Column(string phone, string column)
    {
        using (SqliteConnection c = new SqliteConnection("Data Source=" + Common.Path.MapPath("/User.db")))
        {
            c.Open();
            SqliteCommand cmd = c.CreateCommand();
            cmd.CommandText = "SELECT " + column + " FROM User WHERE PhoneNumber = @p";
            cmd.Parameters.AddWithValue("@p", phone);
            return (string)cmd.ExecuteScalar();
        }
    }

    [Fact]
    public void ConfigRegistersThePhone()
    {
        string phone = "010" + DateTime.Now.Ticks % 100000000;
        byte[] answer = Net.Get(port, "/config?phone=" + phone + "&androidip=192+168+0+5&installId=inst1&version=2.7");
        Assert.Equal("{\"result\":\"1\"}", Net.Text(answer));
        Assert.Equal("192.168.0.5", Column(phone, "RecentIP"));
        Assert.Equal("inst1", Column(phone, "installId"));
        Assert.Equal("2.7", Column(phone, "AndroidVer"));
    }

    [Fact]
    public void ConfigWithoutPhoneFails()
    {
        Assert.Equal("{\"result\":\"-1\"}", Net.Text(Net.Get(port, "/config?androidip=1+2+3+4")));
    }

    [Fact]
    public void RequestWithoutHostIsBad()
    {
        string answer = Encoding.ASCII.GetString(Net.Send(port, "GET /config?phone=1 HTTP/1.0\r\n\r\n"));
        Assert.StartsWith("HTTP/1.1 400 Bad Request", answer);
    }

    [Fact]
    public void DefaultServesFilesUnderTheRootOnly()
    {
        Directory.CreateDirectory(Common.Path.MapPath("/site"));
        File.WriteAllText(Common.Path.MapPath("/site/page.html"), "<p>local</p>");
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(Common.Path.AppPath), "outside.txt"), "secret");

        Assert.Equal("<p>local</p>", Net.Text(Net.Get(port, "/site/page.html")));
        Assert.Empty(Net.Get(port, "/../outside.txt"));
        Assert.Empty(Net.Get(port, "/site/missing.html"));
    }

    [Fact]
    public void RelayedRequestGetsTheSameAnswer()
    {
        Common.Util.mMAC = "00112233AABB";
        string pin = Http.HttpCloudClient.GetPINCode();
        int relayPort = Net.FreePort();
        ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + Net.Repo("stubs/relay.py") + "\" " + relayPort);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        Process relay = Process.Start(info);
        Http.HttpCloudClient client = new Http.HttpCloudClient(server, "127.0.0.1", relayPort);
        try
        {
            relay.StandardOutput.ReadLine(); // "relay on ..."
            client.Start();
            Assert.Equal("registered " + pin, relay.StandardOutput.ReadLine());

            string path = "/config?phone=0107777&androidip=10+0+0+7&installId=r&version=1";
            string relayed = Net.Text(Net.Get(relayPort, "/" + pin + path));
            Assert.Equal("{\"result\":\"1\"}", relayed);
            Assert.Equal(Net.Text(Net.Get(port, path)), relayed);
            Assert.StartsWith("HTTP/1.1 404", Encoding.ASCII.GetString(Net.Get(relayPort, "/000000" + path)));
        }
        finally
        {
            client.thread.Abort();
            relay.Kill();
        }
    }
}
