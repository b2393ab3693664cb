using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Fenrirex.PasswordSecurity;

namespace Fenrirex.PasswordAuditTool
{
    // Contains all logic used to lookup password hashes and find associated breach counts and
    // potentially identifiable emails.
    public class HashLookup
    {
        // Number of hash characters to lookup by default.
        private const int HASH_PARTIAL_LENGTH = 6;

        // Number of hash characters to lookup when using full/max emails mode
        private const int HASH_FULLMODE_PARTIAL_LENGTH = 20;

        // Number of hashes to lookup in a batch lookup operation.
        private const int HASH_BATCH_AMOUNT = 5;

        // Maximum number of found breach counts before emails will no longer be looked up for a given hash.
        private const int MAX_HASH_BREACHES = 10000;

        // Maximum edit distance between an account name and email address.
        private const int MAXIMUM_MATCH_DISTANCE = 1;

        /// <summary> Process the input data and count the hash occurrences using the specified api key. </summary>
        public static HashUsers ProcessInputFile(List<HashResult> input, string apikey, string offlineBreachDBPath)
        {
            // Convert the loaded list into a dictionary for faster lookup capacity and
            // filter out de-duplicated hash values. 
            var uniqueHashes = new HashUsers();

            // Groups every input row under its hash, so each distinct password is looked up once.
            // The breach count is then written to all accounts that share it. Hash keys are
            // upper-cased, as the lookups return them.
            try
            {
                foreach (var row in input)
                {
                    var hash = row.Hash.ToUpper();

                    if (uniqueHashes.ContainsKey(hash))
                    {
                        uniqueHashes[hash].Add(row);
                    }
                    else
                    {
                        var lrows = new List<HashResult>();
                        lrows.Add(row);
                        uniqueHashes.Add(hash, lrows);
                    }
                }
            }
            catch (Exception e)
            {
                Common.WriteExceptionToLog(e);
                throw new PasswordToolException("An error occurred loading the user hash input.", e);
            }

            Common.WriteToLog(String.Format("Loaded {0} unique hashes into dictionary", uniqueHashes.Count));

            // Begin the lookup of hash occurrence counts.
            Common.WriteToLog("Looking up password hashes.");
            Console.WriteLine("Looking up password hashes ... ");

            using (var progressBar = new ProgressBar(false))
            {
                var i = 0;
                var total = uniqueHashes.Keys.Count;
                var batch = new List<string>();
                foreach (var hash in uniqueHashes.Keys)
                {
                    try
                    {
                        // The empty password hash is never added to a batch, so it is never sent
                        // for lookup and its rows keep their default HashCount.
                        if (hash.ToLower() != "31D6CFE0D16AE931B73C59D7E0C089C0".ToLower())
                        {
                            batch.Add(hash);
                        }
                        // i counts skipped hashes too, so the progress and the last-item test
                        // below still work out.
                        progressBar.Report((double)i / total);

                        // Issue up to 5 hashes per API call to try and prevent exceeding API key limits.
                        if (batch.Count == HASH_BATCH_AMOUNT || i == uniqueHashes.Keys.Count - 1)
                        {
                            // Get breach counts for all accounts having a given password.
                            if (!Common.Offline && !Common.UseOfflineBreachDB)
                            {
                                var counts = GetHashesCount(batch, apikey);
                                foreach (var count in counts)
                                {
                                    // Results come back keyed by upper-cased hash, as the
                                    // dictionary is keyed.
                                    foreach (var hashResult in uniqueHashes[count.Key])
                                    {
                                        hashResult.HashCount = count.Value;
                                    }
                                }
                            }

                            if (Common.UseOfflineBreachDB)
                            {
                                // The offline database gives presence only, so matched rows get a
                                // HashCount of 1 and not a real breach count.
                                var counts = GetHashesCountfromOfflineDB(batch, offlineBreachDBPath);
                                foreach (var count in counts)
                                {
                                    foreach (var hashResult in uniqueHashes[count.Key])
                                    {
                                        hashResult.HashCount = count.Value;
                                    }
                                }
                            }

                            // The batch is cleared only after a flush. Hashes that are not yet
                            // flushed wait for the next full batch or the final key.
                            batch.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure stops the whole pass, including an invalid API key. No
                        // partial per-hash recovery is attempted.
                        throw new HashLookupException("Error looking up user hashes. " + e.Message, e);
                    }
                    i++;
                }
                progressBar.UpdateText("");
            }

            return uniqueHashes;
        }

        /// <summary> Gets a dictionary of emails related to a given password hash. </summary>
        /// <param name="hashUsers">A collection of hashes and associated users mapped from the input file</param>
        /// <param name="apikey">The api key the tool should use when looking up emails breached for a given password hash.</param>
        /// <param name="fullMode">Determines whether email lookups should use the default hash lookup length or the max length</param>
        /// <returns>A dictionary of password hashes and lists of associated potential identifiable emails</returns>
        public static Dictionary<string, List<string>> GetBreachedEmails(HashUsers hashUsers, string apikey, bool fullMode)
        {
            var results = new Dictionary<string, List<string>>();

            // Next lookup any emails associated with the password hash and add them to the result map
            Common.WriteToLog("Looking up identifiable emails ...");
            Console.WriteLine("Looking up identifiable emails ... ");

            // The empty password hash is removed from the lookup collection.
            hashUsers.Remove("31D6CFE0D16AE931B73C59D7E0C089C0");

            try
            {
                using (var progressBar = new ProgressBar(false))
                {
                    var i = 0;
                    var total = hashUsers.Keys.Count;

                    foreach (var hash in hashUsers.Keys)
                    {
                        // All rows under a hash share one breach count, so the first row stands
                        // for the group.
                        HashResult result = hashUsers[hash][0];

                        progressBar.Report((double)i / total);
                        // Hashes breached more than 10000 times are skipped. Such common passwords
                        // would yield long, unidentifying email lists.
                        if (result.HashCount > 0 && result.HashCount <= MAX_HASH_BREACHES)
                        {
                            try
                            {
                                // Only WebRequestException is caught per hash. An
                                // InvalidApiKeyException escapes and ends the pass as a
                                // HashLookupException.
                                var emails = GetEmails(hash, apikey, fullMode);
                                if (emails != null && emails.Count > 0)
                                {
                                    // A hash without emails gets no entry, so callers must test
                                    // ContainsKey.
                                    results.Add(hash, emails);
                                }
                            }
                            catch (WebRequestException e)
                            {
                                Common.WriteToLog("WebRequestException getting identifiable emails for hash: " + hash + ". " + e.Message);
                                Common.WriteExceptionToLog(e);
                            }
                        }
                        i++;
                    }
                    progressBar.UpdateText("");
                }
            }
            catch (Exception e)
            {
                throw new HashLookupException("An error occurred looking up identifiable emails. " + e.Message, e);
            }

            return results;
        }

        /// <summary> Gets a dictionary of emails related to a given password hash that match a generated list associated domains. </summary>
        /// <param name="hashUsers">A collection of hashes and associated users mapped from the input file</param>
        /// <param name="apikey">The api key the tool should use when looking up emails breached for a given password hash.</param>
        /// <param name="directoryDomain">The top level domain of the directory to act as a list of potential domains to search for</param>
        /// <returns>A dictionary of password hashes and lists of associated potential identifiable emails that match a domain list</returns>
        public static Dictionary<string, List<string>> GetDirectMatchEmails(HashUsers hashUsers, string apikey, string directoryDomain)
        {
            var results = new Dictionary<string, List<string>>();

            // Next lookup any emails associated with the password hash and add them to the result map
            Common.WriteToLog("Looking up direct match emails ...");
            Console.WriteLine("Looking up direct match emails ... ");

            try
            {
                using (var progressBar = new ProgressBar(false))
                {
                    var i = 0;
                    var total = hashUsers.Keys.Count;

                    foreach (var hash in hashUsers.Keys)
                    {
                        HashResult result = hashUsers[hash][0];

                        progressBar.Report((double)i / total);

                        try
                        {
                            // The same breach-count window as GetBreachedEmails applies, 1 to
                            // 10000.
                            if (result.HashCount > 0 && result.HashCount <= MAX_HASH_BREACHES)
                            {
                                var allDomains = new List<string>();
                                allDomains.Add(directoryDomain);
                                foreach (var user in hashUsers[hash])
                                {
                                    foreach (var email in user.Emails)
                                    {
                                        var parts = email.Split('@');
                                        if (parts.Length == 2)
                                        {
                                            var domain = parts[1];
                                            if (!allDomains.Contains(domain)) allDomains.Add(domain);
                                        }
                                    }
                                }

                                var emails = GetDirectMatches(hash, apikey, allDomains);
                                if (emails != null && emails.Count > 0) results.Add(hash, emails);
                            }
                        }
                        catch (Exception e) when (!(e is InvalidApiKeyException))
                        {
                            Common.WriteToLog(String.Format("Unexpected error getting direct matches for hash {0}. Check error.log for details.", hash));
                            Common.WriteExceptionToLog(e);
                        }
                        i++;
                    }
                    progressBar.UpdateText("");
                }
            }
            catch (Exception e)
            {
                throw new HashLookupException("An error occurred looking up direct match emails. " + e.Message, e);
            }

            return results;
        }

        public static Dictionary<string, int> GetDomainBreachedEmails(List<HashResult> input, string apikey, string domain)
        {
            var results = new Dictionary<string, int>();
            try
            {
                // Each returned row has the form "email:count". A null or empty reply gives an
                // empty result.
                var domainRows = GetDomainEmails(domain, apikey);
                if (domainRows == null || domainRows.Count == 0) return results;

                using (var progressBar = new ProgressBar(false))
                {
                    // Process each breach row and attempt to find if any given username or AD name match a breach email address.
                    int i = 0;
                    int total = domainRows.Count;
                    foreach (var emailRow in domainRows)
                    {
                        progressBar.Report((double)i / total);

                        try
                        {
                            var data = emailRow.Split(':');
                            // CleanName keeps the domain part. Common.GetBestMatch compares only
                            // what stands before the '@' with the name variants.
                            var email = CleanName(data[0]);
                            // A row that lacks a ':' or has a count that is not a number throws.
                            // The catch below logs it and skips only that row.
                            int total_breaches = Int32.Parse(data[1]);

                            foreach (var row in input)
                            {
                                var username = row.UserName;
                                // Name is lower-cased here but the username is not, so username
                                // comparisons keep their case.
                                var fullname = row.Name.ToLower();

                                var lookups = new List<string>();

                                // Names of 3 characters or fewer are left out, because short
                                // strings would give too many loose matches. The same rule applies
                                // to the cleaned username.
                                if (fullname.Length > 3)
                                {
                                    AddSplitNames(fullname, lookups, ' ');
                                }

                                var cleanname = CleanName(username);
                                if (!lookups.Contains(cleanname) && cleanname.Length > 3)
                                    lookups.Add(cleanname);

                                if (lookups.Count > 0)
                                {
                                    var match = Common.GetBestMatch(email, lookups);
                                    // Only distance 0 counts as a match here. The first match
                                    // records the email as the service gave it, and later
                                    // matching users do not change the count.
                                    if (match == 0)
                                    {
                                        if (!results.ContainsKey(data[0]))
                                            results.Add(data[0], total_breaches);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Common.WriteToLog(String.Format("Unexpected error getting domain breached emails for email {0}. Check error.log for details.", emailRow));
                            Common.WriteExceptionToLog(e);
                        }
                        i++;
                    }
                    progressBar.UpdateText("");

                }


            }
            catch (Exception e)
            {
                throw new HashLookupException("Error getting domain breached emails. " + e.Message, e);
            }

            return results;
        }

        /// <summary> Processes a set of potential breached emails against the hash lookup data. </summary>
        public static void ProcessEmails(HashUsers results, Dictionary<string, List<string>> emails)
        {
            Common.WriteToLog("Matching breached email information ...");
            Console.WriteLine("Matching breached email information ...");

            try
            {
                // Container to hold potential match results by distance
                // NOTE! matches are ordered ascending by distance.
                Dictionary<int, List<string>> potentialMatches = new Dictionary<int, List<string>>();

                // total is the number of rows across all hashes. count moves only for breached
                // hashes, so the bar can stop short of 100%.
                int total = 0;
                int count = 0;

                // Initialize the buckets
                for (int d = 0; d <= MAXIMUM_MATCH_DISTANCE; d++) potentialMatches.Add(d, new List<string>());

                foreach (var pair in results) total += pair.Value.Count;

                using (var progressBar = new ProgressBar(false))
                {
                    //Process each hash in HashResults
                    foreach (var entry in results)
                    {
                        var hash = entry.Key;
                        var rows = entry.Value;
                        var result = entry.Value[0];

                        // Only process emails if the password hash is breached
                        if (result.HashCount > 0)
                        {
                            foreach (var row in rows)
                            {
                                progressBar.Report((double)count / total);
                                // Every row under a breached hash gets a fresh, possibly empty
                                // list. Rows of unbreached hashes keep whatever FuzzyEmails they
                                // already had.
                                row.FuzzyEmails = new List<string>();

                                // Only calculate a match if there are breach emails and the username can be parsed to a human name.
                                if (emails.ContainsKey(hash))
                                {
                                    // reset all buckets
                                    for (int d = 0; d <= MAXIMUM_MATCH_DISTANCE; d++) potentialMatches[d].Clear();

                                    var username = row.UserName.ToLower();
                                    var fullname = row.Name.ToLower();

                                    var lookups = new List<string>();

                                    if (fullname.Length > 3)
                                    {
                                        AddSplitNames(fullname, lookups, ' ');
                                    }

                                    var cleanname = CleanName(username);
                                    if (!lookups.Contains(cleanname) && cleanname.Length > 3)
                                        lookups.Add(cleanname);

                                    if (lookups.Count > 0)
                                    {
                                        var parts = emails[hash];

                                        foreach (var breach in parts)
                                        {
                                            var email = breach.Split('@');
                                            // Each breach entry is split on '@' and only the
                                            // cleaned local part is compared. An entry with no '@'
                                            // uses the whole string.
                                            var local = CleanName(email[0]);

                                            // The result goes into the bucket for its distance.
                                            // With a maximum distance of 1, exact matches are
                                            // listed first, then matches that differ by one edit.
                                            if (local.Length > 3)
                                            {
                                                // Find the distance from the name lookups to the email address
                                                int distance = Common.GetBestMatch(local, lookups);

                                                // discard values greater than the maximum distance to keep a tighter filter on the distance
                                                if (distance <= MAXIMUM_MATCH_DISTANCE)
                                                {
                                                    // add the result to the corresponding bucket
                                                    potentialMatches[distance].Add(breach);
                                                }
                                            }
                                        }
                                    }

                                    // We match on lower distances and truncate off matches greater than the max distance.
                                    for (int d = 0; d <= MAXIMUM_MATCH_DISTANCE; d++)
                                        row.FuzzyEmails.AddRange(potentialMatches[d]);
                                }
                                count++;
                            }
                        }
                    }

                    progressBar.UpdateText("");
                }
            }
            catch (Exception e)
            {
                // The inner exception is not attached here, so only its message survives.
                throw new HashLookupException("Error processing matched emails. " + e.Message);
            }
        }

        /// <summary> Processes a set of potential direct match emails against the hash lookup data. </summary>
        public static void ProcessDirectMatches(HashUsers results, Dictionary<string, List<string>> emails)
        {
            try
            {
                //Process each hash in HashResults
                foreach (var entry in results)
                {
                    var hash = entry.Key;
                    var rows = entry.Value;
                    var result = entry.Value[0];

                    // Only process emails if the password hash is breached
                    if (result.HashCount > 0)
                    {
                        foreach (var row in rows)
                        {
                            // A direct match is a user's own directory email that also appears in
                            // the service's list for their password hash. Each such email is
                            // recorded once.
                            row.DirectMatches = new List<string>();

                            // Only calculate a match if there are breach emails and the username can be parsed to a human name.
                            if (emails.ContainsKey(hash))
                            {
                                if (row.Emails != null && row.Emails.Count > 0)
                                {
                                    foreach (var email in row.Emails)
                                    {
                                        if (emails[hash].Contains(email) && !row.DirectMatches.Contains(email))
                                        {
                                            row.DirectMatches.Add(email);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The inner exception is not passed on, as in ProcessEmails.
                throw new HashLookupException("Error processing matched emails. " + e.Message);
            }
        }


        /// <summary>Gets the numeric hash count for given hash from the specified API</summary>
        /// <param name="hash">The MD4 password hash</param>
        /// <param name="apikey">The api key authenticating to the api</param>
        /// <returns>An integer representing the numeric count of hash breaches</returns>
        private static int GetHashCount(string hash, string apikey)
        {
            var upper_hash = hash.ToUpper();
            // Only the first 6 upper-case characters are sent. The full hash is compared locally
            // against the returned "HASH:count" entries. A hash shorter than 6 characters throws.
            var partialHash = upper_hash.Substring(0, HASH_PARTIAL_LENGTH);

            var response = Common.GetHttpResponse("https://passwordpolicyservice.example/api/policy/md4/match/" + partialHash, apikey);

            if (response.Item1 == HttpStatusCode.Forbidden)
                throw new InvalidApiKeyException("An invalid api key was provided");
            if (response.Item1 == HttpStatusCode.NotFound) return 0;
            if (response.Item1 == HttpStatusCode.OK)
            {
                var results = Common.ParseJsonArray(response.Item2);
                foreach (var result in results)
                {
                    // The first entry with a prefix match wins, and its text after the first ':'
                    // is parsed as the count.
                    if (result.StartsWith(upper_hash))
                    {
                        var parts = result.Split(':');
                        return Int32.Parse(parts[1]);
                    }
                }
                return 0;
            }
            throw new WebRequestException();
        }

        private static Dictionary<string, int> GetHashesCountfromOfflineDB(List<string> hashes, string offlineDBpath)
        {
            // This is a deferred query that runs again on every enumeration. Only the loop below
            // enumerates it.
            var upper_hashes = hashes.Select(hash => hash.ToUpper());
            var matches = new Dictionary<string, int>();

            if (hashes.Count == 0) return matches;

            // The database is opened only when at least one hash is present, because an empty
            // batch returns first.
            var database = new OfflineBreachDatabase(offlineDBpath, OfflineBreachDatabase.OfflineDbType.Full);
            foreach (var hash in upper_hashes)
            {
                if (database.HashExists(hash))
                    matches.Add(hash, 1);
            }
            return matches;
        }

        /// <summary>Gets the numeric hash count for given list of hashes from the specified API. 
        /// Up to 5 partial hashes are sent per request to /md4/match/partialhash1,partialhash2... </summary>
        /// <param name="hashes">A list of MD4 password hashes</param>
        /// <param name="apikey">The api key authenticating to the api</param>
        /// <returns>A dictionary of upper case hashes and their breach counts.</returns>
        private static Dictionary<string, int> GetHashesCount(List<string> hashes, string apikey)
        {
            var upper_hashes = hashes.Select(hash => hash.ToUpper());
            // For example, five hashes become "AAAAAA,BBBBBB,..." in one request path. Entries are
            // matched back by full-hash prefix.
            var partial_hashes = upper_hashes.Select(hash => hash.Substring(0, HASH_PARTIAL_LENGTH));
            var matches = new Dictionary<string, int>();

            var response = Common.GetHttpResponse("https://passwordpolicyservice.example/api/policy/md4/match/" + String.Join(",", partial_hashes), apikey);

            if (response.Item1 == HttpStatusCode.Forbidden)
                throw new InvalidApiKeyException("An invalid api key was provided");
            if (response.Item1 == HttpStatusCode.NotFound) return matches;
            if (response.Item1 == HttpStatusCode.OK)
            {

                var results = Common.ParseJsonArray(response.Item2);
                foreach (var hash in upper_hashes)
                {
                    foreach (var result in results)
                    {
                        if (result.StartsWith(hash))
                        {
                            var parts = result.Split(':');
                            int count = Int32.Parse(parts[1]);
                            // Add throws if two entries match the same hash, or if the batch holds
                            // the same hash twice.
                            matches.Add(hash, count);
                        }
                    }
                }
                return matches;
            }
            throw new WebRequestException();
        }

        /// <summary>Gets potential emails related to a hash from the specified API</summary>
        /// <param name="hash">The MD4 password hash</param>
        /// <param name="apikey">The api key authenticating to the api</param>
        /// <returns>A list of username/emails combined values associated with the provided password hash.</returns>
        private static List<string> GetEmails(string hash, string apikey, bool fullMode)
        {
            // First determine how many hash characters to compare
            var partialHashCount = fullMode ? HASH_FULLMODE_PARTIAL_LENGTH : HASH_PARTIAL_LENGTH;

            // The prefix and the rest keep the caller's case, unlike the upper-cased count
            // lookups. The rest of the hash goes to the service as the container argument. A hash
            // shorter than the prefix length throws.
            var partialHash = hash.Substring(0, partialHashCount);
            var container = hash.Substring(partialHashCount);

            var response = Common.GetHttpResponseAsList("https://passwordpolicyservice.example/api/policy/md4/emails/partial/" + partialHash, apikey, container);


            if (response.Item1 == HttpStatusCode.Forbidden) throw new InvalidApiKeyException("An invalid api key was provided");
            // NotFound gives null, not an empty list, so callers check for both.
            if (response.Item1 == HttpStatusCode.NotFound) return null;
            if (response.Item1 == HttpStatusCode.OK)
            {
                return response.Item2;
            }

            throw new WebRequestException();
        }

        /// <summary>Gets a list of email suffixes that are breached from the specified API</summary>
        /// <param name="hash">The MD4 password hash</param>
        /// <param name="apikey">The api key authenticating to the api</param>
        /// <param name="domains">A list of domains to compare on the API</param>
        /// <returns>A list of resulting matched domains</returns>
        private static List<string> GetDirectMatches(string hash, string apikey, List<string> domains)
        {
            // Always uses a 6-character prefix, whatever the full-mode setting is. The domain list
            // is posted as one comma-joined "domains" form field.
            var partialHash = hash.Substring(0, HASH_PARTIAL_LENGTH);
            var container = hash.Substring(HASH_PARTIAL_LENGTH);

            var parameter = new KeyValuePair<string, string>("domains", String.Join(",", domains));
            var collection = new List<KeyValuePair<string, string>>() { parameter };

            var response = Common.GetHttpPostAsList("https://passwordpolicyservice.example/api/policy/md4/directmatches/partial/" + partialHash, apikey, collection, container);


            if (response.Item1 == HttpStatusCode.Forbidden) throw new InvalidApiKeyException("An invalid api key was provided");
            if (response.Item1 == HttpStatusCode.NotFound) return null;
            if (response.Item1 == HttpStatusCode.OK)
            {
                return response.Item2;
            }

            throw new WebRequestException();
        }

        /// <summary>Gets all combinations of usernames and email addresses breached in the given domain and their breach count.</summary>
        /// <param name="domain">The domain to get emails from the api</param>
        /// <param name="apikey">The api key authenticating to the api</param>
        /// <returns>A list of email addresses and their breach counts associated with the provided domain.</returns>
        private static List<string> GetDomainEmails(string domain, string apikey)
        {
            // The domain is placed in the URL path as given, without encoding.
            var response = Common.GetHttpResponse("https://passwordpolicyservice.example/api/policy/" + domain + "/emails/", apikey);

            if (response.Item1 == HttpStatusCode.Forbidden) throw new InvalidApiKeyException("An invalid api key was provided");
            if (response.Item1 == HttpStatusCode.NotFound) return null;
            if (response.Item1 == HttpStatusCode.OK)
            {
                return Common.ParseJsonArray(response.Item2);
            }

            throw new WebRequestException();
        }

        /// <summary> Removes dots, spaces, hyphens, underscores, apostrophes and digits from a name. </summary>
        private static string CleanName(string name)
        {
            name = name.Replace(".", "");
            name = name.Replace(" ", "");
            name = name.Replace("-", "");
            name = name.Replace("_", "");
            name = name.Replace("'", "");

            // Digits are removed as well, so for example "j.smith-2" becomes "jsmith". Letter case
            // is left unchanged.
            return new string(name.Where(c => c < '0' || c > '9').ToArray());
        }

        /// <summary> Splits a full name into varying splits for comparison against email addresses </summary>
        private static void AddSplitNames(string names, List<string> lookups, char seperator)
        {
            // Empty pieces from repeated separators are dropped before the variants are built.
            var splits = names.Split(seperator).Where(s => !String.IsNullOrEmpty(s));

            // The first letter of each word, and each word cleaned.
            string[] initials = splits.Select(split => split.Substring(0, 1)).ToArray();
            string[] cleanedWords = splits.Select(split => CleanName(split)).ToArray();

            // The joined form is always added, even if a word cleans down to an empty string.
            lookups.Add(String.Join("", cleanedWords));

            // One word yields only its cleaned form, and two words also add "johns" and "jsmith"
            // but no initials-only form. Three words add johnas, jadamsmith, jasmith and johnasmith,
            // and then the initials "jas". Four or more words give only the joined form and the
            // initials.
            if (cleanedWords.Length == 1) return;
            if (cleanedWords.Length == 2)
            {
                lookups.Add(cleanedWords[0] + initials[1]);
                lookups.Add(initials[0] + cleanedWords[1]);
                return;
            }

            if (cleanedWords.Length == 3)
            {
                lookups.Add(cleanedWords[0] + initials[1] + initials[2]);
                lookups.Add(initials[0] + cleanedWords[1] + cleanedWords[2]);
                lookups.Add(initials[0] + initials[1] + cleanedWords[2]);
                lookups.Add(cleanedWords[0] + initials[1] + cleanedWords[2]);
            }

            lookups.Add(String.Join("", initials));
        }
    }
}
