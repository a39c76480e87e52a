// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
// BZip2 hands on to SharpZipLib, GZip to System.IO.Compression.
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.BZip2;
using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.Containers
{
    /// <summary>
    /// Сжатие BZip2; уровень — размер блока от 1 до 9 (по 100 КБ).
    /// </summary>
    public static class CompressorBZip2
    {
        public static byte[] Compress(FastBytes bytes, int level)
        {
            using var output = new MemoryStream();
            using (var bzip2 = new BZip2OutputStream(output, level) { IsStreamOwner = false })
            {
                bzip2.Write(bytes.Buffer, bytes.Index, bytes.Length);
            }

            return output.ToArray();
        }

        public static byte[] Decompress(byte[] buffer, int index, int length)
        {
            using var output = new MemoryStream();
            using (var bzip2 = new BZip2InputStream(new MemoryStream(buffer, index, length)))
            {
                bzip2.CopyTo(output);
            }

            return output.ToArray();
        }
    }

    /// <summary>
    /// Сжатие GZip; уровень 0 — без сжатия, 1–5 — быстрое, 6–8 — оптимальное, 9 и выше — наименьшее.
    /// </summary>
    public static class CompressorGZip
    {
        public static byte[] Compress(FastBytes bytes, int level)
        {
            var compressionLevel = level <= 0 ? CompressionLevel.NoCompression
                : level <= 5 ? CompressionLevel.Fastest
                : level <= 8 ? CompressionLevel.Optimal
                : CompressionLevel.SmallestSize;
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, compressionLevel, leaveOpen: true))
            {
                gzip.Write(bytes.Buffer, bytes.Index, bytes.Length);
            }

            return output.ToArray();
        }

        public static byte[] Decompress(byte[] buffer, int index, int length)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(new MemoryStream(buffer, index, length), CompressionMode.Decompress))
            {
                gzip.CopyTo(output);
            }

            return output.ToArray();
        }
    }
}
