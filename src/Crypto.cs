/*
 * Encrypts and decrypts text with Rijndael, using a key and IV that both come from a password and
 * salt through Rfc2898DeriveBytes. The string overloads return or take base64 text, and the stream
 * overloads read the whole input as text and write it to another stream. Every call builds a new
 * cipher from the same key and salt, so text decrypts only with the pair that encrypted it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Fenrirex.PasswordAuditTool
{
    public static class Crypto
    {
        /// <summary>
        /// A shape check only: the length must be a multiple of 4 and the string must hold only
        /// base64 characters with at most two trailing padding characters. A null argument throws
        /// at Trim.
        /// </summary>
        public static bool IsBase64String(string base64String)
        {
            base64String = base64String.Trim();
            return (base64String.Length % 4 == 0) &&
                   Regex.IsMatch(base64String, @"^[a-zA-Z0-9\+/]*={0,2}$", RegexOptions.None);
        }
        public static string EncryptRijndael(String plaintext, String key, string salt)
        {
            RijndaelManaged R = CreateRijndaelManaged(key, salt);

            using (ICryptoTransform ICT = R.CreateEncryptor(R.Key, R.IV))
            {
                MemoryStream M = new MemoryStream();
                using (CryptoStream C = new CryptoStream(M, ICT, CryptoStreamMode.Write))
                {
                    using (StreamWriter SW = new StreamWriter(C))
                    {
                        SW.Write(plaintext);
                    }
                }
                // ToArray runs after the writer and crypto stream are disposed, because disposing
                // them flushes the last padded block. A MemoryStream still returns its bytes after
                // it is closed.
                return Convert.ToBase64String(M.ToArray());
            }
        }

        public static void EncryptRijndael(Stream plaintext, Stream output, String key, string salt)
        {
            RijndaelManaged R = CreateRijndaelManaged(key, salt);

            using (ICryptoTransform ICT = R.CreateEncryptor(R.Key, R.IV))
            {
                // Disposing the writer closes the CryptoStream, which by default also closes
                // output. The reader likewise closes the plaintext stream.
                using (CryptoStream C = new CryptoStream(output, ICT, CryptoStreamMode.Write))
                {
                    using (StreamWriter SW = new StreamWriter(C))
                    {
                        using (StreamReader SR = new StreamReader(plaintext))
                        {
                            SW.Write(SR.ReadToEnd());
                        }
                    }
                }
            }
        }

        public static String DecryptRijndael(String encryptedtext, String key, string salt)
        {
            RijndaelManaged RM;

            RM = CreateRijndaelManaged(key, salt);

            // Null and empty input both throw ArgumentNullException. Non-base64 input throws a
            // plain Exception before any decryption starts.
            if (encryptedtext == null || encryptedtext.Length == 0)
                throw new ArgumentNullException("encryptedtext");
            if (!IsBase64String(encryptedtext))
                throw new Exception("The encryptedtext input parameter is not base64 encoded");

            string outStr;

            using (ICryptoTransform d = RM.CreateDecryptor(RM.Key, RM.IV))
            {
                byte[] b = Convert.FromBase64String(encryptedtext);
                using (MemoryStream M = new MemoryStream(b))
                {
                    using (CryptoStream C = new CryptoStream(M, d, CryptoStreamMode.Read))
                    {
                        using (StreamReader SR = new StreamReader(C))
                        {
                            outStr = SR.ReadToEnd();
                        }
                    }
                }
            }

            return outStr;
        }

        public static void DecryptRijndael(Stream input, Stream result, String key, string salt)
        {
            RijndaelManaged R = CreateRijndaelManaged(key, salt);

            using (ICryptoTransform d = R.CreateDecryptor(R.Key, R.IV))
            {
                using (CryptoStream C = new CryptoStream(input, d, CryptoStreamMode.Read))
                {
                    using (StreamReader sr = new StreamReader(C))
                    {
                        // This writer is flushed but not disposed, so result stays open and holds
                        // the decrypted text. The input stream is closed when the reader and
                        // crypto stream are disposed.
                        StreamWriter sw = new StreamWriter(result);
                        sw.Write(sr.ReadToEnd());
                        sw.Flush();
                    }
                }
            }

        }

        private static RijndaelManaged CreateRijndaelManaged(String key, string salt)
        {
            if (salt == null) throw new ArgumentNullException("salt");

            // Encoding.ASCII turns each non-ASCII character into '?', so salts that differ only in
            // such characters derive the same key.
            byte[] saltBytes = Encoding.ASCII.GetBytes(salt);
            Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(key, saltBytes);

            RijndaelManaged R = new RijndaelManaged();
            // Key and IV are read in turn from one derivation. With the default sizes, 256 / 8 =
            // 32 key bytes come first and 128 / 8 = 16 IV bytes follow. Swapping the two reads
            // would change both values, and earlier ciphertext would no longer decrypt.
            R.Key = rfc.GetBytes(R.KeySize / 8);
            R.IV = rfc.GetBytes(R.BlockSize / 8);

            return R;
        }
    }
}
