// Stand-in for the password policy web service (passwordpolicyservice.example), which can't be had
// here. It answers the requests that HashLookup sends, computing every answer from breach records
// in a data file, one "email,NTHASH" a line. A request without the accepted API key gets 403.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace Stubs
{
    /// <summary> Serves breach records over HTTP as the password policy service does. </summary>
    public class PasswordPolicyService : IDisposable
    {
        private readonly List<KeyValuePair<string, string>> records = new List<KeyValuePair<string, string>>();
        private readonly string apikey;
        private readonly HttpListener listener = new HttpListener();

        /// <summary> Loads the records and starts listening on the url, such as http://127.0.0.1:5080/. </summary>
        public PasswordPolicyService(string recordsPath, string apikey, string url)
        {
            foreach (var line in File.ReadLines(recordsPath).Where(l => l.Contains(',')))
            {
                var parts = line.Split(',');
                records.Add(new KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim()));
            }
            this.apikey = apikey;
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary> Usage: PasswordPolicyService RECORDS_FILE APIKEY [URL] </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: PasswordPolicyService RECORDS_FILE APIKEY [URL]");
                return;
            }
            var url = args.Length > 2 ? args[2] : "http://127.0.0.1:5080/";
            new PasswordPolicyService(args[0], args[1], url);
            Console.WriteLine(String.Format("Password policy service stand-in listening on {0}", url));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary> Stops listening. </summary>
        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            try
            {
                while (true) Handle(listener.GetContext());
            }
            catch (HttpListenerException) { }
            catch (ObjectDisposedException) { }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var segments = request.Url.AbsolutePath.Trim('/').Split('/');
            object body = null;
            var status = HttpStatusCode.Forbidden;

            if (request.Headers["X-Api-Key"] == apikey)
            {
                if (segments.Length == 5 && segments[2] == "md4" && segments[3] == "match")
                    body = Counts(segments[4].Split(','));
                else if (segments.Length == 6 && segments[2] == "md4" && segments[3] == "emails" && segments[4] == "partial")
                    body = EmailsByRest(segments[5], null);
                else if (segments.Length == 6 && segments[2] == "md4" && segments[3] == "directmatches" && segments[4] == "partial" && request.HttpMethod == "POST")
                {
                    var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                    body = EmailsByRest(segments[5], (form["domains"] ?? "").Split(','));
                }
                else if (segments.Length == 4 && segments[3] == "emails")
                    body = DomainEmails(segments[2]);
                status = body == null ? HttpStatusCode.NotFound : HttpStatusCode.OK;
            }

            context.Response.StatusCode = (int)status;
            var bytes = Encoding.UTF8.GetBytes(body == null ? "" : JsonSerializer.Serialize(body));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // "HASH:count" for every hash that starts with one of the prefixes.
        private List<string> Counts(string[] prefixes)
        {
            var counts = records.GroupBy(r => r.Value)
                .Where(g => prefixes.Any(p => g.Key.StartsWith(p)))
                .Select(g => String.Format("{0}:{1}", g.Key, g.Count())).ToList();
            return counts.Count > 0 ? counts : null;
        }

        // The rest of every hash under the prefix, mapped to its distinct emails, kept to the
        // given domains when there are any.
        private Dictionary<string, List<string>> EmailsByRest(string prefix, string[] domains)
        {
            var result = records.Where(r => r.Value.StartsWith(prefix)).GroupBy(r => r.Value.Substring(prefix.Length))
                .ToDictionary(g => g.Key, g => g.Select(r => r.Key)
                    .Where(email => domains == null || domains.Any(d => String.Equals(Domain(email), d, StringComparison.OrdinalIgnoreCase)))
                    .Distinct().ToList());
            return result.Count > 0 ? result : null;
        }

        // "email:count" for every email of the domain.
        private List<string> DomainEmails(string domain)
        {
            var emails = records.Where(r => String.Equals(Domain(r.Key), domain, StringComparison.OrdinalIgnoreCase))
                .GroupBy(r => r.Key).Select(g => String.Format("{0}:{1}", g.Key, g.Count())).ToList();
            return emails.Count > 0 ? emails : null;
        }

        private static string Domain(string email)
        {
            return email.Substring(email.IndexOf('@') + 1);
        }
    }
}
