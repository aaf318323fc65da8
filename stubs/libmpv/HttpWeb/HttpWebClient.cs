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

        /// <summary>
        /// Time a request may take, in milliseconds; 0 or less keeps HttpClient's default.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Referer header sent with every request; empty means none.
        /// </summary>
        public string Referer { get; set; }

        /// <summary>
        /// Token sent as the bearer Authorization header with every request; empty means none.
        /// </summary>
        public string BearerToken { get; set; }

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
            if (!string.IsNullOrWhiteSpace(Referer)) _client.DefaultRequestHeaders.TryAddWithoutValidation("Referer", Referer);
            if (!string.IsNullOrWhiteSpace(BearerToken)) _client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Bearer " + BearerToken);
            if (Timeout > 0) _client.Timeout = TimeSpan.FromMilliseconds(Timeout);
            return _client;
        }

        public string GetString(string url) => Client().GetStringAsync(url).GetAwaiter().GetResult();

        /// <summary>
        /// POSTs the text as a form body and returns the answer body.
        /// </summary>
        public string PostString(string url, string data)
        {
            using (var content = new StringContent(data ?? string.Empty, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded"))
            {
                HttpResponseMessage response = Client().PostAsync(url, content).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The whole answer body, read into memory.
        /// </summary>
        public Stream GetStream(string url)
        {
            HttpResponseMessage response = Client().GetAsync(url).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            return new MemoryStream(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
        }

        public void Dispose() => _client?.Dispose();
    }
}
