using System;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    ///     Реализация события истории снимков состояний.
    /// </summary>
    public class StateSnapshotEventAsDelete<TViewIdentity> : BaseStateSnapshotEvent<TViewIdentity>
        where TViewIdentity : IEquatable<TViewIdentity>
    {
        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="revision">Номер ревизии.</param>
        /// <param name="key">Id снимка состояния.</param>
        /// <param name="identity">Идентификатор сущности состояния.</param>
        /// <param name="expirationDate">Дата истечения срока жизни состояния.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public StateSnapshotEventAsDelete(long revision, long key, TViewIdentity identity,
            DateTimeOffset expirationDate)
            : base(revision, key, identity)
        {
            // Any date is accepted, including one already in the past, which makes the event
            // expired at once.
            ExpirationDate = expirationDate;
        }

        /// <summary>
        ///     Дата истечения срока жизни снимка состояния.
        /// </summary>
        public DateTimeOffset ExpirationDate { get; }

        /// <inheritdoc />
        public override bool IsExpired(DateTimeOffset now)
        {
            // The bound is inclusive: at now equal to ExpirationDate the deletion already counts
            // as expired.
            return now >= ExpirationDate;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            // The O format writes the date as a round-trip ISO 8601 string with its offset, so log
            // lines keep the exact instant.
            return string.Format(
                "{{Revision:{0} , Identity:{1} , ViewIdentity:{2} , ExpirationDate:{3:O}}}",
                Revision,
                Identity,
                ViewIdentity,
                ExpirationDate);
        }
    }
}
