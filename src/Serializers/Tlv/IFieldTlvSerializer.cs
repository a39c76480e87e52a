/*
 * Per-field contract: Write emits a field from the state, and Read returns nothing, so whatever it
 * reads lands in the passed state.
 */
using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers.Tlv
{
    public interface IFieldTlvSerializer<in TState>
    {
        bool Required { get; }

        bool CanWriter(TState state);

        void Write(IRawWriter writer, TState state);

        void Read(IFastRawReader reader, TState state);
    }
}
