/*
 * Turns a string into Base64 text that holds a four-byte prefix with the UTF-8 byte length,
 * followed by the GZip-compressed UTF-8 bytes, and turns such text back into the string.
 * DecompressString uses that prefix to size its output buffer, so its input must follow
 * CompressString's format.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

public class StringCompressor
{
    public static string CompressString(string text)
    {
        var buffer = UTF8Encoding.UTF8.GetBytes(text);
        var ms = new MemoryStream();
        // leaveOpen is true so ms stays readable after disposing zip flushes the final GZip block.
        using (var zip = new GZipStream(ms, CompressionMode.Compress, true))
        {
            zip.Write(buffer, 0, buffer.Length);
        }

        ms.Position = 0;

        var compressed = new byte[ms.Length];
        ms.Read(compressed, 0, compressed.Length);

        var gzBuffer = new byte[compressed.Length + 4];
        Buffer.BlockCopy(compressed, 0, gzBuffer, 4, compressed.Length);
        Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gzBuffer, 0, 4);
        return Convert.ToBase64String(gzBuffer);
    }

    public static string DecompressString(string compressedText)
    {
        var gzBuffer = Convert.FromBase64String(compressedText);
        using (var ms = new MemoryStream())
        {
            var msgLength = BitConverter.ToInt32(gzBuffer, 0);
            ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

            var buffer = new byte[msgLength];

            ms.Position = 0;
            using (var zip = new GZipStream(ms, CompressionMode.Decompress))
            {
                var offset = 0;
                int read;
                // Read may return fewer bytes than requested, so this loops until the buffer is
                // full or the stream ends.
                while (offset < buffer.Length && (read = zip.Read(buffer, offset, buffer.Length - offset)) > 0)
                    offset += read;
            }

            return UTF8Encoding.UTF8.GetString(buffer);
        }
    }
}
