// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;

namespace SydeVia.Wattle3.ObjectsChains.Slim
{
    /// <summary>
    /// Объект «тонкой» цепочки, который умеет собрать в себя более новый объект.
    /// </summary>
    public interface ISlimChainObject<TIdentity>
    {
        TIdentity Identity { get; }

        /// <summary>
        /// Collects a newer object of the chain into this one; true when this one changed.
        /// </summary>
        bool Collect(ISlimChainObject<TIdentity> other);
    }

    /// <summary>
    /// Объект «тонкой» цепочки с ревизией.
    /// </summary>
    public abstract class BaseSlimChainObjectWithRevision<TRevision, TIdentity> : ISlimChainObject<TIdentity>
    {
        protected TRevision m_revision;

        protected BaseSlimChainObjectWithRevision(TIdentity identity, TRevision revision)
        {
            Identity = identity;
            m_revision = revision;
        }

        public TIdentity Identity { get; }

        public TRevision Revision => m_revision;

        /// <inheritdoc />
        public bool Collect(ISlimChainObject<TIdentity> other) => DoCollect(other);

        protected abstract bool DoCollect(ISlimChainObject<TIdentity> other);
    }

    /// <summary>
    /// Состояние объекта цепочки из полей с ревизиями.
    /// </summary>
    public interface ISlimChainObjectState<TRevision>
    {
        /// <summary>
        /// Drops the fields at or before the cut-off revision.
        /// </summary>
        void DeleteFields(TRevision cutoffRevision);

        /// <summary>
        /// Drops the deleted fields whose expiration has passed; true when any was dropped.
        /// </summary>
        bool DeleteExpiredFields(DateTimeOffset now);

        /// <summary>
        /// True when nothing but expired deletions is left.
        /// </summary>
        bool IsExpired(DateTimeOffset now);

        /// <summary>
        /// Takes the other state's newer fields; true when anything changed.
        /// </summary>
        bool CollectFields(TRevision revision, TRevision otherRevision, ISlimChainObjectState<TRevision> other);
    }

    /// <summary>
    /// Операции «тонкой» цепочки.
    /// </summary>
    public static class SlimObjectsChain
    {
        public static RevisionCompareCodes RevisionCompareTo<TRevision>(TRevision first, TRevision second)
            where TRevision : IComparable<TRevision>
        {
            var result = first.CompareTo(second);
            return result < 0 ? RevisionCompareCodes.FirstOlder
                : result > 0 ? RevisionCompareCodes.SecondOlder
                : RevisionCompareCodes.Equal;
        }
    }

    /// <summary>
    /// Поле состояния с ревизией: значение или удаление со сроком хранения.
    /// </summary>
    public class SlimChainObjectFieldWithRevision<TRevision, TData>
    {
        private SlimChainObjectFieldWithRevision(TRevision revision, TData data, DateTimeOffset? deletedExpiration)
        {
            Revision = revision;
            Data = data;
            DeletedExpiration = deletedExpiration;
        }

        public TRevision Revision { get; }

        public TData Data { get; }

        /// <summary>
        /// Set for a deleted value: the date after which the deletion itself may be dropped.
        /// </summary>
        public DateTimeOffset? DeletedExpiration { get; }

        public static SlimChainObjectFieldWithRevision<TRevision, TData> NewValue(TRevision revision, TData data) =>
            new(revision, data, null);

        public static SlimChainObjectFieldWithRevision<TRevision, TData> NewDeleted(TRevision revision, DateTimeOffset deletedExpiration) =>
            new(revision, default, deletedExpiration);
    }
}
