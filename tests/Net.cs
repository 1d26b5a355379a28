// Raw HTTP over loopback for the server tests, and the repository's paths.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public static class Net
{
    public static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Sends the request as it is and returns every byte of the answer, up to the server's close.
    /// </summary>
    public static byte[] Send(int port, string request, int timeout = 60000)
    {
        using (TcpClient client = new TcpClient("127.0.0.1", port))
        {
            client.ReceiveTimeout = timeout;
            NetworkStream s = client.GetStream();
            byte[] data = Encoding.UTF8.GetBytes(request);
            s.Write(data, 0, data.Length);
            MemoryStream answer = new MemoryStream();
            s.CopyTo(answer);
            return answer.ToArray();
        }
    }

    public static byte[] Get(int port, string path)
    {
        return Send(port, "GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\nConnection: close\r\n\r\n");
    }

    public static byte[] Body(byte[] answer)
    {
        string text = Encoding.ASCII.GetString(answer);
        int end = text.IndexOf("\r\n\r\n");
        if (end == -1) return new byte[0];
        byte[] body = new byte[answer.Length - end - 4];
        Array.Copy(answer, end + 4, body, 0, body.Length);
        return body;
    }

    public static string Text(byte[] answer)
    {
        return Encoding.UTF8.GetString(Body(answer));
    }

    /// <summary>
    /// Starts a stand-in script of the repository with python3 and waits for its first line
    /// ("... on ...").
    /// </summary>
    public static Process StandIn(string script, string args)
    {
        Process p = Process.Start(new ProcessStartInfo("python3", "\"" + Repo(script) + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true });
        p.StandardOutput.ReadLine();
        return p;
    }

    /// <summary>
    /// A path in the repository (found upward from the program folder).
    /// </summary>
    public static string Repo(string path)
    {
        string dir = Common.Path.AppPath;
        while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
        return Path.Combine(dir, path);
    }
}
