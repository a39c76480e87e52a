/*
 * Byte-backed compressor choice; zero names no member, so a default value matches none.
 */
using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    public enum StateSnapshotCompressorType : byte
    {
        BZip2 = 1,
        GZip = 2,
        WithoutCompressor = 3
    }
}
