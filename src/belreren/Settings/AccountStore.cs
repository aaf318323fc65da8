using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using belreren.Classes;
using belreren.M3U.Xtream.Entities;
using Newtonsoft.Json;

namespace belreren.Settings
{
    /// <summary>
    /// The account library: accounts kept by name in a SQLite file, their posters, and the
    /// favourite channels of each playlist.
    /// </summary>
    public class AccountStore
    {
        private string _connectionString;

        /// <summary>
        /// The settings folder, set by the main window at start and by MoveTo.
        /// </summary>
        public static string Folder { get; set; }

        public AccountStore(string databaseFile)
        {
            UseFile(databaseFile);
        }

        /// <summary>
        /// Points the store at the file, creating its table when the file has none.
        /// </summary>
        private void UseFile(string databaseFile)
        {
            _connectionString = new SQLiteConnectionStringBuilder { DataSource = databaseFile }.ToString();
            using (var connection = Open())
            using (var command = new SQLiteCommand("CREATE TABLE IF NOT EXISTS Accounts (Name TEXT PRIMARY KEY, Data TEXT NOT NULL)", connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Follows the settings to the folder they moved to: Folder and the library file, under
        /// its own name, point there from now on.
        /// </summary>
        public void MoveTo(string folder)
        {
            UseFile(Path.Combine(folder, Path.GetFileName(new SQLiteConnectionStringBuilder(_connectionString).DataSource)));
            Folder = folder;
        }

        private SQLiteConnection Open()
        {
            var connection = new SQLiteConnection(_connectionString);
            connection.Open();
            return connection;
        }

        public List<Account> GetAccounts()
        {
            var accounts = new List<Account>();
            using (var connection = Open())
            using (var command = new SQLiteCommand("SELECT Data FROM Accounts ORDER BY rowid", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    accounts.Add(JsonConvert.DeserializeObject<Account>(reader.GetString(0)));
                }
            }
            return accounts;
        }

        /// <summary>
        /// Adds the account, or replaces the one of the same name.
        /// </summary>
        public void Save(Account account)
        {
            using (var connection = Open())
            using (var command = new SQLiteCommand("INSERT OR REPLACE INTO Accounts (Name, Data) VALUES (@name, @data)", connection))
            {
                command.Parameters.AddWithValue("@name", account.Name);
                command.Parameters.AddWithValue("@data", JsonConvert.SerializeObject(account));
                command.ExecuteNonQuery();
            }
        }

        public void Delete(string name)
        {
            using (var connection = Open())
            using (var command = new SQLiteCommand("DELETE FROM Accounts WHERE Name = @name", connection))
            {
                command.Parameters.AddWithValue("@name", name);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The poster picture from a file, or null when it cannot be read.
        /// </summary>
        public static Task<ImageSource> LoadImageAsync(string path)
        {
            return Task.Run<ImageSource>(() =>
            {
                try
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = new Uri(Path.GetFullPath(path));
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Writes a playlist's favourite channels beside the settings, in the file that the page
        /// deletes when the last favourite goes.
        /// </summary>
        public static Task SaveChannelsAsync(string fileName, List<MagChannel> channels)
        {
            string path = ChannelsPath(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.WriteAllTextAsync(path, JsonConvert.SerializeObject(channels));
        }

        /// <summary>
        /// A playlist's saved favourite channels, or null when none were saved.
        /// </summary>
        public static async Task<List<MagChannel>> LoadChannelsAsync(string fileName)
        {
            string path = ChannelsPath(fileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<List<MagChannel>>(await File.ReadAllTextAsync(path)) : null;
        }

        /// <summary>
        /// Where a playlist's favourite channels are saved, loaded and deleted.
        /// </summary>
        public static string ChannelsPath(string fileName) => Path.Combine(Folder, StringDecoder.DecodeString(-1409452994), fileName + StringDecoder.DecodeString(-1409453010));
    }
}
