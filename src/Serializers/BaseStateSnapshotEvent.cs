using System;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.ObjectsChains;

namespace SydeVia.Wattle3.StateSnapshots.Common.Serializers
{
	/// <summary>
	/// Базовое событие, модифицирующее слепок состояния.
	/// </summary>
	/// <typeparam name="TViewIdentity">Тип идентификатора слепка.</typeparam>
	public abstract class BaseStateSnapshotEvent<TViewIdentity>
		: BaseChainObjectWithRevision<long, long>,
			IStateSnapshotEvent
		where TViewIdentity: IEquatable<TViewIdentity>
	{
		/// <summary>
		/// Derived events pass revision before key here, while the base takes them by name, so
		/// their order cannot be swapped by mistake.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected BaseStateSnapshotEvent(
			long revision,
			long key,
			TViewIdentity viewIdentity)
				: base(
					key: key,
					revision: revision)
		{
			// The snapshot identity is fixed at construction; equality on it comes from
			// IEquatable, without boxing for value types.
			ViewIdentity = viewIdentity;
		}
		
		/// <summary>
		/// Идентификатор слепка состояния. 
		/// </summary>
		public TViewIdentity ViewIdentity { get; }
		
		/// <summary>
		/// Проверяет, истекло ли время жизни события.
		/// </summary>
		/// <param name="now">Моментальный снимок текущих даты-времени.</param>
		/// <returns>Признак истечения времени жизни.</returns>
		public abstract bool IsExpired(DateTimeOffset now);
	}
}
