using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Infrastructures.Interfaces;
using SydeVia.Wattle3.Utils;

namespace SydeVia.Wattle3.StateSnapshots.Common;

/// <summary>
/// Контекст сессии для записи.
/// </summary>
public class DefaultWriteSession : IWriteSession
{
	/// <summary>
	/// Created on first use, so a session that never tags anything allocates nothing.
	/// </summary>
	private Dictionary<object, object> m_tags;

	/// <summary>
	/// Теги.
	/// </summary>
	public Dictionary<object, object> Tags
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get
		{
			if (m_tags == null)
			{
				m_tags = new Dictionary<object, object>();
			}

			return m_tags;
		}
	}

	/// <summary>
	///     Dispose for managed and unmanaged resources.
	/// </summary>
	public virtual void Dispose()
	{
		// Suppressing finalization after an explicit dispose keeps the finalizer from running a
		// second pass.
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	///     Dispose for unmanaged resources.
	/// </summary>
	~DefaultWriteSession()
	{
		Dispose(false);
	}

	/// <summary>
	///     Dispose for managed and unmanaged resources.
	/// </summary>
	/// <param name="disposing">
	///     Value indicates change call from method Dispose.
	/// </param>
	protected virtual void Dispose(bool disposing)
	{
		try
		{
			// The field is cleared before the loop, so a second dispose or a dispose raised from a
			// tag finds nothing left to release.
			var tags = m_tags;
			m_tags = null;
			if (tags != null)
			{
				// ReSharper disable once InconsistentlySynchronizedField
				foreach (var tag in tags)
				{
					(tag.Value as IDisposable).SilentDispose();
				}
			}
		}
		catch { }
	}
}
