/*
 * Compresses and restores byte arrays with raw DEFLATE through in-memory streams; Decompress
 * reverses Compress, and neither adds a gzip or zlib header. Any failure, including a null array,
 * is rethrown as a plain Exception that carries only the original message.
 */
using System.IO;
using System.IO.Compression;
namespace peldaBex
{
    public static class Compression
    {
        public static byte[] Compress(byte[] data)
        {
            byte[] compressedData = null;
            try
            {
                using (var compressedStream = new MemoryStream())
                {
                    using (var zipStream = new DeflateStream(compressedStream, CompressionMode.Compress))
                    {
                        zipStream.Write(data, 0, data.Length);
                    }
                    // The DeflateStream must be disposed before ToArray, because disposing writes
                    // its final block; reading the buffer inside the inner using would return
                    // incomplete data.
                    compressedData = compressedStream.ToArray();
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception(e.Message);
            }
            return compressedData;
        }
        public static byte[] Decompress(byte[] data)
        {
            byte[] decompressedData = null;
            try
            {
                using (var resultStream = new MemoryStream())
                {
                    using (var originalFileStream = new MemoryStream(data))
                    using (var zipStream = new DeflateStream(originalFileStream, CompressionMode.Decompress))
                        zipStream.CopyTo(resultStream);
                    decompressedData = resultStream.ToArray();
                }
            }

            catch (System.Exception e)
            {
                throw new System.Exception(e.Message);
            }
            return decompressedData;
        }
    }

}
