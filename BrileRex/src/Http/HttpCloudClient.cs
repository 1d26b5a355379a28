/*
 * The client to the talk proxy. The phone reaches this PC through the proxy by the PIN code shown in
 * the title: the client's thread connects to PROXY_SERVER_IP:PROXY_SERVER_PORT, registers with
 * "REGISTER <PIN>\n", and then answers each request the proxy relays with the local server's pages.
 * A relayed request and its answer each come as "<byte count>\n" and the bytes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Http
{
    public class HttpCloudClient
    {
        public Thread thread;

        private HttpServer server;
        private string ip;
        private int port;

        public HttpCloudClient(HttpServer server, string ip, int port)
        {
            this.server = server;
            this.ip = ip;
            this.port = port;
        }

        /// <summary>
        /// The six-digit PIN of this PC, made from its MAC address (Common.Util.mMAC).
        /// </summary>
        public static string GetPINCode()
        {
            long pin = 0;
            foreach (char c in Common.Util.mMAC)
                pin = (pin * 31 + c) % 1000000;
            return pin.ToString("D6");
        }

        public void Start()
        {
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Run()
        {
            for (;;)
            {
                try
                {
                    using (TcpClient client = new TcpClient(ip, port))
                    {
                        Stream stream = client.GetStream();
                        WriteLine(stream, "REGISTER " + GetPINCode());
                        cssp.Server.Log("PROXY CONNECT " + ip + ":" + port + " PIN " + GetPINCode());
                        for (;;)
                        {
                            string line = ReadLine(stream);
                            if (line == null) break;
                            byte[] request = ReadBytes(stream, int.Parse(line));
                            byte[] answer = server.Answer(request);
                            WriteLine(stream, answer.Length.ToString());
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    cssp.Server.Log("PROXY ERROR " + e.Message);
                }
                Thread.Sleep(5000);
            }
        }

        private static void WriteLine(Stream stream, string line)
        {
            byte[] data = Encoding.ASCII.GetBytes(line + "\n");
            stream.Write(data, 0, data.Length);
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            for (;;)
            {
                int b = stream.ReadByte();
                if (b == -1) return null;
                if (b == '\n') return sb.ToString();
                sb.Append((char)b);
            }
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0) throw new IOException("proxy closed");
                read += n;
            }
            return data;
        }
    }
}
