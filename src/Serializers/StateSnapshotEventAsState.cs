/*
 * A history event that carries a full state value for a view identity. Revision, key and identity
 * go to the base class. The event reports no expiry, unlike the delete event, which is compared
 * against its expiration date.
 */
using System;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    ///     Реализация события истории снимков состояний.
    /// </summary>
    public class StateSnapshotEventAsState<TViewIdentity, TState> : BaseStateSnapshotEvent<TViewIdentity>
        where TViewIdentity : IEquatable<TViewIdentity>
    {
        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="revision">Номер ревизии.</param>
        /// <param name="key">Id снимка состояния.</param>
        /// <param name="identity">Идентификатор сущности состояния.</param>
        /// <param name="state">Состояние.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public StateSnapshotEventAsState(long revision, long key, TViewIdentity identity, TState state)
            : base(revision, key, identity)
        {
            // The state is stored as given; null is not rejected.
            State = state;
        }

        /// <summary>
        ///     Состояние.
        /// </summary>
        public TState State { get; }

        /// <inheritdoc />
        public override bool IsExpired(DateTimeOffset now)
        {
            // The result ignores now, so a state event counts as unexpired at any time.
            return false;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            // A null State prints as empty text after "State:".
            return string.Format(
                "{{Revision:{0} , Identity:{1} , ViewIdentity:{2} , State:{3}}}",
                Revision,
                Identity,
                ViewIdentity,
                State);
        }
    }
}
