using System;
using SydeVia.Wattle3.Json.Extensions;
using SydeVia.Wattle3.Json.ValueData;

namespace SydeVia.Wattle3.StateSnapshots.Common;

/// <summary>
/// Statistics for one iteration of creating latest snapshots, serialized through the nested value
/// data type.
/// </summary>
public class SnapshotsStatCreateNewLast
{
	public int IterationNumber { get; set; }

	public int SnapshotsCount { get; set; }

	public TimeSpan Timeout { get; set; }

	/// <summary>
	/// Количество событий в сохранённом снимке (вызван снимок на очистку - 1).
	/// </summary>
	public int EventsCount { get; set; } 
	
	/// <summary>
	///     Value data.
	/// </summary>
	[ValueData(typeof(SnapshotsStatCreateNewLast))]
	[JsonTypeIdEx("SnapshotsStatCreateNewLast")]
	public sealed class ValueDataSnapshotsStatCreateNewLast : TypedValueData<SnapshotsStatCreateNewLast>
	{
		/// <summary>
		/// Registration runs in the static constructor, so it happens only once this type is first
		/// touched.
		/// </summary>
		static ValueDataSnapshotsStatCreateNewLast()
		{
			JsonConverterCustomEx<BaseValueData, UnknownValueData>.AddType(
				typeof(ValueDataSnapshotsStatCreateNewLast));
		}

		/// <summary>
		///     Initializes new instance.
		/// </summary>
		/// <param name="data">The data.</param>
		public ValueDataSnapshotsStatCreateNewLast(SnapshotsStatCreateNewLast data)
			: base("SnapshotsStatCreateNewLast", data)
		{
		}
	}
}
