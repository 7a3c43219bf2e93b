using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WPF_Smart
{
    /// <summary>
    /// Encrypts texts with a pass phrase (AES). Each text gets its own random salt, from which the
    /// key is derived, and its own random IV; both are stored in front of the encrypted bytes, and
    /// the whole is written as base64.
    /// </summary>
    internal static class StringCipher
    {
        private const int SaltSize = 16;
        private const int IVSize = 16;
        private const int KeySize = 32;
        private const int DerivationIterations = 10000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] salt = RandomBytes(SaltSize);
            byte[] iv = RandomBytes(IVSize);
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            using (var aes = CreateAes(passPhrase, salt, iv))
            using (var encryptor = aes.CreateEncryptor())
            using (var stream = new MemoryStream())
            {
                stream.Write(salt, 0, salt.Length);
                stream.Write(iv, 0, iv.Length);
                using (var cryptoStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// A wrong pass phrase shows as a CryptographicException (the padding does not check out).
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] all = Convert.FromBase64String(cipherText);
            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IVSize];
            Array.Copy(all, 0, salt, 0, SaltSize);
            Array.Copy(all, SaltSize, iv, 0, IVSize);
            using (var aes = CreateAes(passPhrase, salt, iv))
            using (var decryptor = aes.CreateDecryptor())
            using (var stream = new MemoryStream(all, SaltSize + IVSize, all.Length - SaltSize - IVSize))
            using (var cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
            using (var reader = new StreamReader(cryptoStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static Aes CreateAes(string passPhrase, byte[] salt, byte[] iv)
        {
            using (var derive = new Rfc2898DeriveBytes(passPhrase, salt, DerivationIterations))
            {
                var aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = derive.GetBytes(KeySize);
                aes.IV = iv;
                return aes;
            }
        }

        private static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
