// Stand-in for the music and video sites, which can't be reached here: an HTTP proxy on 127.0.0.1
// that answers http://HOST/PATH?QUERY from the sample file pages/HOST/PATH@QUERY, or pages/HOST/PATH
// where the answer does not depend on the query, and 404 where there is neither.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Sites
{
    public class SiteServer
    {
        private readonly string root;
        private readonly TcpListener listener;

        public SiteServer(string root, int port)
        {
            this.root = root;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Answer(client));
            }
        }

        // Reads the request line ("GET http://host/path?query HTTP/1.1") and the headers, then answers.
        private void Answer(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var requestLine = reader.ReadLine() ?? string.Empty;
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                var parts = requestLine.Split(' ');
                var body = parts.Length > 1 ? Find(parts[1]) : null;
                var head = string.Format("HTTP/1.1 {0}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                    body != null ? "200 OK" : "404 Not Found", body != null ? body.Length : 0);
                var headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                if (body != null && parts[0] != "HEAD")
                    stream.Write(body, 0, body.Length);
            }
        }

        private byte[] Find(string address)
        {
            Uri uri;
            if (!Uri.TryCreate(address, UriKind.Absolute, out uri))
                return null;
            var path = Path.Combine(root, uri.Host, uri.AbsolutePath.TrimStart('/'));
            foreach (var file in new[] { path + "@" + uri.Query.TrimStart('?'), path })
            {
                if (File.Exists(file))
                    return File.ReadAllBytes(file);
            }
            return null;
        }
    }

    public static class Program
    {
        // The port is the SITES_PORT setting, 8181 when it is not set.
        public static void Main(string[] args)
        {
            var port = Environment.GetEnvironmentVariable("SITES_PORT");
            var server = new SiteServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pages"), string.IsNullOrEmpty(port) ? 8181 : int.Parse(port));
            server.Start();
            Console.WriteLine("Site stand-in: proxy on 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
