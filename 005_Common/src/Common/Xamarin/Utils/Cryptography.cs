/*
 * Encrypts preference values with the framework's AES. The key is derived from the caller's
 * password with PBKDF2 (SHA-256) over a random salt, and AES-GCM seals the text, so decrypting with
 * any other password fails its authentication check and throws instead of returning text. The
 * result is Base64 of salt, nonce, tag and cipher text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Xamarin.Utils
{
    public static class Cryptography
    {
        private const int SaltSize = 16;
        private const int NonceSize = 12;
        private const int TagSize = 16;
        private const int KeySize = 32;
        private const int Iterations = 100000;

        public static string Encrypt(string plainText, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            var nonce = RandomNumberGenerator.GetBytes(NonceSize);
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            var cipherBytes = new byte[plainBytes.Length];
            var tag = new byte[TagSize];

            using (var aes = new AesGcm(DeriveKey(password, salt), TagSize))
            {
                aes.Encrypt(nonce, plainBytes, cipherBytes, tag);
            }

            var result = new byte[SaltSize + NonceSize + TagSize + cipherBytes.Length];
            Buffer.BlockCopy(salt, 0, result, 0, SaltSize);
            Buffer.BlockCopy(nonce, 0, result, SaltSize, NonceSize);
            Buffer.BlockCopy(tag, 0, result, SaltSize + NonceSize, TagSize);
            Buffer.BlockCopy(cipherBytes, 0, result, SaltSize + NonceSize + TagSize, cipherBytes.Length);
            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Throws a CryptographicException when the password is not the one the text was
        /// encrypted with, or the text was altered.
        /// </summary>
        public static string Decrypt(string cipherText, string password)
        {
            var data = Convert.FromBase64String(cipherText);
            var salt = new byte[SaltSize];
            var nonce = new byte[NonceSize];
            var tag = new byte[TagSize];
            var cipherBytes = new byte[data.Length - SaltSize - NonceSize - TagSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, nonce, 0, NonceSize);
            Buffer.BlockCopy(data, SaltSize + NonceSize, tag, 0, TagSize);
            Buffer.BlockCopy(data, SaltSize + NonceSize + TagSize, cipherBytes, 0, cipherBytes.Length);

            var plainBytes = new byte[cipherBytes.Length];
            using (var aes = new AesGcm(DeriveKey(password, salt), TagSize))
            {
                aes.Decrypt(nonce, cipherBytes, tag, plainBytes);
            }
            return Encoding.UTF8.GetString(plainBytes);
        }

        private static byte[] DeriveKey(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
        }
    }
}
