using SydeVia.Wattle3.RawDocuments;

namespace SydeVia.Wattle3.StateSnapshots.Common;

/// <summary>
/// Holds both the binary snapshot and a readable rendering of the same data.
/// </summary>
public class StateSnapshotData
{
	/// <summary>
	/// Бинарные данные снимка.
	/// </summary>
	public FastBytes Data;
	
	/// <summary>
	/// Человекочитабельная форма данных снимка.
	/// </summary>
	public FastBytes View;
}
