/*
 * Holds cumulative compression statistics: an iteration counter, a peak event count, a name string
 * and a list of per-task statistics. The list is guarded by locking on the list itself. A nested
 * wrapper registers the type for JSON value-data serialization.
 */
using System.Collections.Generic;
using SydeVia.Wattle3.Json.Extensions;
using SydeVia.Wattle3.Json.ValueData;

namespace SydeVia.Wattle3.StateSnapshots.Common
{
	public class SnapshotsStatCompressCumulative
	{
		public int CompressIteration;
		
		public long MaxCountEventsInSnapshotModification;

		public List<SnapshotsStatCompressTask> CompressStatistic;

		public readonly string CompressTaskFormer;
		
		/// <summary>
		/// The parameterless and single-argument constructors both start with an empty list, an
		/// empty string and a zero count.
		/// </summary>
		public SnapshotsStatCompressCumulative() : this(0, new (), string.Empty, 0)
		{
			
		}
		
		public SnapshotsStatCompressCumulative(int compressIteration)
			: this(compressIteration, new (), string.Empty, 0)
		{
			
		}

		public SnapshotsStatCompressCumulative(int compressIteration, List<SnapshotsStatCompressTask> compressStatistic, string compressTaskFormer, long maxCountEventsInSnapshotModification)
		{
			CompressIteration = compressIteration;
			CompressStatistic = compressStatistic;
			CompressTaskFormer = compressTaskFormer;
			MaxCountEventsInSnapshotModification = maxCountEventsInSnapshotModification;
		}

		/// <summary>
		/// The lock is on the same list object AddCompressStatistic locks, so the copy is never
		/// taken in the middle of an Add. The clone gets its own list, so statistics added later to
		/// either instance do not show up in the other.
		/// </summary>
		public SnapshotsStatCompressCumulative Clone()
		{
			lock (CompressStatistic)
			{
				return new SnapshotsStatCompressCumulative(CompressIteration, new (CompressStatistic), CompressTaskFormer, MaxCountEventsInSnapshotModification);
			}
		}
		
		/// <summary>
		/// Добавить статистику применения задачи сжатия
		/// </summary>
		public void AddCompressStatistic(SnapshotsStatCompressTask statistic)
		{
			lock (CompressStatistic)
			{
				CompressStatistic.Add(statistic);
			}
		}

		/// <summary>
		///     Value data.
		/// </summary>
		[ValueData(typeof(SnapshotsStatCompressCumulative))]
		[JsonTypeIdEx("SnapshotsStatCompressCumulative")]
		public sealed class ValueDataSnapshotsStatCompressCumulative : TypedValueData<SnapshotsStatCompressCumulative>
		{
			/// <summary>
			/// Runs once, before the wrapper is first used, and hands its type to
			/// JsonConverterCustomEx under the id given in JsonTypeIdEx.
			/// </summary>
			static ValueDataSnapshotsStatCompressCumulative()
			{
				JsonConverterCustomEx<BaseValueData, UnknownValueData>.AddType(
					typeof(ValueDataSnapshotsStatCompressCumulative));
			}

			/// <summary>
			///     Initializes new instance.
			/// </summary>
			/// <param name="data">The data.</param>
			public ValueDataSnapshotsStatCompressCumulative(SnapshotsStatCompressCumulative data)
				: base("SnapshotsStatCompressCumulative", data)
			{
			}
		}
	}
}
