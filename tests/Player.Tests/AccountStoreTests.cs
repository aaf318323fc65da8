/*
 * Exercises AccountStore against real files, each test in its own temporary file or folder that is
 * deleted in finally. Saved accounts are read back through a new AccountStore opened on the same
 * file, which shows they reached the file and were not only kept in memory. The second and third
 * tests both set the static AccountStore.Folder; this shared state holds only because xUnit runs
 * the tests of one class one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using belreren.Classes;
using belreren.M3U.Xtream.Entities;
using belreren.Settings;
using Xunit;

namespace Player.Tests
{
    public class AccountStoreTests
    {
        [Fact]
        public void AccountsAreAddedReadReplacedAndDeleted()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var store = new AccountStore(file);
                store.Save(new Account { Name = "Home", Address = "http://example.invalid/list.m3u", ForceUserAgent = true });
                store.Save(new Account { Name = "Box", Mac = "00:1A:79:00:00:01", Address = "http://example.invalid/c/" });
                // Saving a second account named Home replaces the first rather than adding a
                // third. The count stays 2, the new record sits after Box at index 1, and
                // ForceUserAgent reads false, so the whole record is replaced, not merged.
                store.Save(new Account { Name = "Home", Address = "list.m3u" });

                var reopened = new AccountStore(file).GetAccounts();
                Assert.Equal(2, reopened.Count);
                Assert.Equal("Home", reopened[1].Name);
                Assert.Equal("list.m3u", reopened[1].Address);
                Assert.False(reopened[1].ForceUserAgent);
                Assert.Equal("00:1A:79:00:00:01", reopened[0].Mac);

                // A name carrying quote marks and an OR clause must be matched as plain text, so
                // it deletes nothing and both accounts remain.
                store.Delete("Box' OR '1'='1");
                Assert.Equal(2, store.GetAccounts().Count);
                store.Delete("Box");
                Assert.Equal("Home", Assert.Single(store.GetAccounts()).Name);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task SavedFavouritesComeBackAndNoneAreNull()
        {
            AccountStore.Folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // Before anything is saved for an account, loading its channels is expected to
                // give null, not an empty list.
                Assert.Null(await AccountStore.LoadChannelsAsync("Box"));
                await AccountStore.SaveChannelsAsync("Box", new List<MagChannel> { new MagChannel { id = "7", name = "News", cmd = "http://example.invalid/7" } });
                var channel = Assert.Single(await AccountStore.LoadChannelsAsync("Box"));
                Assert.Equal("News", channel.name);
                Assert.Equal("http://example.invalid/7", channel.cmd);
            }
            finally
            {
                Directory.Delete(AccountStore.Folder, true);
            }
        }

        [Fact]
        public void LibraryFollowsTheStateFileToTheNewConfigurationFolder()
        {
            string old = Directory.CreateTempSubdirectory().FullName, moved = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var store = new AccountStore(Path.Combine(old, "state.db"));
                store.Save(new Account { Name = "Home", Address = "list.m3u" });
                // The file is moved without the store's knowledge. MoveTo must then point both
                // this instance and the static Folder at the new folder, which the save below and
                // the two asserts check.
                File.Move(Path.Combine(old, "state.db"), Path.Combine(moved, "state.db"));

                store.MoveTo(moved);
                store.Save(new Account { Name = "Box", Address = "box.m3u" });
                Assert.Equal(2, new AccountStore(Path.Combine(moved, "state.db")).GetAccounts().Count);
                Assert.Equal(moved, AccountStore.Folder);
            }
            finally
            {
                Directory.Delete(old, true);
                Directory.Delete(moved, true);
            }
        }
    }
}
