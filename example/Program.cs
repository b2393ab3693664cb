/*
 * Reads directory accounts from a CSV file, runs the HashLookup passes over them in a fixed order,
 * then prints each account's results and the domain's breached emails. ProcessInputFile groups the
 * rows by hash into hashUsers. The email and direct-match passes read hashUsers, and their Process
 * calls write into the same HashResult objects that accounts holds, so the final loop can print
 * from accounts. GetDomainBreachedEmails takes accounts itself.
 */
using System;
using System.IO;
using System.Linq;
using Fenrirex.PasswordAuditTool;

namespace Example
{
    /// <summary> Audits the accounts of a CSV file against the password policy service. </summary>
    public static class Program
    {
        /// <summary> Usage: Example ACCOUNTS_CSV APIKEY DIRECTORY_DOMAIN [OFFLINE_DB_FILE] </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: Example ACCOUNTS_CSV APIKEY DIRECTORY_DOMAIN [OFFLINE_DB_FILE]");
                return;
            }
            var apikey = args[1];
            var domain = args[2];
            // The fourth argument is optional. The offline flag is set from it before any lookup,
            // so the flag and the path given to ProcessInputFile agree.
            var offlineDB = args.Length > 3 ? args[3] : null;
            Common.UseOfflineBreachDB = offlineDB != null;

            // UserName,Name,Hash,Emails with the emails split by ';', after a header line.
            var accounts = File.ReadLines(args[0]).Skip(1).Where(line => line.Trim().Length > 0).Select(line => line.Split(','))
                .Select(parts => new HashResult
                {
                    UserName = parts[0],
                    Name = parts[1],
                    Hash = parts[2],
                    Emails = parts[3].Split(';', StringSplitOptions.RemoveEmptyEntries).ToList()
                }).ToList();

            var hashUsers = HashLookup.ProcessInputFile(accounts, apikey, offlineDB);
            // false is the fullMode argument; the tests expect the same emails in either mode.
            var emails = HashLookup.GetBreachedEmails(hashUsers, apikey, false);
            HashLookup.ProcessEmails(hashUsers, emails);
            var directMatches = HashLookup.GetDirectMatchEmails(hashUsers, apikey, domain);
            HashLookup.ProcessDirectMatches(hashUsers, directMatches);
            var domainEmails = HashLookup.GetDomainBreachedEmails(accounts, apikey, domain);

            foreach (var account in accounts)
            {
                Console.WriteLine(String.Format("{0} ({1}): breached {2} times; matched emails: {3}; direct matches: {4}",
                    account.UserName, account.Name, account.HashCount, String.Join(", ", account.FuzzyEmails), String.Join(", ", account.DirectMatches)));
            }
            Console.WriteLine(String.Format("Breached emails of {0}:", domain));
            foreach (var pair in domainEmails)
            {
                Console.WriteLine(String.Format("  {0}: {1}", pair.Key, pair.Value));
            }
        }
    }
}
