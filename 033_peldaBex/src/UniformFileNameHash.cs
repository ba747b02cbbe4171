/*
 * Turns a name into a two-level directory under baseDir, using a string hash that is the same in
 * every process, so a name always maps to the same folder.
 */
using System.IO;
using System.Linq;

namespace peldaBex
{
    public class UniformFileNameHash
    {
        /// <summary>
        /// Create the Path from the baseDir and the name to be persisted.
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string StablePathFrom(string baseDir, string name) {
            var hash = GetDeterministicHashCode(name);
            // Bits 8–15 and 24–31 become two lowercase hex folder names; e.g. hash 0x12345678
            // gives baseDir/56/12. The name itself is not appended.
            var finalPath = Path.Combine(baseDir, ((hash >> 8) & 0xFF).ToString("x2"), ((hash >> 24) & 0xFF).ToString("x2"));
            return finalPath;
        }

        //===========================// LOCAL METHODS \\===========================
        private static int GetDeterministicHashCode(string str) {
            unchecked {
                // Two djb2-style accumulators (times 33, then xor the character) take the even and
                // odd characters. For an odd-length string the last character feeds only hash1,
                // and unchecked lets the values wrap.
                int hash1 = (5381 << 16) + 5381;
                int hash2 = hash1;
                for(int i = 0; i < str.Length; i += 2) {
                    hash1 = ((hash1 << 5) + hash1) ^ str[i];
                    if(i == str.Length - 1) {
                        break;
                    }
                    hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
                }
                return hash1 + (hash2 * 1566083941);
            }
        }
    }
}
