/*
 * Checks the shared snapshot helpers in isolation: truncation of dates to ten-millisecond steps
 * clamped to the SQL Server datetime range, equality of snapshot descriptions built on that
 * truncation, display-name lookup for well-known ids, cloning of cumulative compression
 * statistics, and JSON round trips of value data selected by type id. Most date cases share the
 * Noon instant, whose sub-millisecond ticks make the truncation visible.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Newtonsoft.Json;
using SydeVia.Wattle3.Json.Extensions;
using SydeVia.Wattle3.Json.ValueData;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers;
using Xunit;

namespace SydeVia.Wattle3.StateSnapshots.Common.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Carries 123 ms plus 4567 ticks (0.4567 ms), so its fraction is 123.4567 ms and
        /// truncation to ten-millisecond steps gives 120 ms, as the expectations below use; the +3
        /// hour offset lets the tests check that the offset is kept.
        /// </summary>
        private static readonly DateTimeOffset Noon = new DateTimeOffset(2026, 12, 14, 12, 0, 0, 123, TimeSpan.FromHours(3)).AddTicks(4567);

        [Fact]
        public void LessPrecision_TruncatesToTenMilliseconds_AndClampsToTheSqlRange()
        {
            // DateTime truncation drops everything below the ten-millisecond step: 123.4567 ms
            // becomes 120 ms, while the other wall-clock fields are unchanged.
            Assert.Equal(new DateTime(2026, 12, 14, 12, 0, 0, 120), Noon.DateTime.LessPrecisionDateTime());
            // A value earlier than SqlDateTime.MinValue is raised to that minimum rather than
            // rejected, and DateTime.MaxValue is lowered to SqlDateTime.MaxValue.
            Assert.Equal(SqlDateTime.MinValue.Value, new DateTime(1700, 1, 1).LessPrecisionDateTime());
            Assert.Equal(SqlDateTime.MaxValue.Value, DateTime.MaxValue.LessPrecisionDateTime());

            var truncated = Noon.LessPrecisionDateTimeOffset();
            // The offset variant truncates the local wall-clock time and keeps the +3 hour offset;
            // comparing the DateTime and Offset pair avoids DateTimeOffset equality, which would
            // compare only the instant.
            Assert.Equal((new DateTime(2026, 12, 14, 12, 0, 0, 120), TimeSpan.FromHours(3)), (truncated.DateTime, truncated.Offset));
            // When clamping, the result takes a zero offset even though the input had +5 hours.
            Assert.Equal(new DateTimeOffset(SqlDateTime.MinValue.Value, TimeSpan.Zero),
                new DateTimeOffset(1700, 1, 1, 0, 0, 0, TimeSpan.FromHours(5)).LessPrecisionDateTimeOffset());
            Assert.Equal(new DateTimeOffset(SqlDateTime.MaxValue.Value, TimeSpan.Zero), DateTimeOffset.MaxValue.LessPrecisionDateTimeOffset());
        }

        [Fact]
        public void EqualsLessPrecision_ComparesTenMillisecondSteps()
        {
            // Noon minus 3 ms sits at 120.4567 ms, just inside the 120 ms step, so adding 9 ms
            // stays in the step and adding 10 ms leaves it.
            var step = Noon.AddMilliseconds(-3);

            Assert.True(step.EqualsLessPrecision(step.AddMilliseconds(9)));
            // Moving to another offset keeps the instant, and the comparison treats the two as
            // equal, so offsets do not take part in it.
            Assert.True(step.EqualsLessPrecision(step.ToOffset(TimeSpan.FromHours(-5))));
            // 129.4567 ms and 130.4567 ms lie in different steps although they are only 1 ms
            // apart, so the comparison uses step boundaries rather than a tolerance.
            Assert.False(step.AddMilliseconds(9).EqualsLessPrecision(step.AddMilliseconds(10)));
        }

        [Fact]
        public void StateSnapshotDescription_EqualsWithinATenMillisecondStep_AndInAnyOffset()
        {
            var description = new StateSnapshotDescription(1, 2, Noon);
            // Same two ids and the same instant at another offset, plus 5 ms: 128.4567 ms still
            // falls in the 120 ms step, so the descriptions count as equal.
            var sameInstant = new StateSnapshotDescription(1, 2, Noon.ToOffset(TimeSpan.FromHours(-5)).AddMilliseconds(5));

            Assert.True(description.Equals(sameInstant));
            Assert.True(description.Equals((object)sameInstant));
            // Equal descriptions hash alike here, although their raw dates differ by 5 ms and
            // their offsets by 8 hours.
            Assert.Equal(description.GetHashCode(), sameInstant.GetHashCode());
            // Adding 10 ms moves Noon to 133.4567 ms, in the 130 ms step, so the dates differ; the
            // next two cases change one id each.
            Assert.False(description.Equals(new StateSnapshotDescription(1, 2, Noon.AddMilliseconds(10))));
            Assert.False(description.Equals(new StateSnapshotDescription(9, 2, Noon)));
            Assert.False(description.Equals(new StateSnapshotDescription(1, 9, Noon)));
            Assert.False(description.Equals(null));
        }

        [Fact]
        public void DisplayNames_GiveTheDescriptionOfAKnownId_AndTheIdTextOtherwise()
        {
            // A fresh Guid is not among the well-known ids, so the lookups fall back to its text.
            var unknown = Guid.NewGuid();

            Assert.Equal("Поля состояния сохраняются как TLV данные (оптимизация LEB128)", WellknownFormatVersions.GetDisplayName(WellknownFormatVersions.Tlv2));
            // An unknown format version number comes back as its decimal text.
            Assert.Equal("7", WellknownFormatVersions.GetDisplayName(7));
            Assert.Equal("Снимок состояний объектов", WellknownStateSnapshotDomainObjects.GetDisplayName(WellknownStateSnapshotDomainObjects.StateSnapshot));
            Assert.Equal(unknown.ToString(), WellknownStateSnapshotDomainObjects.GetDisplayName(unknown));
            Assert.Equal("Дата изменения", WellknownStateSnapshotDomainObjectFields.GetDisplayName(WellknownStateSnapshotDomainObjectFields.StateSnapshot.ModificationDate));
            // Fields shared by all domain objects are looked up through the same method as the
            // domain-specific ones.
            Assert.Equal("ID объекта", WellknownStateSnapshotDomainObjectFields.GetDisplayName(WellknownStateSnapshotDomainObjectFields.CommonFields.Identity));
            Assert.Equal(unknown.ToString(), WellknownStateSnapshotDomainObjectFields.GetDisplayName(unknown));
        }

        [Fact]
        public void CompressCumulative_CloneNoLongerFollowsTheOriginalList()
        {
            // Starts at iteration 3 with an empty list that AddCompressStatistic fills; task 1 is
            // added before cloning, so both copies hold it.
            var original = new SnapshotsStatCompressCumulative(3, new List<SnapshotsStatCompressTask>(), "former", 40);
            original.AddCompressStatistic(new SnapshotsStatCompressTask { TaskNumber = 1 });

            var clone = original.Clone();
            // After cloning, each side gets its own addition; if the clone shared the original's
            // list, both would end up with tasks 1, 2 and 3.
            original.AddCompressStatistic(new SnapshotsStatCompressTask { TaskNumber = 2 });
            clone.AddCompressStatistic(new SnapshotsStatCompressTask { TaskNumber = 3 });

            // The scalar settings are carried over to the clone unchanged.
            Assert.Equal((3, "former", 40L), (clone.CompressIteration, clone.CompressTaskFormer, clone.MaxCountEventsInSnapshotModification));
            Assert.Equal(new[] { 1, 3 }, clone.CompressStatistic.ConvertAll(t => t.TaskNumber));
            Assert.Equal(new[] { 1, 2 }, original.CompressStatistic.ConvertAll(t => t.TaskNumber));
        }

        [Fact]
        public void ValueData_RoundTripsThroughJsonByTypeId_AndAnUnregisteredIdReadsAsUnknown()
        {
            // The converter picks the concrete BaseValueData type from the TypeId property and
            // falls back to UnknownValueData for ids it has no type for.
            var converter = new JsonConverterCustomEx<BaseValueData, UnknownValueData>();
            var value = new SnapshotsStatCreateNewLast.ValueDataSnapshotsStatCreateNewLast(
                new SnapshotsStatCreateNewLast { IterationNumber = 3, SnapshotsCount = 10, Timeout = TimeSpan.FromSeconds(5), EventsCount = 7 });

            // Serializing and reading back through the same converter yields the nested value-data
            // type again, not just the base type.
            var read = Assert.IsType<SnapshotsStatCreateNewLast.ValueDataSnapshotsStatCreateNewLast>(
                JsonConvert.DeserializeObject<BaseValueData>(JsonConvert.SerializeObject(value, converter), converter));

            Assert.Equal("SnapshotsStatCreateNewLast", read.TypeId);
            Assert.Equal((3, 10, TimeSpan.FromSeconds(5), 7), (read.Data.IterationNumber, read.Data.SnapshotsCount, read.Data.Timeout, read.Data.EventsCount));

            // An unregistered id still deserializes, as UnknownValueData that keeps the id text.
            var unknown = Assert.IsType<UnknownValueData>(
                JsonConvert.DeserializeObject<BaseValueData>("{\"TypeId\":\"Nobody\",\"Data\":{\"X\":1}}", converter));
            Assert.Equal("Nobody", unknown.TypeId);
        }
    }
}
