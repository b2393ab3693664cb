using System;
using System.Collections.Generic;

namespace Fenrirex.PasswordAuditTool
{
    /// <summary> One directory account: its names, NT password hash, emails and lookup results. </summary>
    public class HashResult
    {
        /// <summary> The account's logon name. </summary>
        public string UserName { get; set; }

        /// <summary> The account's full display name, such as "John Smith". </summary>
        public string Name { get; set; }

        /// <summary> The NT (MD4) password hash as hex, in either case. </summary>
        public string Hash { get; set; }

        /// <summary> How often the hash was found breached; 0 when it was not found or not looked up. </summary>
        public int HashCount { get; set; }

        /// <summary> The account's own email addresses. </summary>
        public List<string> Emails { get; set; } = new List<string>();

        /// <summary> Breached emails of the hash whose local part matches the account's names. </summary>
        public List<string> FuzzyEmails { get; set; } = new List<string>();

        /// <summary> The account's own emails that are breached with the hash. </summary>
        public List<string> DirectMatches { get; set; } = new List<string>();
    }

    /// <summary> Maps a password hash to every account row that has it. </summary>
    public class HashUsers : Dictionary<string, List<HashResult>>
    {
    }
}
