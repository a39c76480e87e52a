// Replacement for the maker's framework (not served by any registry), written from how src/ uses it.
using System;

namespace SydeVia.Wattle3.ObjectsChains
{
    /// <summary>
    /// Объект цепочки с идентификатором.
    /// </summary>
    public interface IChainObject<out TIdentity>
    {
        TIdentity Identity { get; }
    }

    /// <summary>
    /// Объект цепочки с идентификатором и ревизией.
    /// </summary>
    public abstract class BaseChainObjectWithRevision<TRevision, TIdentity> : IChainObject<TIdentity>
    {
        protected BaseChainObjectWithRevision(TIdentity key, TRevision revision)
        {
            Identity = key;
            Revision = revision;
        }

        public TIdentity Identity { get; }

        public TRevision Revision { get; }
    }

    /// <summary>
    /// Результат сравнения двух ревизий.
    /// </summary>
    public enum RevisionCompareCodes
    {
        /// <summary>
        /// Первая ревизия старше (меньше) второй.
        /// </summary>
        FirstOlder,

        /// <summary>
        /// Ревизии равны.
        /// </summary>
        Equal,

        /// <summary>
        /// Вторая ревизия старше (меньше) первой.
        /// </summary>
        SecondOlder
    }
}
