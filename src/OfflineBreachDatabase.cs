using System;
using System.IO;

namespace Fenrirex.PasswordSecurity
{
    /// <summary>
    /// An offline breach database: a plain text file with one upper-case hex NT hash a line,
    /// optionally followed by ":count".
    /// </summary>
    public class OfflineBreachDatabase
    {
        /// <summary> The kinds of offline database file. </summary>
        public enum OfflineDbType
        {
            /// <summary> Every line holds a full hash. </summary>
            Full
        }

        private readonly string path;

        /// <summary> Opens the database file at the given path. </summary>
        public OfflineBreachDatabase(string path, OfflineDbType type)
        {
            this.path = path;
        }

        /// <summary> Tells whether the given hash is the hash of one of the file's lines. </summary>
        public bool HashExists(string hash)
        {
            foreach (var line in File.ReadLines(path))
            {
                if (line.Split(':')[0].Trim() == hash) return true;
            }
            return false;
        }
    }
}
