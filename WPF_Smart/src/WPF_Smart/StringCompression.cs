/*
 * Turns a string into a compact text form and back. Compress encodes the text as UTF-8, runs it
 * through Deflate at the fastest level and returns the bytes as Base64. Decompress reverses these
 * steps in the opposite order: Base64 decode, inflate, UTF-8 decode. Only strings produced by
 * Compress, or other Base64 of raw Deflate data, can be read back, and a null argument throws in
 * either direction.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace WPF_Smart
{
    internal class StringCompression
    {
        // See MSDN - Compressing File Data
        // https://msdn.microsoft.com/en-us/library/bb385973.aspx

        public static string Compress(string uncompressedString)
        {
            byte[] compressedBytes;

            using (var uncompressedStream = new MemoryStream(Encoding.UTF8.GetBytes(uncompressedString)))
            {
                using (var compressedStream = new MemoryStream())
                {
                    // leaveOpen is true so the memory stream survives disposing the deflate
                    // stream; that disposal writes the final compressed block, which is why
                    // ToArray runs only after this using ends.
                    using (var compressorStream = new DeflateStream(compressedStream, CompressionLevel.Fastest, true))
                    {
                        uncompressedStream.CopyTo(compressorStream);
                    }

                    compressedBytes = compressedStream.ToArray();
                }
            }

            return Convert.ToBase64String(compressedBytes);
        }

        public static string Decompress(string compressedString)
        {
            byte[] decompressedBytes;

            var compressedStream = new MemoryStream(Convert.FromBase64String(compressedString));

            // Input that is not valid Deflate data makes CopyTo throw; input that is not valid
            // Base64 has already thrown in FromBase64String.
            using (var decompressorStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
            {
                using (var decompressedStream = new MemoryStream())
                {
                    decompressorStream.CopyTo(decompressedStream);

                    decompressedBytes = decompressedStream.ToArray();
                }
            }

            return Encoding.UTF8.GetString(decompressedBytes);
        }
    }
}
