/*
 * Immutable raw header of a state-snapshot view. Besides the identity, revision and the two dates
 * also found in SlimStateSnapshotViewHeader, it carries a schema Guid, a format version byte, a
 * reserved ulong and the compressor as a raw byte. The constructor only copies values and
 * validates nothing, so any consistency between these fields must be ensured by whoever builds or
 * reads the header.
 */
using System;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

public class SlimRawStateSnapshotViewHeader<TIdentity, TRevision> 
    where TIdentity: IComparable<TIdentity>
    where TRevision: IComparable<TRevision>
{
    #region ДАННЫЕ

    public readonly Guid SchemaId;
    public readonly byte FormatVersion;
    public readonly ulong Reserved;
    /// <summary>
    /// Stored as a plain byte rather than StateSnapshotCompressorType; no conversion happens in
    /// this class.
    /// </summary>
    public readonly byte Compressor;
    public readonly TIdentity Id;
    public readonly TRevision Version;
    public readonly DateTimeOffset CreateDate;
    public readonly DateTimeOffset ModificationDate;
    #endregion

    #region КОНСТРУКТОР

    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public SlimRawStateSnapshotViewHeader(
        Guid schemaId, 
        byte formatVersion,
        ulong reserved,
        byte compressor, 
        TIdentity id, 
        TRevision version,
        DateTimeOffset createDate,
        DateTimeOffset modificationDate)
    {
        // Fields are assigned in a different order from the parameters, but all eight are set
        // exactly once.
        SchemaId = schemaId;
        Reserved = reserved;
        Id = id;
        Version = version;
        CreateDate = createDate;
        ModificationDate = modificationDate;
        Compressor = compressor;
        FormatVersion = formatVersion;
    }
    #endregion
}
