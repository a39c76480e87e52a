using System;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    ///     Внутренняя реализация события истории снимков состояний.
    /// </summary>
    public class ViewStateSnapshotEventAsDelete<TIdentity> : BaseViewStateSnapshotEvent<TIdentity>
        where TIdentity : IEquatable<TIdentity>
    {
        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="revision">Номер ревизии.</param>
        /// <param name="identity">Идентификатор.</param>
        /// <param name="expirationDate">Дата истечения срока жизни состояния.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ViewStateSnapshotEventAsDelete(
            long revision,
            TIdentity identity,
            DateTimeOffset expirationDate)
            : base(revision, identity)
        {
            // Unlike StateSnapshotEventAsDelete, this type has no expiry check; ExpirationDate is
            // only carried as data.
            ExpirationDate = expirationDate;
        }

        /// <summary>
        ///     Дата истечения срока жизни снимка состояния.
        /// </summary>
        public DateTimeOffset ExpirationDate { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            // The date is formatted with the current culture's default pattern, not the round-trip
            // format, so the text can vary between machines.
            return $"{{Revision:{Revision} , Identity:{Identity} , Identity:{Identity} , ExpirationDate:{ExpirationDate}}}";
        }
    }

    /// <summary>
    ///     Внутренняя реализация события истории снимков состояний.
    /// </summary>
    public class ViewStateSnapshotEventAsState<TIdentity, TState> : BaseViewStateSnapshotEvent<TIdentity>
        where TIdentity : IEquatable<TIdentity>
    {
        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="revision">Номер ревизии.</param>
        /// <param name="identity">Идентификатор.</param>
        /// <param name="state">Состояние.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ViewStateSnapshotEventAsState(long revision, TIdentity identity, TState state)
            : base(revision, identity)
        {
            // State is stored as given and is exposed only through a get-only property.
            State = state;
        }

        /// <summary>
        ///     Состояние.
        /// </summary>
        public TState State { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            return $"{{Revision:{Revision} , Identity:{Identity} , Identity:{Identity} , State:{State}}}";
        }
    }
}
