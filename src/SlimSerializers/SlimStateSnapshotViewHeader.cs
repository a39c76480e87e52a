/*
 * Immutable header of a state-snapshot view: identity, revision and creation and modification
 * dates, copied as given by the constructor without any checks.
 */
using System;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;
    
public class SlimStateSnapshotViewHeader<TIdentity, TRevision> 
    where TIdentity: IComparable<TIdentity>
    where TRevision: IComparable<TRevision>
{
    #region ДАННЫЕ

    public readonly TIdentity Id;
    /// <summary>
    /// Named Version but typed by the revision parameter; it is the view's revision.
    /// </summary>
    public readonly TRevision Version;
    public readonly DateTimeOffset CreateDate;
    public readonly DateTimeOffset ModificationDate;
    #endregion

    #region КОНСТРУКТОР

    [MethodImpl(MethodImplOptions.AggressiveInlining)] 
    public SlimStateSnapshotViewHeader(
        TIdentity id, 
        TRevision version,
        DateTimeOffset createDate,
        DateTimeOffset modificationDate)
    {
        Id = id;
        Version = version;
        CreateDate = createDate;
        ModificationDate = modificationDate;
    }
    #endregion
}
