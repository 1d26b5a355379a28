// B4: /getmsg and /disconnect reach the main window's methods (MainForm.GetMessage, FriendsList).
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[Collection("ui")]
public class PagesToMainFormTests
{
    public PagesToMainFormTests()
    {
        Ui.WriteConfig();
    }

    static void WithServer(Action<int> body)
    {
        int port = Net.FreePort();
        Http.HttpServer server = new Http.HttpServer();
        server.Start(port);
        try { body(port); }
        finally
        {
            server.Close();
            if (server.proxyClient != null) server.proxyClient.thread.Abort();
        }
    }

    static string Ask(int port, string path)
    {
        Task<byte[]> answer = Task.Run(() => Net.Get(port, path));
        Ui.Until(() => answer.IsCompleted, 30000);
        return Net.Text(answer.Result);
    }

    [Fact]
    public void GetMsgAndDisconnectReachTheWindow()
    {
        Ui.Run(form => WithServer(port =>
        {
            Assert.Same(form, BrileRex.MainForm.Log.m_main);
            Assert.Equal("{\"result\":\"1\"}", Ask(port, "/getmsg?name=friend&msg=hello"));
            Assert.Equal("{\"result\":\"-1\"}", Ask(port, "/getmsg?name=friend"));

            // The window deletes config.cfg and asks before it closes: stay open.
            Ui.AnswerMessageBox(form, DialogResult.Cancel);
            Assert.Equal("{\"result\":\"1\"}", Ask(port, "/disconnect"));
            Assert.False(File.Exists(Path.Combine(Ui.AppPath, "config.cfg")));
            Assert.True(form.Visible);
        }));
    }
}
