using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// Encrypts and decrypts strings with a symmetric algorithm and a text key, and computes the
    /// hashes the signing and publishing code stores. The cipher text is Base64. The key and IV
    /// are derived from the text key and the salt that Initialize sets (a project name).
    /// </summary>
    internal class Crypto : IDisposable
    {
        private static byte[] salt = GetSalt(string.Empty);

        private SymmetricAlgorithm algorithm;

        public Crypto(SymmProvEnum provider)
        {
            switch (provider)
            {
                case SymmProvEnum.DES:
                    algorithm = new DESCryptoServiceProvider();
                    break;
                case SymmProvEnum.RC2:
                    algorithm = new RC2CryptoServiceProvider();
                    break;
                default:
                    algorithm = new RijndaelManaged();
                    break;
            }
        }

        /// <summary>
        /// Sets the salt that every later key derivation uses. The same seed must be set before
        /// a value is decrypted as was set when it was encrypted.
        /// </summary>
        public static void Initialize(string seed)
        {
            salt = GetSalt(seed);
        }

        public static string Encrypt(string source, string key)
        {
            using (Crypto crypto = new Crypto(SymmProvEnum.Rijndael))
            {
                return crypto.Encrypting(source, key);
            }
        }

        public static string Decrypt(string source, string key)
        {
            using (Crypto crypto = new Crypto(SymmProvEnum.Rijndael))
            {
                return crypto.Decrypting(source, key);
            }
        }

        /// <summary>
        /// The SHA-1 hash of the UTF-8 text, as upper-case hex digits, or as Base64 when hex is
        /// false.
        /// </summary>
        public static string GetSHA1HashData(string data, bool hex)
        {
            byte[] hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(data ?? string.Empty));
            }
            return hex ? BitConverter.ToString(hash).Replace("-", "") : Convert.ToBase64String(hash);
        }

        /// <summary>
        /// The MD5 hash of the file's content as upper-case hex digits.
        /// </summary>
        public static string GetMD5FileHash(string pathName)
        {
            using (FileStream stream = new FileStream(pathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
            }
        }

        public string Encrypting(string source, string key)
        {
            byte[] input = Encoding.UTF8.GetBytes(source ?? string.Empty);
            using (ICryptoTransform encryptor = CreateTransform(key, true))
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }

        public string Decrypting(string source, string key)
        {
            byte[] input = Convert.FromBase64String(source ?? string.Empty);
            using (ICryptoTransform decryptor = CreateTransform(key, false))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }

        public void Dispose()
        {
            if (algorithm != null)
            {
                algorithm.Clear();
                algorithm = null;
            }
        }

        private ICryptoTransform CreateTransform(string key, bool encrypt)
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(key ?? string.Empty, salt, 1000))
            {
                byte[] legalKey = derive.GetBytes(algorithm.KeySize / 8);
                byte[] iv = derive.GetBytes(algorithm.BlockSize / 8);
                return encrypt ? algorithm.CreateEncryptor(legalKey, iv) : algorithm.CreateDecryptor(legalKey, iv);
            }
        }

        private static byte[] GetSalt(string seed)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(seed ?? string.Empty));
            }
        }
    }
}
