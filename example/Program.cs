using System;
using System.Collections.Generic;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers;

namespace SydeVia.Wattle3.StateSnapshots.Example
{
    /// <summary>
    /// Пример вызывающей стороны: пишет события и снимки и читает их обратно.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            RunClassic();
        }

        private static void RunClassic()
        {
            var serializer = new OrderSnapshotsSerializer();
            var orderId = new Guid("0C7D9E51-3B2A-4F16-8E4D-1A2B3C4D5E6F");
            var created = new DateTimeOffset(2026, 12, 1, 10, 30, 0, TimeSpan.Zero);
            IStateSnapshotEvent[] events =
            {
                new StateSnapshotEventAsState<Guid, OrderState>(1, 100, orderId,
                    new OrderState { CreatedAt = created, Amount = 2500, Quantity = 300, Status = OrderStatus.Paid }),
                new StateSnapshotEventAsDelete<Guid>(2, 100, orderId, created.AddDays(30))
            };

            Console.WriteLine("== Classic serializer ==");
            foreach (var @event in events)
            {
                var bytes = serializer.WriteEvent(@event);
                Console.WriteLine($"event written, {bytes.Length} bytes, read back: {serializer.ReadEvent(bytes.GetLazyBytes())}");
            }

            var snapshot = serializer.Write(events, new StateSnapshotViewHeader(7, 3, created, created.AddHours(1)));
            Console.WriteLine($"snapshot: data {snapshot.Data.Length} bytes, view {snapshot.View.Length} bytes");
            foreach (var @event in serializer.Read(snapshot.Data.GetLazyBytes()))
            {
                Console.WriteLine($"data event: {@event}");
            }

            serializer.Read(snapshot.View.GetLazyBytes(), out var viewEvents, out var header);
            foreach (var @event in viewEvents)
            {
                Console.WriteLine($"view event: {@event}");
            }

            Console.WriteLine($"view header: id {header.Id}, version {header.Version}, created {header.CreateDate:O}, " +
                $"modified {header.ModificationDate:O}, count {header.Count}, compressor {(StateSnapshotCompressorType)header.Compressor}");

            var dataHeader = HeplersStateSnapshotsSerializer.ReadStateSnapshotsRawDataHeader(snapshot.Data.GetLazyBytes());
            var viewHeader = HeplersStateSnapshotsSerializer.ReadStateSnapshotsRawViewHeader(snapshot.View.GetLazyBytes());
            Console.WriteLine($"data header: schema {dataHeader.SchemaId}, format {WellknownFormatVersions.GetDisplayName(dataHeader.FormatVersion)}");
            Console.WriteLine($"view header: schema {viewHeader.SchemaId}, format {WellknownFormatVersions.GetDisplayName(viewHeader.FormatVersion)}");
        }
    }
}
