/*
 * The HTTP server of the program. It reads each request, keeps one session per client address,
 * makes the page for the request's path with the page factory it was given, runs it (on a thread of
 * its own when the page's UseThread() says so) and sends the answer. BrileRex serves cssp._Factory's
 * pages under CONTENT_PATH and keeps a client to the talk proxy; PCVServer serves SServer's pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Http
{
    public class HttpServer
    {
        public HttpCloudClient proxyClient;

        private Func<string, cssp._Base> createPage;
        private cssp.Server server;
        private Config proxyConfig;
        private TcpListener listener;
        private Dictionary<string, HttpSession> sessions = new Dictionary<string, HttpSession>();

        /// <summary>
        /// BrileRex's server: cssp._Factory's pages, files under CONTENT_PATH, the talk proxy of
        /// MainForm.Config.
        /// </summary>
        public HttpServer()
            : this(cssp._Factory.CreatePage, new cssp.Server(
                BrileRex.MainForm.Config != null ? BrileRex.MainForm.Config.CONTENT_PATH : Common.Path.AppPath,
                Common.Path.MapPath("/temp")))
        {
            proxyConfig = BrileRex.MainForm.Config;
        }

        public HttpServer(Func<string, cssp._Base> createPage, cssp.Server server)
        {
            this.createPage = createPage;
            this.server = server;
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Start();

            if (proxyConfig != null && proxyConfig.PROXY_SERVER_IP != "")
            {
                proxyClient = new HttpCloudClient(this, proxyConfig.PROXY_SERVER_IP, proxyConfig.PROXY_SERVER_PORT);
                proxyClient.Start();
            }
        }

        public void Close()
        {
            listener.Stop();
            lock (sessions)
            {
                foreach (HttpSession session in sessions.Values)
                    cssp._Factory.SessionClose(session);
                sessions.Clear();
            }
        }

        private void Listen()
        {
            for (;;)
            {
                Socket socket;
                try
                {
                    socket = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return; // Close()
                }
                socket.ReceiveTimeout = 10000;
                NetworkStream stream = new NetworkStream(socket, true);
                Serve(stream, stream, ((IPEndPoint)socket.RemoteEndPoint).Address.ToString(), true);
            }
        }

        /// <summary>
        /// Answers one request that came through the talk proxy, the same way as on the local port.
        /// </summary>
        internal byte[] Answer(byte[] request)
        {
            MemoryStream output = new MemoryStream();
            Serve(new MemoryStream(request), output, "proxy", false);
            return output.ToArray();
        }

        private void Serve(Stream input, Stream output, string address, bool threads)
        {
            HttpResponse response = new HttpResponse(output);
            try
            {
                HttpRequest request = ReadRequest(input);
                if (request == null)
                {
                    response.Close();
                    return;
                }

                cssp.svrparam p = new cssp.svrparam();
                p.session = Session(address);
                p.request = request;
                p.response = response;
                cssp._Base page = createPage(request.Page);

                if (threads && page.UseThread())
                    new Thread(() => Run(page, p)).Start();
                else
                    Run(page, p);
            }
            catch (Exception e)
            {
                cssp.Server.Log("HttpServer: " + e.Message);
                response.Close();
            }
        }

        private static void Run(cssp._Base page, cssp.svrparam p)
        {
            try
            {
                page.Process(p);
                p.response.End();
            }
            catch (Exception e)
            {
                cssp.Server.Log("HttpServer: " + e.Message);
                p.response.Close();
            }
        }

        private HttpSession Session(string address)
        {
            lock (sessions)
            {
                HttpSession session;
                if (!sessions.TryGetValue(address, out session))
                {
                    session = new HttpSession(server);
                    sessions[address] = session;
                    cssp._Factory.SessionOpen(session);
                }
                return session;
            }
        }

        /// <summary>
        /// Reads the header up to the empty line and, after it, a body of Content-Length bytes,
        /// url-encoded form fields.
        /// </summary>
        private static HttpRequest ReadRequest(Stream input)
        {
            MemoryStream data = new MemoryStream();
            byte[] buffer = new byte[4096];
            int end = -1;
            while (end == -1)
            {
                int n = input.Read(buffer, 0, buffer.Length);
                if (n <= 0) return null;
                data.Write(buffer, 0, n);
                end = Encoding.ASCII.GetString(data.GetBuffer(), 0, (int)data.Length).IndexOf("\r\n\r\n");
            }

            byte[] all = data.ToArray();
            HttpRequest request = new HttpRequest(Encoding.UTF8.GetString(all, 0, end + 4));

            string length = (string)request.Header["Content-Length"];
            if (length != null)
            {
                int size = int.Parse(length);
                MemoryStream body = new MemoryStream();
                body.Write(all, end + 4, all.Length - end - 4);
                while (body.Length < size)
                {
                    int n = input.Read(buffer, 0, buffer.Length);
                    if (n <= 0) break;
                    body.Write(buffer, 0, n);
                }
                request.SetUrlEncodedPostData(Encoding.UTF8.GetString(body.ToArray()));
            }
            return request;
        }
    }
}
