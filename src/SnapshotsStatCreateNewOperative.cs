using System;
using SydeVia.Wattle3.Json.Extensions;
using SydeVia.Wattle3.Json.ValueData;

namespace SydeVia.Wattle3.StateSnapshots.Common;

/// <summary>
/// Statistics for one iteration of creating operative snapshots, including commits that were
/// refused.
/// </summary>
public class SnapshotsStatCreateNewOperative
{
	public int IterationNumber { get; set; }

	public int SnapshotsForSaveCount { get; set; }

	public TimeSpan IterationLength { get; set; }

	/// <summary>
	/// Количество событий в сохранённом снимке (вызван снимок на очистку - 1).
	/// </summary>
	public int EventsCount { get; set; } 
	
	/// <summary>
	/// Количество отказанных комитов.
	/// </summary>
	public int CountFailCommits { get; set; }
	
	/// <summary>
	///     Value data.
	/// </summary>
	[ValueData(typeof(SnapshotsStatCreateNewOperative))]
	[JsonTypeIdEx("SnapshotsStatCreateNewOperative")]
	public sealed class ValueDataSnapshotsStatCreateNewOperative : TypedValueData<SnapshotsStatCreateNewOperative>
	{
		/// <summary>
		/// Registers this wrapper with the JSON converter before the first instance is used, so the
		/// type id can be read back.
		/// </summary>
		static ValueDataSnapshotsStatCreateNewOperative()
		{
			JsonConverterCustomEx<BaseValueData, UnknownValueData>.AddType(
			typeof(ValueDataSnapshotsStatCreateNewOperative));
		}

		/// <summary>
		///     Initializes new instance.
		/// </summary>
		/// <param name="data">The data.</param>
		public ValueDataSnapshotsStatCreateNewOperative(
			SnapshotsStatCreateNewOperative data)
			: base("SnapshotsStatCreateNewOperative", data)
		{
		}
	}
}
