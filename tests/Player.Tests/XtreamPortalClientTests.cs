using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using Xunit;

namespace Player.Tests
{
    public class XtreamPortalClientTests
    {
        private const string AccountJson = "{\"user_info\":{\"username\":\"alice\",\"password\":\"secret\",\"status\":\"Active\",\"exp_date\":\"1767225600\",\"active_cons\":\"0\",\"max_connections\":\"2\"},\"server_info\":{\"url\":\"\",\"port\":\"\"}}";

        private const string CategoriesJson = "[{\"category_id\":7,\"category_name\":\"News\",\"parent_id\":0},{\"category_id\":9,\"category_name\":\"Sport\",\"parent_id\":7}]";

        private const string EpgJson = "{\"epg_listings\":[{\"title\":\"TmV3cw==\",\"description\":\"RGFpbHk=\",\"start\":\"2026-12-25 20:00:00\",\"end\":\"2026-12-25 20:30:00\",\"start_timestamp\":1798228800,\"stop_timestamp\":1798230600}]}";

        private int posts;

        /// <summary>
        /// Logs the client in to a local listener. The account query is a GET and the other queries
        /// are POSTs; their paths are hidden strings, so each is told apart by its method and body.
        /// </summary>
        private async Task<(HttpListener, Task, PlaylistData)> LogInAsync()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string address = "http://127.0.0.1:" + port + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Task server = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    bool post = context.Request.HttpMethod == "POST";
                    if (post && body.Contains("alice") && body.Contains("secret"))
                        Interlocked.Increment(ref posts);
                    string json = !post ? AccountJson : body.Contains("4321") ? EpgJson : CategoriesJson;
                    byte[] answer = Encoding.UTF8.GetBytes(json);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
            PortalClientBase client = XtreamPortalClient.GetInstance();
            client.SetHttpProxy(string.Empty);
            client.SetUserAgent("TestAgent");
            PlaylistData data = await client.LoadPlaylistAsync(address, string.Empty, "alice", "secret", CancellationToken.None);
            return (listener, server, data);
        }

        [Fact]
        public async Task LoginParsesAccountAndCategoriesFromTheServer()
        {
            var (listener, server, data) = await LogInAsync();
            try
            {
                Assert.Equal(PortalType.UserPass, data.EntryType);
                Assert.Equal("alice", data.AccountInfo.username);
                Assert.Equal("Active", data.AccountInfo.status);
                Assert.Equal("2", data.AccountInfo.max_connections);
                Assert.Equal("1767225600", data.AccountInfo.exp_date);
                Assert.Equal(2, data.Entry.Count);
                var second = Assert.IsType<XtreamCategory>(data.Entry[1]);
                Assert.Equal(9, second.category_id);
                Assert.Equal("Sport", second.category_name);
                Assert.Equal(7, second.parent_id);
                Assert.Equal("News", ((XtreamCategory)data.VodCategories[0]).category_name);
                Assert.Equal(2, data.SeriesCategories.Count);
                Assert.Equal(3, posts);
            }
            finally
            {
                listener.Stop();
                await server;
            }
        }

        [Fact]
        public async Task GuideListingsOfAStreamAreParsed()
        {
            var (listener, server, _) = await LogInAsync();
            try
            {
                XtreamEpgListings listings = await XtreamPortalClient.GetInstance().GetEpgListingsAsync("4321", CancellationToken.None);

                XtreamEpgItems item = Assert.Single(listings.epg_listings);
                Assert.Equal("TmV3cw==", item.title);
                Assert.Equal(1798228800, item.start_timestamp);
                Assert.Equal(1798230600, item.stop_timestamp);
                Assert.Equal("2026-12-25 20:30:00", item.end);
            }
            finally
            {
                listener.Stop();
                await server;
            }
        }
    }
}
