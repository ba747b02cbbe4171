/*
 * Encrypts and decrypts byte arrays, strings and files with Rijndael, using either an explicit key
 * and IV or a password. Password overloads run PasswordDeriveBytes with one fixed salt and take 32
 * bytes for the key, then the next 16 for the IV. A password thus yields the same key and IV in
 * every overload, so data encrypted by one overload decrypts with its counterpart. String forms
 * use UTF-16 text and Base64 ciphertext.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Allies.Security
{
    public class SymmetricCypher
    {
        /// <summary>
        /// Writes the plain bytes through an encrypting CryptoStream into memory; Close flushes the
        /// final padded block, so ToArray must come after it.
        /// </summary>
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();

            Rijndael alg = Rijndael.Create();

            alg.Key = Key;
            alg.IV = IV;

            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);

            cs.Write(clearData, 0, clearData.Length);
            cs.Close();

            return ms.ToArray();
        }

        public static string Encrypt(string clearText, string password)
        {
            byte[] clearData = System.Text.Encoding.Unicode.GetBytes(clearText);

            PasswordDeriveBytes pwd = new PasswordDeriveBytes(password, new byte[] {
                0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c
			});

            // The key call must precede the IV call: both draw from one derived byte stream, and
            // every Decrypt overload uses the same order.
            byte[] encryptedData = Encrypt(clearData, pwd.GetBytes(32), pwd.GetBytes(16));

            return Convert.ToBase64String(encryptedData);
        }

        public static byte[] Encrypt(byte[] clearData, string Password)
        {
            PasswordDeriveBytes pwd = new PasswordDeriveBytes(Password, new byte[] {
                0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c
			});

            return Encrypt(clearData, pwd.GetBytes(32), pwd.GetBytes(16));
        }

        /// <summary>
        /// Streams the file through the encryptor in 4096-byte chunks; the loop ends after a
        /// zero-byte read, and closing the CryptoStream writes the last block and closes fout.
        /// </summary>
        public static void Encrypt(string fileIn, string fileOut, string Password)
        {
            FileStream fin = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            FileStream fout = new FileStream(fileOut, FileMode.Create, FileAccess.Write);

            PasswordDeriveBytes pwd = new PasswordDeriveBytes(Password, new byte[] {
                0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c
            });

            Rijndael alg = Rijndael.Create();
            alg.Key = pwd.GetBytes(32);
            alg.IV = pwd.GetBytes(16);

            CryptoStream cs = new CryptoStream(fout, alg.CreateEncryptor(), CryptoStreamMode.Write);

            byte[] buffer = new byte[4096];
            int read = 0;

            do
            {
                read = fin.Read(buffer, 0, buffer.Length);
                cs.Write(buffer, 0, read);
            }
            while (read != 0);

            cs.Close();
            fin.Close();
        }

        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();

            Rijndael alg = Rijndael.Create();

            alg.Key = Key;
            alg.IV = IV;

            // Decryption also writes through the stream; a wrong key or damaged data usually shows
            // up as a CryptographicException when Close removes the padding.
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);

            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();

            return ms.ToArray();
        }

        public static string Decrypt(string cipherText, string Password)
        {
            byte[] cipherData = Convert.FromBase64String(cipherText);

            PasswordDeriveBytes pwd = new PasswordDeriveBytes(Password, new byte[] {
                0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c
			});

            byte[] decryptedData = Decrypt(cipherData, pwd.GetBytes(32), pwd.GetBytes(16));

            // Decoding as UTF-16 matches the encoding used by the string Encrypt overload.
            return System.Text.Encoding.Unicode.GetString(decryptedData);
        }

        public static byte[] Decrypt(byte[] cipherData, string Password)
        {
            PasswordDeriveBytes pwd = new PasswordDeriveBytes(Password, new byte[] {
                0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c
			});

            return Decrypt(cipherData, pwd.GetBytes(32), pwd.GetBytes(16));
        }

        /// <summary>
        /// Mirrors the file Encrypt, with the same key derivation and chunk loop but a decryptor in
        /// place of the encryptor.
        /// </summary>
        public static void Decrypt(string fileIn, string fileOut, string Password)
        {
            FileStream fin = new FileStream(fileIn, FileMode.Open, FileAccess.Read);
            FileStream fout = new FileStream(fileOut, FileMode.Create, FileAccess.Write);

            PasswordDeriveBytes pwd = new PasswordDeriveBytes(Password, new byte[] {
                0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c
			});

            Rijndael alg = Rijndael.Create();
            alg.Key = pwd.GetBytes(32);
            alg.IV = pwd.GetBytes(16);

            CryptoStream cs = new CryptoStream(fout, alg.CreateDecryptor(), CryptoStreamMode.Write);

            byte[] buffer = new byte[4096];
            int read;

            do
            {
                read = fin.Read(buffer, 0, buffer.Length);
                cs.Write(buffer, 0, read);
            }
            while (read != 0);

            cs.Close();
            fin.Close();
        }
    }
}
