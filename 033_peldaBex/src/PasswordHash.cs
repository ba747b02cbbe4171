using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace peldaBex
{
    public class PasswordHash
    {
        /// <summary>
        /// Used only for new hashes. Validation takes the length of the stored hash instead.
        /// </summary>
        public const Int32 HashByteSize = 20; // to match the size of the PBKDF2-HMAC-SHA-1 hash 
        public const Int32 SaltByteSize = 24; // to match the size of the generated salt
        public const Int32 Pbkdf2Iterations = 100000; // this is the number of iterations we will perform. 
                                                    // The more iterations, the slower the hash algorithm.
        public const Int32 IterationIndex = 0;
        public const Int32 SaltIndex = 1; // the index of the salt string in the storage string
        public const Int32 Pbkdf2Index = 2; // the index of the PBKDF2 hash in the storage string

        /// <summary>
        /// This is not used in this class. ValidatePassword declares its own local delimiter.
        /// </summary>
        private const char delimiter = ':'; // used to delimit our hash values in our storage string. 

        public static String HashPassword(string password)
        {
            // generate a salt using a secure PRNG
            RNGCryptoServiceProvider csprng = new RNGCryptoServiceProvider();
            byte[] salt = new byte[SaltByteSize];
            csprng.GetBytes(salt);

            // Hash the password and encode the parameters
            byte[] hash = GetPbkdf2Bytes(password, salt, Pbkdf2Iterations, HashByteSize);
            // Example: "100000:<32 base64 chars for the 24-byte salt>:<28 base64 chars for the
            // 20-byte hash>". Base64 never produces ':', so splitting on it is unambiguous.
            return Pbkdf2Iterations + ":" +                 // format: "iterations:salt:hash"               
                Convert.ToBase64String(salt) + ":" +
                Convert.ToBase64String(hash);
        }


        /// <summary>
        /// The iteration count comes from the stored string, so hashes saved with an older count
        /// still validate. Throws on null or malformed input rather than returning false.
        /// </summary>
        public static Boolean ValidatePassword(string password, string correctHash)
        {
            // Extract iteration, Salt and hash from the provided hash
            char[] delimiter = { ':' };
            string[] split = correctHash.Split(delimiter);
            int iterations = Int32.Parse(split[IterationIndex]);
            byte[] salt = Convert.FromBase64String(split[SaltIndex]);
            byte[] hash = Convert.FromBase64String(split[Pbkdf2Index]);

            byte[] testHash = GetPbkdf2Bytes(password, salt, iterations, hash.Length);
            return SlowEquals(hash, testHash);
        }


        /// <summary>
        /// Every byte is compared with no early exit, so the time taken does not show where the
        /// first mismatch is. A difference in length also makes the result false.
        /// </summary>
        private static Boolean SlowEquals(byte[] a, byte[] b)
        {
            uint diff = (uint)a.Length ^ (uint)b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
                diff |= (uint)(a[i] ^ b[i]);
            return diff == 0;
        }

        private static byte[] GetPbkdf2Bytes(string password, byte[] salt, int iterations, int outputBytes)
        {
            // This constructor overload uses HMAC-SHA1.
            Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt);
            pbkdf2.IterationCount = iterations;
            return pbkdf2.GetBytes(outputBytes);
        }
    }


}
