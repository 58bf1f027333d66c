/*
 * Identity and contact details of a user. The constructor sets all four values, and the public
 * setters let them change afterwards.
 */
using System;

namespace Veltelio
{
    public sealed class User
    {
        public User(Guid id, string username, string fullName, string emailAddress)
        {
            Id = id;
            Username = username;
            FullName = fullName;
            EmailAddress = emailAddress;
        }

        public Guid Id { get; set; }

        public string Username { get; set; }

        public string FullName { get; set; }

        public string EmailAddress { get; set; }
    }
}
