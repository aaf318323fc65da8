using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using Xunit;

namespace Player.Tests
{
    public class PortalClientTests
    {
        /// <summary>
        /// Answers in the order the client asks: the two handshake forms (the first not JSON), the
        /// profile, the expiry, the genres, the film categories and the series categories. Their
        /// paths are hidden strings, so the requests are told apart by their order.
        /// </summary>
        private static readonly string[] Answers =
        {
            "<html></html>",
            "{\"js\":{\"token\":\"T0KEN\",\"random\":\"5eed\"}}",
            "{\"js\":{\"id\":1,\"status\":0}}",
            "{\"js\":{\"end_date\":\"2026-12-31\"}}",
            "{\"js\":[{\"id\":\"3\",\"title\":\"News\",\"alias\":\"news\",\"censored\":0}]}",
            "{\"js\":[{\"id\":\"5\",\"title\":\"Films\",\"alias\":\"films\"}]}",
            "{\"js\":[{\"id\":\"8\",\"title\":\"Shows\",\"alias\":\"shows\"}]}"
        };

        [Fact]
        public async Task LoginSendsTheTokenAndParsesGenresAndCategories()
        {
            var tokens = new List<string>();
            await using var server = new LocalListener(context =>
            {
                tokens.Add(context.Request.Headers["Authorization"]);
                return Answers[Math.Min(tokens.Count, Answers.Length) - 1];
            });
            PortalBase portal = PortalClient.GetInstance();
            portal.SetMacAddress("00:1A:79:00:00:01");
            portal.SetProxyUrl(string.Empty);
            PlaylistData data = await portal.LoadPlaylistAsync(server.Address, CancellationToken.None);

            Assert.Equal(new string[] { null, null, "Bearer T0KEN", "Bearer T0KEN", "Bearer T0KEN", "Bearer T0KEN", "Bearer T0KEN" }, tokens);
            Assert.Null(data.Msg);
            Assert.Equal(PortalType.Mac, data.EntryType);
            Assert.Equal("2026-12-31", data.AccountInfo.exp_date);
            Assert.Equal("News", Assert.IsType<MagGenre>(Assert.Single(data.Entry)).title);
            Assert.Equal("Films", Assert.IsType<MagCategory>(Assert.Single(data.VodCategories)).title);
            Assert.Equal("8", Assert.IsType<MagCategory>(Assert.Single(data.SeriesCategories)).id);
        }
    }
}
