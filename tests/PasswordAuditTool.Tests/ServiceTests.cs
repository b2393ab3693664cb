/*
 * Runs HashLookup against a local PasswordPolicyService from Stubs, loaded with the fixture's
 * breach records. ServiceFixture picks a free loopback port, starts the service there and sets
 * PASSWORD_POLICY_SERVICE_URL, which Common reads on each request to replace the service address.
 * As an xunit class fixture, one instance is shared by all tests in ServiceTests and disposed
 * after them, which clears the setting. The expected values below are counted from the records
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Stubs;
using Xunit;
using static Fenrirex.PasswordAuditTool.Tests.HashLookupTests;

namespace Fenrirex.PasswordAuditTool.Tests
{
    /// <summary> Starts the stand-in service on a free loopback port and points Common at it. </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public const string API_KEY = "test-key";
        public const string H1 = "1111111111111111111111111111111A";
        public const string H2 = "2222222222222222222222222222222B";

        private readonly PasswordPolicyService service;
        private readonly string recordsFile = Path.GetTempFileName();

        public ServiceFixture()
        {
            File.WriteAllLines(recordsFile, new[]
            {
                "john.smith@corp.example," + H1,
                "jon.smith@mail.example," + H1,
                "john.smith@home.example," + H1,
                "peter.jones@corp.example," + H1,
                "john.smith@corp.example," + H2,
                "mary.jones@corp.example,33333333333333333333333333333333",
                "a@mail.example,44444444444444444444444444444444",
                "b@mail.example,55555555555555555555555555555555",
                // Shares H1's first 20 characters but is another hash.
                "other@mail.example,1111111111111111111111111111111F",
                "guest@corp.example," + EMPTY_PASSWORD_HASH,
            });
            // Port 0 makes the OS choose a free port. The probe only learns its number and
            // releases it for the service.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = String.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            service = new PasswordPolicyService(recordsFile, API_KEY, url);
            // Set after the service is listening, so the first redirected request finds it.
            Environment.SetEnvironmentVariable("PASSWORD_POLICY_SERVICE_URL", url);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PASSWORD_POLICY_SERVICE_URL", null);
            service.Dispose();
            File.Delete(recordsFile);
        }
    }

    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        // Groups breached accounts by hash, as ProcessInputFile leaves them.
        private static HashUsers Users(params HashResult[] accounts)
        {
            var users = new HashUsers();
            foreach (var group in accounts.GroupBy(a => a.Hash)) users.Add(group.Key, group.ToList());
            // Sets HashCount 1 on each row, as for a breached account.
            foreach (var account in accounts) account.HashCount = 1;
            return users;
        }

        [Fact]
        public void ProcessInputFileCountsBreachesInBatchesAndNeverSendsTheEmptyPasswordHash()
        {
            var hashes = new[] { ServiceFixture.H1, ServiceFixture.H2, EMPTY_PASSWORD_HASH, "33333333333333333333333333333333",
                "44444444444444444444444444444444", "55555555555555555555555555555555", "66666666666666666666666666666666" };
            var accounts = hashes.Select(hash => Account("u", "n", hash)).ToList();
            // A lower-case hash is the same hash.
            accounts.Add(Account("v", "m", ServiceFixture.H1.ToLower()));

            var hashUsers = HashLookup.ProcessInputFile(accounts, ServiceFixture.API_KEY, null);

            // Eight rows make seven hashes, because the lower-case H1 row shares H1's key.
            Assert.Equal(7, hashUsers.Count);
            // Per row: H1 gets 4, not 5, because the record ending in F is another hash. H2 gets
            // 1. EMPTY_PASSWORD_HASH gets 0 although it has a record. The 3, 4 and 5 hashes get 1
            // each. The 6 hash gets 0 because it has no record. Lower-case H1 gets 4.
            Assert.Equal(new[] { 4, 1, 0, 1, 1, 1, 0, 4 }, accounts.Select(a => a.HashCount));
        }

        [Fact]
        public void AWrongApiKeyEndsTheLookupPass()
        {
            var accounts = new List<HashResult> { Account("u", "n", ServiceFixture.H1) };

            // The service answers 403 to a wrong key. The test expects a HashLookupException
            // wrapping an InvalidApiKeyException from both calls.
            var e = Assert.Throws<HashLookupException>(() => HashLookup.ProcessInputFile(accounts, "wrong key", null));
            var direct = Assert.Throws<HashLookupException>(() => HashLookup.GetDirectMatchEmails(Users(accounts[0]), "wrong key", "corp.example"));

            Assert.True(e.HasException<InvalidApiKeyException>());
            Assert.True(direct.HasException<InvalidApiKeyException>());
        }

        [Fact]
        public void GetBreachedEmailsFindsTheEmailsOfTheHashWithEitherPrefixLength()
        {
            var expected = new[] { "john.smith@corp.example", "jon.smith@mail.example", "john.smith@home.example", "peter.jones@corp.example" };

            foreach (var fullMode in new[] { false, true })
            {
                var hashUsers = Users(Account("jsmith", "John Smith", ServiceFixture.H1), Account("guest", "Guest", EMPTY_PASSWORD_HASH));

                var emails = HashLookup.GetBreachedEmails(hashUsers, ServiceFixture.API_KEY, fullMode);

                Assert.Equal(new[] { ServiceFixture.H1 }, emails.Keys);
                Assert.Equal(expected, emails[ServiceFixture.H1]);
            }
        }

        [Fact]
        public void GetDirectMatchEmailsKeepsTheDirectoryAndAccountDomains()
        {
            var hashUsers = Users(Account("jsmith", "John Smith", ServiceFixture.H1, "john.smith@home.example"));

            var emails = HashLookup.GetDirectMatchEmails(hashUsers, ServiceFixture.API_KEY, "corp.example");

            Assert.Equal(new[] { "john.smith@corp.example", "john.smith@home.example", "peter.jones@corp.example" }, emails[ServiceFixture.H1]);
        }

        [Fact]
        public void GetDomainBreachedEmailsGivesTheAccountsAddressesWithTheirCounts()
        {
            var accounts = new List<HashResult> { Account("jsmith", "John Smith", ServiceFixture.H1), Account("mj", "Mary Jones", ServiceFixture.H2) };

            var emails = HashLookup.GetDomainBreachedEmails(accounts, ServiceFixture.API_KEY, "corp.example");

            Assert.Equal(new Dictionary<string, int> { { "john.smith@corp.example", 2 }, { "mary.jones@corp.example", 1 } }, emails);
        }
    }
}
