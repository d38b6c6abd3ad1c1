/*
 * Serves a test document over HTTP on a loopback port chosen when it is built. The constructor
 * starts the listener and a background loop that encodes the answer function's string for each
 * request and closes the response. Dispose closes the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MetroSidebar.Tests
{
    /// <summary>
    /// A localhost listener that answers every request with the given document, in UTF-8 or the
    /// given encoding.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Url;

        public LocalServer(Func<HttpListenerRequest, string> answer, Encoding encoding = null)
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context = await _listener.GetContextAsync();
                    // The answer function sees the request, so a test can vary the document; a
                    // null encoding means UTF-8.
                    byte[] body = (encoding ?? Encoding.UTF8).GetBytes(answer(context.Request));
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free loopback port; the probe stops again so that
            // HttpListener can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
