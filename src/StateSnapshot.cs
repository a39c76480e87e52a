using System.ComponentModel;

namespace SydeVia.Wattle3.StateSnapshots.Common;

/// <summary>
/// Снимок состояния
/// </summary>
[Description("Снимок состояния")]
public class StateSnapshot
{
	/// <summary>
	/// Описание снимка
	/// </summary>
	[Description("Описание снимка")]
	public StateSnapshotDescription Description;
	
	/// <summary>
	/// Данные снимка
	/// </summary>
	[Description("Данные снимка")]
	public byte[] Data;
}
