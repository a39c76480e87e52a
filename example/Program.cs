/*
 * Drives both serializers end to end on fixed sample data and prints the results. RunClassic
 * writes order events one by one and then as a snapshot split into Data and View byte parts. It
 * reads each part back, then reads the raw headers of both parts. RunSlim does the same for parcel
 * events through a batch and a snapshot, then merges events in memory with Collect to show which
 * fields survive. Print relies on each event's ToString for its output.
 */
using System;
using System.Collections.Generic;
using SydeVia.Wattle3.ObjectsChains.Slim;
using SydeVia.Wattle3.StateSnapshots.Common.Serializers;
using SydeVia.Wattle3.StateSnapshots.Common.SlimSerializers;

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
            RunSlim();
        }

        private static void RunClassic()
        {
            // The default constructor picks BZip2 and, since no schema id is passed,
            // OrderSchemaId.
            var serializer = new OrderSnapshotsSerializer();
            var orderId = new Guid("0C7D9E51-3B2A-4F16-8E4D-1A2B3C4D5E6F");
            var created = new DateTimeOffset(2026, 12, 1, 10, 30, 0, TimeSpan.Zero);
            // A state event is followed by a delete event for the same order, and the delete
            // carries a date 30 days after created.
            IStateSnapshotEvent[] events =
            {
                new StateSnapshotEventAsState<Guid, OrderState>(1, 100, orderId,
                    new OrderState { CreatedAt = created, Amount = 2500, Quantity = 300, Status = OrderStatus.Paid }),
                new StateSnapshotEventAsDelete<Guid>(2, 100, orderId, created.AddDays(30))
            };

            Console.WriteLine("== Classic serializer ==");
            foreach (var @event in events)
            {
                // Each event is written on its own and at once read back from a lazy view of the
                // same bytes, so a mismatch between write and read shows up per event.
                var bytes = serializer.WriteEvent(@event);
                Console.WriteLine($"event written, {bytes.Length} bytes, read back: {serializer.ReadEvent(bytes.GetLazyBytes())}");
            }

            var snapshot = serializer.Write(events, new StateSnapshotViewHeader(7, 3, created, created.AddHours(1)));
            Console.WriteLine($"snapshot: data {snapshot.Data.Length} bytes, view {snapshot.View.Length} bytes");
            Print("data event", serializer.Read(snapshot.Data.GetLazyBytes()));
            // Unlike reading the Data part, reading the View part also hands back its header.
            serializer.Read(snapshot.View.GetLazyBytes(), out var viewEvents, out var header);
            Print("view event", viewEvents);

            Console.WriteLine($"view header: id {header.Id}, version {header.Version}, created {header.CreateDate:O}, " +
                $"modified {header.ModificationDate:O}, count {header.Count}, compressor {(StateSnapshotCompressorType)header.Compressor}");

            // These helpers read only the leading header of each part, not the events, to show the
            // schema id and a display name for the format version.
            var dataHeader = HeplersStateSnapshotsSerializer.ReadStateSnapshotsRawDataHeader(snapshot.Data.GetLazyBytes());
            var viewHeader = HeplersStateSnapshotsSerializer.ReadStateSnapshotsRawViewHeader(snapshot.View.GetLazyBytes());
            Console.WriteLine($"data header: schema {dataHeader.SchemaId}, format {WellknownFormatVersions.GetDisplayName(dataHeader.FormatVersion)}");
            Console.WriteLine($"view header: schema {viewHeader.SchemaId}, format {WellknownFormatVersions.GetDisplayName(viewHeader.FormatVersion)}");
        }

        private static void RunSlim()
        {
            var serializer = new ParcelSnapshotsSerializer();
            var parcelId = new Guid("4A8B2C6D-1E3F-4051-9263-7A8B9C0D1E2F");
            var sender = new Guid("11111111-2222-3333-4444-555555555555");
            var expires = new DateTimeOffset(2027, 1, 15, 0, 0, 0, TimeSpan.Zero);
            // Every field revision in a parcel comes from the revision argument. Address holds a
            // live value, while Weight is built as a deletion that expires at expires.
            ParcelState NewParcel(string label, ulong revision) => new ParcelState
            {
                Label = label,
                Sender = sender,
                Kind = ParcelKind.Box,
                Address = SlimChainObjectFieldWithRevision<ulong, string>.NewValue(revision, "Lenina 1"),
                Weight = SlimChainObjectFieldWithRevision<ulong, long>.NewDeleted(revision, expires)
            };

            ISlimStateSnapshotEvent<Guid, long, ulong>[] events =
            {
                new SlimStateSnapshotEventAsState<Guid, ParcelState, long, ulong>(3, 200, parcelId, NewParcel("parcel", 3), 1),
                new SlimStateSnapshotEventAsDelete<Guid, long, ulong>(4, 201, parcelId, expires)
            };

            Console.WriteLine("== Slim serializer ==");
            // All events go into one batch, and only the batch's header is read to print the
            // schema id.
            var batch = serializer.WriteEvents(events);
            Console.WriteLine($"events batch: {batch.Length} bytes, schema {HeplersStateSnapshotsSerializer.ReadStateSnapshotEventsHeader(batch.GetLazyBytes()).SchemaId}");
            Print("batch event", serializer.ReadEvents(batch.GetLazyBytes()));

            var snapshot = serializer.Write(events, new SlimStateSnapshotViewHeader<long, long>(8, 4, expires, expires.AddDays(1)));
            Print("data event", serializer.Read(snapshot.Data.GetLazyBytes()));
            serializer.Read(snapshot.View.GetLazyBytes(), out var viewEvents, out var header);
            Print("view event", viewEvents);

            Console.WriteLine($"view header: id {header.Id}, version {header.Version}, created {header.CreateDate:O}, " +
                $"modified {header.ModificationDate:O}, compressor {(StateSnapshotCompressorType)header.Compressor}");

            // Merge: an older state event collects a newer state event, then a newer delete.
            var older = new SlimStateSnapshotEventAsState<Guid, ParcelState, long, ulong>(3, 200, parcelId, NewParcel("parcel", 3), 1);
            // Address is cleared on the newer state, so ParcelState.IsNewer finds no candidate
            // there and the older Address@3 can only be kept. Weight@5 outranks Weight@3. The
            // label is taken only if the newer event's revision reaches CollectFields as the
            // higher one.
            var newerState = NewParcel("parcel, relabelled", 5);
            newerState.Address = null;
            older.Collect(new SlimStateSnapshotEventAsState<Guid, ParcelState, long, ulong>(5, 200, parcelId, newerState, 2));
            Console.WriteLine($"after newer state: {older.State} , cut-off {older.CutoffRevision}");
            // The printed State and CutoffRevision show what the delete event left of the merged
            // state.
            older.Collect(new SlimStateSnapshotEventAsDelete<Guid, long, ulong>(4, 200, parcelId, expires));
            Console.WriteLine($"after newer delete: {older.State} , cut-off {older.CutoffRevision}");
        }

        /// <summary>
        /// Takes IEnumerable&lt;object&gt; so that event sequences from either serializer can be
        /// passed.
        /// </summary>
        private static void Print(string label, IEnumerable<object> events)
        {
            foreach (var @event in events)
            {
                Console.WriteLine($"{label}: {@event}");
            }
        }
    }
}
