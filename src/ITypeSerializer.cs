/*
 * Contract for writing one TType through a writer and session, and reading it back from a fast
 * reader.
 */
using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.StateSnapshots.Common
{
    public interface ITypeSerializer<TType>
    {
        void Write(IRawWriter writer, TType instance, IWriteSession session);
        TType Read(IFastRawReader reader);
    }
}
