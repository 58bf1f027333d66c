using System;
using System.IO;
using System.Threading.Tasks;
using SQLite;
using Veltelio;
using Xamarin.Essentials;

namespace JalreNor
{
    /// <summary>
    /// The app's local database, in the app's data folder, and the token kept in secure storage.
    /// </summary>
    public static class DbHelper
    {
        private static readonly Lazy<SQLiteAsyncConnection> _connection = new Lazy<SQLiteAsyncConnection>(() =>
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "JalreNor.db3");
            using (var connection = new SQLiteConnection(path))
            {
                connection.CreateTable<Login>();
                connection.CreateTable<TempLogin>();
            }
            return new SQLiteAsyncConnection(path);
        });

        public static SQLiteAsyncConnection Connection => _connection.Value;

        /// <summary>
        /// Keeps the device token and the server it was issued by; empty strings clear them.
        /// </summary>
        public static async Task RefreshTokenStorage(string token, string secret, string server)
        {
            await SecureStorage.SetAsync("token", token).ConfigureAwait(false);
            await SecureStorage.SetAsync("secret", secret).ConfigureAwait(false);
            await SecureStorage.SetAsync("server", server).ConfigureAwait(false);
        }

        /// <summary>
        /// Replaces the saved login with one for this token, project, zone and panel type; it is
        /// the login the app runs from then on.
        /// </summary>
        public static async Task<Login> RefreshDbToken(Token token, Guid projectId, Guid zoneId, int panelType, bool isModule = false)
        {
            var login = new Login(token)
            {
                ProjectId = projectId,
                ZoneId = zoneId,
                PanelType = panelType,
                IsModule = isModule
            };
            await Connection.DeleteAllAsync<Login>().ConfigureAwait(false);
            await Connection.InsertAsync(login).ConfigureAwait(false);
            AppData.Global.Login = login;
            return login;
        }
    }
}
