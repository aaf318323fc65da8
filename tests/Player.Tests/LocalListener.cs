/*
 * Serves requests on a background loop that ends when the listener stops. DisposeAsync stops the
 * listener and then awaits that loop, so once a test has disposed it, no request is still being
 * answered.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Player.Tests
{
    /// <summary>
    /// A web server on a free local port that answers each request with the text the test gives.
    /// </summary>
    internal sealed class LocalListener : IAsyncDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Task _server;

        public string Address { get; }

        public LocalListener(Func<HttpListenerContext, string> answer)
        {
            // Binding port 0 lets the system pick a free port. The probe is closed at once so
            // HttpListener can take that port, and another process could take it in between.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            _server = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // Once Stop is called, GetContextAsync throws; returning here is what lets the
                    // loop end and DisposeAsync finish.
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    byte[] bytes = Encoding.UTF8.GetBytes(answer(context));
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public async ValueTask DisposeAsync()
        {
            _listener.Stop();
            await _server;
        }
    }
}
