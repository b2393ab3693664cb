/*
 * Tests the HashLookup steps that need no web service: breach counts from an offline database
 * file, name-based email matching and direct matches. Account builds one HashResult row and is
 * also used by ServiceTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Fenrirex.PasswordAuditTool.Tests
{
    public class HashLookupTests
    {
        internal const string EMPTY_PASSWORD_HASH = "316978F8F121E0774116BF2C81C2F421";

        internal static HashResult Account(string userName, string name, string hash, params string[] emails)
        {
            return new HashResult { UserName = userName, Name = name, Hash = hash, Emails = new List<string>(emails) };
        }

        [Fact]
        public void OfflineDatabaseMarksPresentHashesOnly()
        {
            var dbFile = Path.GetTempFileName();
            // One line carries a count and two do not. HashExists only reports presence, so each
            // found hash is expected to get HashCount 1, not 57.
            File.WriteAllLines(dbFile, new[] { "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA:57", "BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB", EMPTY_PASSWORD_HASH });
            var accounts = new List<HashResult>
            {
                Account("jsmith", "John Smith", "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA"),
                Account("jdoe", "Jane Doe", "CCCCCCCCCCCCCCCCCCCCCCCCCCCCCCCC"),
                Account("guest", "Guest", EMPTY_PASSWORD_HASH),
                Account("asmith", "Anna Smith", "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa"),
                Account("bbrown", "Bob Brown", "BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB"),
            };

            // The flag is process-wide, so the finally block resets it for later tests.
            Common.UseOfflineBreachDB = true;
            try
            {
                var hashUsers = HashLookup.ProcessInputFile(accounts, "no key", dbFile);

                // There are five rows but four hashes once letter case is ignored. The lower-case
                // copy of the A hash is found too, while the EMPTY_PASSWORD_HASH row gets 0
                // although its hash is in the file.
                Assert.Equal(4, hashUsers.Count);
                Assert.Equal(new[] { 1, 0, 0, 1, 1 }, accounts.ConvertAll(a => a.HashCount));
            }
            finally
            {
                Common.UseOfflineBreachDB = false;
                File.Delete(dbFile);
            }
        }

        [Fact]
        public void ProcessEmailsListsExactMatchesBeforeOneEditMatches()
        {
            var hash = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA";
            var john = Account("jsmith", "John Smith", hash);
            var shortName = Account("bo", "Bo", hash);
            var hashUsers = new HashUsers { { hash, new List<HashResult> { john, shortName } } };
            // Marks the rows breached, as ProcessInputFile would, before emails are matched.
            hashUsers[hash].ForEach(row => row.HashCount = 3);
            var emails = new Dictionary<string, List<string>>
            {
                { hash, new List<string> { "jon.smith@mail.example", "john.smith@corp.example", "peter.jones@corp.example", "bo@corp.example" } }
            };

            HashLookup.ProcessEmails(hashUsers, emails);

            // The exact local part john.smith comes first although it is listed second. jon.smith
            // is one edit away, and peter.jones is too far.
            Assert.Equal(new[] { "john.smith@corp.example", "jon.smith@mail.example" }, john.FuzzyEmails);
            Assert.Empty(shortName.FuzzyEmails);
        }

        [Fact]
        public void ProcessDirectMatchesMarksTheAccountsOwnBreachedEmails()
        {
            var hash = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA";
            var john = Account("jsmith", "John Smith", hash, "john.smith@corp.example", "john@home.example", "john.smith@corp.example");
            john.HashCount = 2;
            var hashUsers = new HashUsers { { hash, new List<HashResult> { john } } };
            var emails = new Dictionary<string, List<string>> { { hash, new List<string> { "john.smith@corp.example", "jane@corp.example" } } };

            HashLookup.ProcessDirectMatches(hashUsers, emails);

            Assert.Equal(new[] { "john.smith@corp.example" }, john.DirectMatches);
        }
    }
}
