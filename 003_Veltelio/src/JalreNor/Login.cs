using System;
using SQLite;
using Veltelio;

namespace JalreNor
{
    /// <summary>
    /// The saved login: the token and the project, zone and panel type it runs. A module login is a
    /// panel's device token, whose project and zone come from the panel's details on the server.
    /// </summary>
    public class Login
    {
        public Login()
        {
        }

        /// <summary>
        /// A login from a device token alone; project, zone and panel type are read from the server.
        /// </summary>
        public Login(Token token)
        {
            Id = token.Id;
            Secret = token.Secret;
            Hostname = token.Hostname;
            Username = token.Username;
            Site = token.Site;
            ClientType = token.ClientType;
            IsModule = true;
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        public string Secret { get; set; }

        public string Hostname { get; set; }

        public string Username { get; set; }

        public string Site { get; set; }

        public string ClientType { get; set; }

        public Guid ProjectId { get; set; }

        public Guid ZoneId { get; set; }

        public int PanelType { get; set; }

        public bool IsModule { get; set; }
    }

    /// <summary>
    /// What the manual login form last used, to fill it in again.
    /// </summary>
    public class TempLogin
    {
        [PrimaryKey]
        public string Username { get; set; }

        public string Site { get; set; }

        public string Hostname { get; set; }
    }
}
