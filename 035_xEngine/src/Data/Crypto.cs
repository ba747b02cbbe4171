/*
 * Encrypts and decrypts short strings with AES under a key derived from a shared secret.
 * EncryptStringAES draws a fresh IV on each call and writes a length prefix and the IV ahead of
 * the cipher text. DecryptStringAES reads that prefix and IV back before decrypting the rest. Both
 * methods call DeriveKey with the same secret and key size, so the same secret yields the same key
 * in both directions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace xEngine.Framework
{
    /// <summary>
    /// AES encryption of short strings with a shared secret. The text form is Base64 of
    /// [IV length (Int32)][IV][cipher text]; the key is derived from the secret with PBKDF2.
    /// </summary>
    public static class Crypto
    {
        public static string EncryptStringAES(string plainText_, string sharedSecret_)
        {
            // An empty string is rejected as well as null, so an empty text cannot be encrypted.
            if (string.IsNullOrEmpty(plainText_))
                throw new ArgumentNullException("plainText_");
            if (string.IsNullOrEmpty(sharedSecret_))
                throw new ArgumentNullException("sharedSecret_");

            using (var aes = new RijndaelManaged())
            {
                // RijndaelManaged defaults to a 256-bit key and 128-bit block, so this asks
                // DeriveKey for 32 bytes.
                aes.Key = DeriveKey(sharedSecret_, aes.KeySize / 8);
                // A new random IV per call makes two encryptions of the same text differ.
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    // The prefix is four bytes in machine byte order; with a 16-byte IV the header
                    // is 20 bytes.
                    ms.Write(BitConverter.GetBytes(aes.IV.Length), 0, sizeof(int));
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    // Disposing the CryptoStream writes the final padded block into ms, so ToArray
                    // must come after this block; MemoryStream.ToArray still works once the stream
                    // is closed.
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(plainText_);
                        cs.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string DecryptStringAES(string cipherText_, string sharedSecret_)
        {
            if (string.IsNullOrEmpty(cipherText_))
                throw new ArgumentNullException("cipherText_");
            if (string.IsNullOrEmpty(sharedSecret_))
                throw new ArgumentNullException("sharedSecret_");

            // Text that is not Base64 throws FormatException here.
            byte[] bytes = Convert.FromBase64String(cipherText_);
            using (var ms = new MemoryStream(bytes))
            using (var aes = new RijndaelManaged())
            {
                aes.Key = DeriveKey(sharedSecret_, aes.KeySize / 8);
                byte[] len = new byte[sizeof(int)];
                if (ms.Read(len, 0, len.Length) != len.Length)
                    throw new CryptographicException("Cipher text is too short");
                byte[] iv = new byte[BitConverter.ToInt32(len, 0)];
                // Only an IV exactly one block long (16 bytes) is accepted, and a short read is
                // rejected too.
                if (iv.Length != aes.BlockSize / 8 || ms.Read(iv, 0, iv.Length) != iv.Length)
                    throw new CryptographicException("Cipher text has no valid IV");
                aes.IV = iv;
                // Decryption starts at ms's current position, just past the IV.
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// The salt is the SHA-256 hash of the secret itself, so the same secret always yields the
        /// same key, which encryption and decryption both rely on; size_ bytes come from 1000
        /// PBKDF2 rounds.
        /// </summary>
        private static byte[] DeriveKey(string secret_, int size_)
        {
            byte[] salt;
            using (var sha = SHA256.Create())
            {
                salt = sha.ComputeHash(Encoding.UTF8.GetBytes(secret_));
            }
            using (var kdf = new Rfc2898DeriveBytes(secret_, salt, 1000))
            {
                return kdf.GetBytes(size_);
            }
        }
    }
}
