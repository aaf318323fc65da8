/*
 * Mutable data holder for one account entry. It groups a display name and poster with an address,
 * login credentials, several device identity fields, a time zone, and a user agent with a flag to
 * force it. It has no behaviour: every string starts null and ForceUserAgent starts false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using belreren.Helpers;
using System;
using System.Data.SQLite;

namespace belreren.Classes
{
    public class Account
    {
        public Account()
        {
        }

        public string Name { get; set; }
        public string Poster { get; set; }
        public string Address { get; set; }
        public string Mac { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceID { get; set; }
        public string DeviceID2 { get; set; }
        public string Firmware { get; set; }
        public string StbModel { get; set; }
        public string TimeZone { get; set; }
        public string UserAgent { get; set; }
        public bool ForceUserAgent { get; set; }
    }
}
