/*
 * Runs the Xtream client against a local HTTP listener that answers with fixed JSON, then checks
 * the parsed account, categories and guide listings. Each test logs in first through LogInAsync,
 * which also counts the POSTs that carry both credentials. The guide test then gets the client
 * again from GetInstance and relies on that login.
 */
using System;
using System.IO;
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

        /// <summary>
        /// The title and description strings are expected back exactly as sent.
        /// </summary>
        private const string EpgJson = "{\"epg_listings\":[{\"title\":\"TmV3cw==\",\"description\":\"RGFpbHk=\",\"start\":\"2026-12-25 20:00:00\",\"end\":\"2026-12-25 20:30:00\",\"start_timestamp\":1798228800,\"stop_timestamp\":1798230600}]}";

        /// <summary>
        /// Per-instance counter, incremented with Interlocked because the listener callback may run
        /// on another thread.
        /// </summary>
        private int posts;

        /// <summary>
        /// Logs the client in to a local listener. The account query is a GET and the other queries
        /// are POSTs; their paths are hidden strings, so each is told apart by its method and body.
        /// </summary>
        private async Task<(LocalListener, PlaylistData)> LogInAsync()
        {
            var server = new LocalListener(context =>
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                bool post = context.Request.HttpMethod == "POST";
                if (post && body.Contains("alice") && body.Contains("secret"))
                    Interlocked.Increment(ref posts);
                // A GET gets the account reply, a POST naming stream 4321 gets the guide, and any
                // other POST gets the categories.
                return !post ? AccountJson : body.Contains("4321") ? EpgJson : CategoriesJson;
            });
            // Proxy and user agent are set before the load so that its requests use them.
            PortalClientBase client = XtreamPortalClient.GetInstance();
            client.SetHttpProxy(string.Empty);
            client.SetUserAgent("TestAgent");
            PlaylistData data = await client.LoadPlaylistAsync(server.Address, string.Empty, "alice", "secret", CancellationToken.None);
            return (server, data);
        }

        [Fact]
        public async Task LoginParsesAccountAndCategoriesFromTheServer()
        {
            var (server, data) = await LogInAsync();
            // The listener is disposed once the assertions finish, even if one fails.
            await using (server)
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
                // Login is expected to POST three times with the credentials, and the same
                // category reply fills Entry, VodCategories and SeriesCategories.
                Assert.Equal(3, posts);
            }
        }

        [Fact]
        public async Task GuideListingsOfAStreamAreParsed()
        {
            var (server, _) = await LogInAsync();
            await using (server)
            {
                // Only the stream id is passed; its presence in the POST body makes the listener
                // answer with the guide JSON.
                XtreamEpgListings listings = await XtreamPortalClient.GetInstance().GetEpgListingsAsync("4321", CancellationToken.None);

                XtreamEpgItems item = Assert.Single(listings.epg_listings);
                Assert.Equal("TmV3cw==", item.title);
                Assert.Equal(1798228800, item.start_timestamp);
                Assert.Equal(1798230600, item.stop_timestamp);
                // The end time stays as the text the server sent, next to the numeric timestamps.
                Assert.Equal("2026-12-25 20:30:00", item.end);
            }
        }
    }
}
