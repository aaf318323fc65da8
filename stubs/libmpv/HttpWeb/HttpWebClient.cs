// Replacement for the maker's libmpv web client: hands on to System.Net.Http.HttpClient and
// really fetches the address it is given.
using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace libmpv.HttpWeb
{
    public class HttpWebClient : IDisposable
    {
        private HttpClient _client;

        public string UserAgent { get; set; }

        /// <summary>
        /// Proxy address the requests go through; empty means none.
        /// </summary>
        public string HttpProxy { get; set; }

        private HttpClient Client()
        {
            if (_client != null) return _client;
            var handler = new HttpClientHandler();
            if (!string.IsNullOrWhiteSpace(HttpProxy))
            {
                handler.Proxy = new WebProxy(HttpProxy.Trim());
                handler.UseProxy = true;
            }
            _client = new HttpClient(handler);
            if (!string.IsNullOrWhiteSpace(UserAgent)) _client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", UserAgent);
            return _client;
        }

        public string GetString(string url) => Client().GetStringAsync(url).GetAwaiter().GetResult();

        /// <summary>
        /// The whole answer body, read into memory.
        /// </summary>
        public Stream GetStream(string url)
        {
            HttpResponseMessage response = Client().GetAsync(url).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            var body = new MemoryStream(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
            return body;
        }

        public void Dispose() => _client?.Dispose();
    }
}
