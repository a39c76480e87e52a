using System;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.ObjectsChains;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
    /// <summary>
    ///     Базовый класс реализации события истории представлений.
    /// </summary>
    /// <typeparam name="TIdentity">Тип идентификатора сущности представления.</typeparam>
    public abstract class BaseViewStateSnapshotEvent<TIdentity> : BaseChainObjectWithRevision<long, TIdentity>
        where TIdentity : IEquatable<TIdentity>
    {
        /// <summary>
        ///     Конструктор.
        /// </summary>
        /// <param name="revision">Номер ревизии.</param>
        /// <param name="identity">Идентификатор сущности представления.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected BaseViewStateSnapshotEvent(long revision, TIdentity identity)
            : base(identity, revision)
        {
        }
    }
}
