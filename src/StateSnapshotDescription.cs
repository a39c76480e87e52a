/*
 * An immutable description of a snapshot: id, version and creation time. Equality and hashing use
 * all three values. The creation time is normalized on construction, so descriptions compare at 10
 * ms precision.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.StateSnapshots.Common;

/// <summary>
/// Описание снимка состояния
/// </summary>
[Description("Описание снимка состояния")]
public class StateSnapshotDescription : IEquatable<StateSnapshotDescription>
{
    /// <summary>
    /// Id описываемого снимка
    /// </summary>
    [Description("Идентификатор снимка")]
    public long Id { get; }

    /// <summary>
    /// Версия описываемого снимка
    /// </summary>
    [Description("Версия снимка")]
    public long Version { get; }

    /// <summary>
    /// Дата-время создания снимка
    /// </summary>
    [Description("Дата-время создания снимка")]
    public DateTimeOffset CreateDateTime { get; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StateSnapshotDescription(long id,
        long version,
        DateTimeOffset createDateTime)
    {
        Id = id;
        Version = version;
        // Times that differ only within one 10 ms step end up equal (.123 and .129 both become
        // .120). Times outside the SqlDateTime range collapse to its bound with a zero offset.
        CreateDateTime = createDateTime.LessPrecisionDateTimeOffset();
    }

    public bool Equals(StateSnapshotDescription other)
    {
        if (other is null)
        {
            return false;
        }
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // DateTimeOffset equality compares instants, so equal moments written with different
        // offsets still count as equal.
        return Id == other.Id && Version == other.Version && CreateDateTime == other.CreateDateTime;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        return obj is StateSnapshotDescription other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Multiplying by 397 and XORing mixes the three hashes. Because the time was already
        // truncated, two equal descriptions always produce the same hash.
        return (Id.GetHashCode() * 397 ^ Version.GetHashCode()) * 397 ^ CreateDateTime.GetHashCode();
    }
}
