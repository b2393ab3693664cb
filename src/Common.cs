using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;

namespace Fenrirex.PasswordAuditTool
{
    /// <summary> Settings, logging, web requests and name matching shared by the tool. </summary>
    public static class Common
    {
        // The address of the password policy service as HashLookup writes it.
        private const string SERVICE_URL = "https://passwordpolicyservice.example/";

        // Environment variable that points the service requests at another address.
        private const string SERVICE_URL_SETTING = "PASSWORD_POLICY_SERVICE_URL";

        // Header that carries the API key with every request.
        private const string API_KEY_HEADER = "X-Api-Key";

        private const string LOG_FILE = "PasswordAuditTool.log";
        private const string ERROR_LOG_FILE = "error.log";

        private static readonly HttpClient client = new HttpClient();
        private static readonly object logLock = new object();

        /// <summary> When true, breach counts are not asked of the service. </summary>
        public static bool Offline { get; set; }

        /// <summary> When true, breach counts come from an offline breach database file. </summary>
        public static bool UseOfflineBreachDB { get; set; }

        /// <summary> Appends a timestamped line to the tool's log file. </summary>
        public static void WriteToLog(string message)
        {
            AppendToFile(LOG_FILE, message);
        }

        /// <summary> Appends the whole exception, with its inner exceptions and stack, to error.log. </summary>
        public static void WriteExceptionToLog(Exception e)
        {
            AppendToFile(ERROR_LOG_FILE, e.ToString());
        }

        /// <summary> Sends a GET request with the api key and returns the status and body. </summary>
        public static Tuple<HttpStatusCode, string> GetHttpResponse(string url, string apikey)
        {
            return Send(HttpMethod.Get, url, apikey, null);
        }

        /// <summary>
        /// Sends a GET request whose body is a JSON object of lists and returns the status and the
        /// list under the container key, empty when the key is absent and null when the status is
        /// not OK.
        /// </summary>
        public static Tuple<HttpStatusCode, List<string>> GetHttpResponseAsList(string url, string apikey, string container)
        {
            return SelectContainer(Send(HttpMethod.Get, url, apikey, null), container);
        }

        /// <summary> As GetHttpResponseAsList, but POSTs the parameters as a url-encoded form. </summary>
        public static Tuple<HttpStatusCode, List<string>> GetHttpPostAsList(string url, string apikey, List<KeyValuePair<string, string>> parameters, string container)
        {
            return SelectContainer(Send(HttpMethod.Post, url, apikey, new FormUrlEncodedContent(parameters)), container);
        }

        /// <summary> Parses a JSON array of strings. </summary>
        public static List<string> ParseJsonArray(string json)
        {
            return JsonSerializer.Deserialize<List<string>>(json);
        }

        /// <summary>
        /// Returns the smallest Levenshtein distance between the value, up to its first '@', and
        /// any of the lookups.
        /// </summary>
        public static int GetBestMatch(string value, List<string> lookups)
        {
            var at = value.IndexOf('@');
            if (at >= 0) value = value.Substring(0, at);
            return lookups.Min(lookup => GetEditDistance(value, lookup));
        }

        private static int GetEditDistance(string a, string b)
        {
            var previous = Enumerable.Range(0, b.Length + 1).ToArray();
            for (var i = 1; i <= a.Length; i++)
            {
                var current = new int[b.Length + 1];
                current[0] = i;
                for (var j = 1; j <= b.Length; j++)
                {
                    var substitution = previous[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1);
                    current[j] = Math.Min(substitution, Math.Min(previous[j], current[j - 1]) + 1);
                }
                previous = current;
            }
            return previous[b.Length];
        }

        private static void AppendToFile(string path, string text)
        {
            lock (logLock)
            {
                File.AppendAllText(path, String.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, text, Environment.NewLine));
            }
        }

        private static Tuple<HttpStatusCode, string> Send(HttpMethod method, string url, string apikey, HttpContent content)
        {
            // The setting is read as each request is sent.
            var serviceUrl = Environment.GetEnvironmentVariable(SERVICE_URL_SETTING);
            if (!String.IsNullOrEmpty(serviceUrl) && url.StartsWith(SERVICE_URL))
                url = serviceUrl.TrimEnd('/') + "/" + url.Substring(SERVICE_URL.Length);

            using (var request = new HttpRequestMessage(method, url))
            {
                request.Headers.Add(API_KEY_HEADER, apikey);
                request.Content = content;
                using (var response = client.Send(request))
                {
                    using (var reader = new StreamReader(response.Content.ReadAsStream()))
                    {
                        return Tuple.Create(response.StatusCode, reader.ReadToEnd());
                    }
                }
            }
        }

        private static Tuple<HttpStatusCode, List<string>> SelectContainer(Tuple<HttpStatusCode, string> response, string container)
        {
            if (response.Item1 != HttpStatusCode.OK) return Tuple.Create(response.Item1, (List<string>)null);

            // The body maps the rest of each hash under the requested prefix to its list.
            var lists = JsonSerializer.Deserialize<Dictionary<string, List<string>>>(response.Item2);
            List<string> list;
            return Tuple.Create(response.Item1, lists.TryGetValue(container, out list) ? list : new List<string>());
        }
    }
}
