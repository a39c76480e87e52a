/*
 * Slim per-field contract; unlike the non-slim one, Write also receives the write session.
 */
using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers.Tlv
{
    public interface ISlimFieldTlvSerializer<in TState>
    {
        bool Required { get; }

        bool CanWriter(TState state);

        void Write(IRawWriter writer, TState state, IWriteSession session);

        void Read(IFastRawReader reader, TState state);
    }
}
