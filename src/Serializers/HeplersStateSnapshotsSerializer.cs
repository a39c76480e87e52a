/*
 * Verifies and parses the fixed-size header of serialized snapshot blobs. Each method expects a
 * byte array whose last HashCodeSha256.Size bytes are a SHA-256 hash of all bytes before them. It
 * checks for null, then the length, then that hash, and only then reads a GUID, a format byte and
 * a reserved 64-bit value from the start of the payload. The three methods run the same steps and
 * differ only in which header class they build: view, data or event.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using SydeVia.Wattle3.Primitives;
using SydeVia.Wattle3.RawDocuments;
using SydeVia.Wattle3.Utils;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    ///     Вспомогательные методы сериализации.
    /// </summary>
    public static class HeplersStateSnapshotsSerializer
    {
        /// <summary>
        ///     Прочитать заголовок.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <returns>Заголовок.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RawStateSnapshotViewHeader ReadStateSnapshotsRawViewHeader(byte[] data)
        {
            // A null array is rejected before its Length is touched.
            if (data == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(data));
            }

            // Only arrays shorter than the trailer fail here; an array exactly the trailer's size
            // passes with an empty payload whose hash is still checked.
            if (data.Length < HashCodeSha256.Size)
            {
                ThrowsHelper.ThrowInvalidOperationException("Размер данных слишком мал.");
            }

            using (var sha256 = SHA256.Create())
            {
                // This is the payload length: for a 100-byte array, bytes 0 up to 100 minus Size
                // are hashed and compared with the trailing Size bytes.
                int sizeData = data.Length - HashCodeSha256.Size;
                byte[] hashData = sha256.ComputeHash(data, 0, sizeData);
                // Bytes are compared one at a time, and the first mismatch reports corruption, so
                // an altered or truncated array is not parsed.
                for (int i = 0; i < HashCodeSha256.Size; i++)
                {
                    if (data[sizeData + i] != hashData[i])
                    {
                        ThrowsHelper.ThrowInvalidOperationException("Данные повреждены.");
                    }
                }
            }

            // The reader is bounded to the payload, so the hash trailer lies outside what the
            // header fields can read.
            using (var rawReader = new FastRawReader(data, 0, data.Length - HashCodeSha256.Size))
            {
                // C# evaluates arguments left to right, so the fields are read in their stored
                // order: the schema GUID, one format-version byte, then the reserved unsigned
                // 64-bit value.
                return new RawStateSnapshotViewHeader(
                    rawReader.ReadGuid(),
                    rawReader.ReadByte(),
                    rawReader.ReadUInt64());
            }
        }

        /// <summary>
        ///     Прочитать заголовок.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <returns>Заголовок.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RawStateSnapshotDataHeader ReadStateSnapshotsRawDataHeader(byte[] data)
        {
            // Same null, length, hash and parse steps as the view header reader; only the returned
            // type differs.
            if (data == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(data));
            }

            if (data.Length < HashCodeSha256.Size)
            {
                ThrowsHelper.ThrowInvalidOperationException("Размер данных слишком мал.");
            }

            using (var sha256 = SHA256.Create())
            {
                int sizeData = data.Length - HashCodeSha256.Size;
                byte[] hashData = sha256.ComputeHash(data, 0, sizeData);
                for (int i = 0; i < HashCodeSha256.Size; i++)
                {
                    if (data[sizeData + i] != hashData[i])
                    {
                        ThrowsHelper.ThrowInvalidOperationException("Данные повреждены.");
                    }
                }
            }

            using (var rawReader = new FastRawReader(data, 0, data.Length - HashCodeSha256.Size))
            {
                return new RawStateSnapshotDataHeader(
                    rawReader.ReadGuid(),
                    rawReader.ReadByte(),
                    rawReader.ReadUInt64());
            }
        }

        /// <summary>
        ///     Прочитать заголовок.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <returns>Заголовок.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RawStateSnapshotEventHeader ReadStateSnapshotEventsHeader(byte[] data)
        {
            // Same steps again, this time producing the event-history header.
            if (data == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(data));
            }

            if (data.Length < HashCodeSha256.Size)
            {
                ThrowsHelper.ThrowInvalidOperationException("Размер данных слишком мал.");
            }

            using (var sha256 = SHA256.Create())
            {
                int sizeData = data.Length - HashCodeSha256.Size;
                byte[] hashData = sha256.ComputeHash(data, 0, sizeData);
                for (int i = 0; i < HashCodeSha256.Size; i++)
                {
                    if (data[sizeData + i] != hashData[i])
                    {
                        ThrowsHelper.ThrowInvalidOperationException("Данные повреждены.");
                    }
                }
            }

            using (var rawReader = new FastRawReader(data, 0, data.Length - HashCodeSha256.Size))
            {
                return new RawStateSnapshotEventHeader(
                    rawReader.ReadGuid(),
                    rawReader.ReadByte(),
                    rawReader.ReadUInt64());
            }
        }
    }
}
