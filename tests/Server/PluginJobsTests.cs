/*
 * Runs the plugin module end to end against an in-process engine and a SQL Server database created
 * fresh for each host. RunningPlugin builds the units, cameras and role, deploys the schema,
 * starts the plugin and blocks until a raised plate shows up in the plate table. It then offers
 * helpers that record metadata, raise plate events, run custom report queries and read rows
 * straight from the database. IndexedPlugin waits for the recorded metadata to be indexed and adds
 * twelve plates, and every PluginJobsTests fact shares that one host, so those facts read common
 * state. RoleChangeTests and SnapshotTests build their own hosts because they change the
 * configuration or record more data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using ForensicSearchCommon;
using ForensicSearchCommon.Filters;
using ForensicSearchServer;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Events;
using Genetec.Sdk.Queries;
using Telvonex.ApplicationTracking;
using Telvonex.OptimizerCommon.Util;
using Xunit;

namespace Tests.Server
{
    // Does the host's part the way examples/ServerHost does: the stand-in engine with the role and
    // its cameras, the real PluginModule on its own database of the SQL Server stand-in.
    public sealed class RunningPlugin : IDisposable
    {
        /// <summary>
        /// The first two cameras belong to the first unit and the third to the other unit, so index
        /// 2 is the camera whose plates the tests expect not to be stored.
        /// </summary>
        public static readonly Guid[] CameraGuids =
        {
            new Guid("ca000000-0000-0000-0000-000000000001"), new Guid("ca000000-0000-0000-0000-000000000002"), new Guid("ca000000-0000-0000-0000-000000000003"),
        };

        /// <summary>
        /// Frames, plates and query ranges are all placed relative to this time.
        /// </summary>
        public static readonly DateTime RecordingStart = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

        private static readonly Guid RoleGuid = new Guid("5a1e0000-0000-0000-0000-000000000001");

        /// <summary>
        /// Each host gets a catalog named after a fresh GUID, so hosts never share tables; the port
        /// comes from SQLSERVER_PORT, or 14330 when it is unset.
        /// </summary>
        public readonly string ConnectionString =
            $"Data Source=127.0.0.1,{Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "14330"};Initial Catalog=Jobs{Guid.NewGuid():N};User Id=sa;Password=standin";

        public readonly Engine Engine = new Engine();
        public readonly PluginModule Plugin = new PluginModule();
        public readonly Role Role;

        /// <summary>
        /// beforeStart runs after the schema is deployed and before Initialize, so a test can
        /// change the database the plugin meets at start, as RoleChangeTests does by dropping a
        /// table.
        /// </summary>
        public RunningPlugin(Action<RunningPlugin> beforeStart = null)
        {
            new RegistryService("SOFTWARE\\Telvonex Communications\\TELVONEX Security Center Plugins").WriteBool("UsageDataCollection", true);
            var unit = Engine.AddEntity(new VideoUnit(Guid.NewGuid(), "Unit 1", "Telvonex"));
            var otherUnit = Engine.AddEntity(new VideoUnit(Guid.NewGuid(), "Unit 2", "Other maker"));
            for (int i = 0; i < CameraGuids.Length; i++)
                Engine.AddEntity(new Camera(CameraGuids[i], $"Camera {i + 1}", i < 2 ? unit.Guid : otherUnit.Guid));
            // Role.SpecificConfiguration holds the configuration the plugin starts from, and Saved
            // reads the same property back later.
            Role = Engine.AddEntity(new Role(RoleGuid, "Forensic Search")
            {
                SpecificConfiguration = SerializationHelper.SerializeToString(new PluginConfig { CameraList = new List<Guid>(CameraGuids) }),
            });
            // Only camera 1 has recordings when the plugin starts, each frame carrying the gray
            // JPEG from Frame.
            Record(CameraGuids[0], TimeSpan.Zero, Frame());

            ((SystemConfiguration)Engine.GetEntity(SystemConfiguration.SystemConfigurationGuid)).CustomEventService.Add(new CustomEvent(100, "ALPV.Lost", EntityType.Camera));
            // The schema has to exist before Initialize, and every Rows query below depends on
            // these tables.
            Plugin.DatabaseManager.Deploy(ConnectionString);
            beforeStart?.Invoke(this);
            Plugin.Initialize(Engine, RoleGuid);
            Plugin.Start();
            // The managers start some seconds after the role says it is running: wait for a stored plate.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            // A plate raised before the managers run is not stored, so one is raised before the
            // loop and again on every 200 ms retry; the loop ends when any plate row exists or
            // after 60 seconds, without failing on timeout.
            RaisePlate(CameraGuids[0], "START", RecordingStart);
            while (!Rows("SELECT LicensePlate FROM LicensePlateObjectModel").Any() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(200);
                RaisePlate(CameraGuids[0], "START", RecordingStart);
            }
        }

        // The camera records metadata.xml, later by the given time, with this image in each frame.
        public void Record(Guid cameraGuid, TimeSpan later, byte[] image)
        {
            var camera = (Camera)Engine.GetEntity(cameraGuid);
            foreach (var packet in XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "metadata.xml")).Root.Elements())
            {
                // Each packet is stamped with the UtcTime of its first Frame element plus the
                // offset, so an offset of ten minutes puts a frame recorded at RecordingStart at
                // RecordingStart plus ten minutes.
                var time = DateTime.Parse(packet.Descendants().First(e => e.Name.LocalName == "Frame").Attribute("UtcTime").Value).ToUniversalTime() + later;
                camera.AddMetadata(time, packet.ToString());
                // A null image adds frames that carry no picture, which SnapshotTests uses.
                camera.AddFrame(time, image);
            }
        }

        /// <summary>
        /// The configuration is deserialized on every read, so each access returns a new object,
        /// and edits reach the role only when written back through UpdateFromDirectory.
        /// </summary>
        public PluginConfig Saved => SerializationHelper.DeserializeFromString<PluginConfig>(Role.SpecificConfiguration);

        public void RaisePlate(Guid camera, string plate, DateTime captured)
        {
            // Id 100 is the custom event registered for cameras in the constructor; the message
            // carries the plate and its capture time in Unix milliseconds, while the event time is
            // the moment of raising.
            Engine.RaiseEvent(new CustomEventInstance(camera, 100, $"text : {plate}, capture_timestamp : {new DateTimeOffset(captured).ToUnixTimeMilliseconds()}", DateTime.UtcNow));
        }

        /// <summary>
        /// Runs a custom report synchronously over all three cameras for one hour from `from`.
        /// </summary>
        public QueryCompletedEventArgs Query<T>(Guid report, T filter, DateTime from, Action<CustomQuery> prepare = null)
        {
            var query = (CustomQuery)Engine.ReportManager.CreateReportQuery(ReportType.Custom);
            query.CustomReportId = report;
            query.QueryEntities.AddRange(CameraGuids);
            // A string filter is passed on unchanged, which lets tests send text that is not a
            // valid filter; any other value is serialized.
            query.FilterData = filter as string ?? SerializationHelper.SerializeToString(filter);
            query.TimeRange = new Genetec.Sdk.Queries.TimeRange(from, TimeSpan.FromHours(1));
            // prepare runs after every other setting, so it can override them, for example by
            // setting FilterData to null.
            prepare?.Invoke(query);
            return query.EndQuery(query.BeginQuery(null, null));
        }

        /// <summary>
        /// Opens a new connection on each call and returns every row as an array of its values in
        /// column order.
        /// </summary>
        public List<object[]> Rows(string sql)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                var rows = new List<object[]>();
                using (var reader = new SqlCommand(sql, connection).ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }

                return rows;
            }
        }

        public void Dispose() => Plugin.Dispose();

        /// <summary>
        /// Builds a valid 320x240 gray JPEG, which the snapshot assertions decode.
        /// </summary>
        private static byte[] Frame()
        {
            using (var bitmap = new Bitmap(320, 240))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.Gray);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }

    // Jobs 1-6 and 8 share one running role whose recorded metadata is indexed once.
    public sealed class IndexedPlugin : IDisposable
    {
        public readonly RunningPlugin Host = new RunningPlugin();

        /// <summary>
        /// Waits until a camera's LastReadTimestamp is at least three seconds past RecordingStart,
        /// as a sign the recording has been read; after 60 seconds it carries on without failing.
        /// </summary>
        public IndexedPlugin()
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!Host.Rows("SELECT LastReadTimestamp FROM CameraDataObjectModel").Any(r => (DateTime)r[0] >= RunningPlugin.RecordingStart.AddSeconds(3)) && DateTime.UtcNow < deadline)
                Thread.Sleep(200);
            // Adds plates ABC000 to ABC011 on camera 1, one minute apart from RecordingStart; the
            // plate tests count on these values.
            for (int i = 0; i < 12; i++)
                Host.RaisePlate(RunningPlugin.CameraGuids[0], $"ABC{i:D3}", RunningPlugin.RecordingStart.AddMinutes(i));
        }

        public void Dispose() => Host.Dispose();
    }

    public class PluginJobsTests : IClassFixture<IndexedPlugin>
    {
        private readonly RunningPlugin host;
        /// <summary>
        /// Starting a minute early makes the one-hour query range cover the recorded frames and all
        /// twelve plates at minutes 0 to 11.
        /// </summary>
        private readonly DateTime before = RunningPlugin.RecordingStart.AddMinutes(-1);

        public PluginJobsTests(IndexedPlugin fixture)
        {
            host = fixture.Host;
        }

        [Fact]
        public void IndexingStoresTheRecordedObjectsWithTheirColour()
        {
            // Indexing metadata.xml yields two objects, ids 1 and 2; the second has colour value
            // 5, and the two differ in type.
            var objects = host.Rows("SELECT ObjectId, MainObjectType, PrimaryColor FROM VideoObjectModel ORDER BY ObjectId");

            Assert.Equal(new[] { 1L, 2L }, objects.Select(o => Convert.ToInt64(o[0])));
            Assert.Equal(5, Convert.ToInt32(objects[1][2]));
            Assert.NotEqual(objects[0][1], objects[1][1]);
        }

        [Fact]
        public void ForensicReportReturnsTheBlueCarWithItsSnapshot()
        {
            // Exactly one recorded object matches a blue car, and its row must carry snapshot
            // bytes that decode as an image.
            var result = host.Query(Globals.ForensicSearchReportGuid, new ForensicSearchReportFilter { IsCar = true, VehicleColor = new ObjectColor { IsBlue = true } }, before);

            Assert.True(result.Success);
            var row = Assert.Single(result.Data.Rows.Cast<DataRow>());
            var image = row.ItemArray.OfType<byte[]>().Single();
            using (var bitmap = new Bitmap(new MemoryStream(image))) Assert.True(bitmap.Width > 0);
        }

        [Fact]
        public void ForensicReportOnAnEmptyRangeSucceedsAndABadFilterFails()
        {
            // This range is one hour ending before any recording, so the query succeeds with no
            // rows; the bad filter is unparsable text that Query passes through as is.
            var empty = host.Query(Globals.ForensicSearchReportGuid, new ForensicSearchReportFilter { IsHuman = true }, new DateTime(2026, 11, 30));
            var bad = host.Query(Globals.ForensicSearchReportGuid, "<not a filter", before);

            Assert.True(empty.Success);
            Assert.Empty(empty.Data.Rows);
            Assert.False(bad.Success);
        }

        [Fact]
        public void PlatesAreStoredForTheMakersCamerasOnly()
        {
            // Camera index 2 sits on the other maker's unit, so OTHER1 must not be stored, while
            // the fixture's ABC005 is.
            host.RaisePlate(RunningPlugin.CameraGuids[2], "OTHER1", RunningPlugin.RecordingStart);

            var plates = host.Rows("SELECT LicensePlate, HighlightTime FROM LicensePlateObjectModel WHERE LicensePlate IN ('ABC005', 'OTHER1')");

            var plate = Assert.Single(plates);
            Assert.Equal("ABC005", plate[0]);
            // ToUniversalTime treats the value read back from SQL as local time, so the stored
            // HighlightTime has to equal minute 5 once converted.
            Assert.Equal(RunningPlugin.RecordingStart.AddMinutes(5), ((DateTime)plate[1]).ToUniversalTime());
        }

        [Fact]
        public void PlateReportFindsThePlate()
        {
            var result = host.Query(Globals.LicensePlateSearchReportGuid, new LicensePlateSearchReportFilter { LicensePlate = "ABC003" }, before);

            Assert.True(result.Success);
            Assert.Single(result.Data.Rows);
        }

        [Fact]
        public void CancelledPlateReportStopsAfterItsFirstBatch()
        {
            // All twelve fixture plates match "ABC"; the handler cancels as soon as the first
            // batch arrives, so only that batch of 10 rows comes back.
            var result = host.Query(Globals.LicensePlateSearchReportGuid, new LicensePlateSearchReportFilter { LicensePlate = "ABC" }, before,
                query => query.ResultReceived += (s, e) => host.Engine.ReportManager.CancelQuery(query));

            Assert.Single(result.Batches);
            Assert.Equal(10, result.Data.Rows.Count);
        }

        [Fact]
        public void CustomEventIsSavedAndRaisedByTheCommandAndTheDailyCountIsTracked()
        {
            var raised = new List<int>();
            host.Engine.EventReceived += (s, e) => raised.Add(((CustomEventInstance)e.Event).Id.EventId);
            int saved = host.Saved.CommunicationEvent;
            // aliveTimer is private and is read by reflection.
            var timer = (System.Timers.Timer)typeof(PluginModule).GetField("aliveTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Plugin);
            // The tracker is shared across tests, so the count is taken before the timer runs and
            // compared afterwards.
            int trackedBefore = TrackerFactory.Instance.Events.Count(e => e == "Search session running CameraCount=3");

            // The debug method reports the event id saved in the configuration, prefixed with "CE
            // ".
            Assert.Equal("CE " + saved, host.Plugin.DebugMethodTwo());
            // A 50 ms interval for 500 ms lets the timer fire several times; it is then reset to
            // one day so it stays quiet for the later facts on the shared host.
            timer.Interval = 50;
            Thread.Sleep(500);
            timer.Interval = 24 * 60 * 60 * 1000;

            Assert.NotEqual(0, saved);
            Assert.Contains(saved, raised);
            Assert.True(TrackerFactory.Instance.Events.Count(e => e == "Search session running CameraCount=3") > trackedBefore);
        }
    }

    public class RoleChangeTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)] // the cameras' searches have ended with an error: their table is gone
        public void CameraDroppedElsewhereIsNoLongerWatchedAndARemovedCameraLeavesTheConfiguration(bool searchesFailed)
        {
            // With searchesFailed, the camera table is dropped before the plugin starts.
            using (var host = new RunningPlugin(searchesFailed ? h => h.Rows("DROP TABLE CameraDataObjectModel") : (Action<RunningPlugin>)null))
            {
                // Baseline for the two-camera event, so only events tracked after the change are
                // counted.
                int tracked = TrackerFactory.Instance.Events.Count(e => e == "Search session running CameraCount=2");
                var changed = host.Saved;
                changed.CameraList.Remove(RunningPlugin.CameraGuids[1]);
                // Removing camera 2 from the configuration goes through a directory update, as a
                // change made outside the plugin would.
                host.Engine.UpdateFromDirectory(host.Role.Guid, r => ((Role)r).SpecificConfiguration = SerializationHelper.SerializeToString(changed));
                // Both managers track the new camera count once they have re-checked their cameras.
                var refreshed = DateTime.UtcNow.AddSeconds(30);
                while (TrackerFactory.Instance.Events.Count(e => e == "Search session running CameraCount=2") < tracked + 2 && DateTime.UtcNow < refreshed) Thread.Sleep(100);
                // Once both managers have tracked the two-camera count, or 30 seconds have passed,
                // a plate on the dropped camera must no longer be stored.
                host.RaisePlate(RunningPlugin.CameraGuids[1], "CAM2B", RunningPlugin.RecordingStart);
                // Deleting camera 1 from the engine should make the plugin remove it from the
                // saved configuration; the loop waits for the list to shrink to one entry.
                host.Engine.RemoveEntities(RunningPlugin.CameraGuids[0]);
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (host.Saved.CameraList.Count > 1 && DateTime.UtcNow < deadline) Thread.Sleep(200);

                Assert.Empty(host.Rows("SELECT LicensePlate FROM LicensePlateObjectModel WHERE LicensePlate = 'CAM2B'"));
                Assert.Equal(new[] { RunningPlugin.CameraGuids[2] }, host.Saved.CameraList);
            }
        }
    }

    public class SnapshotTests
    {
        [Fact]
        public void AFrameRecordedWithoutImageLeavesOnlyItsOwnRowWithoutSnapshot()
        {
            using (var host = new RunningPlugin())
            {
                // Camera 2 recorded camera 1's scene ten minutes later, but its archive kept no images.
                host.Record(RunningPlugin.CameraGuids[1], TimeSpan.FromMinutes(10), null);
                // SNAP1 matches camera 1's frames at RecordingStart, and SNAP2 matches camera 2's
                // copies shifted by ten minutes.
                host.RaisePlate(RunningPlugin.CameraGuids[0], "SNAP1", RunningPlugin.RecordingStart);
                host.RaisePlate(RunningPlugin.CameraGuids[1], "SNAP2", RunningPlugin.RecordingStart.AddMinutes(10));
                // Waits until both cameras' objects, four in all, are indexed, or 30 seconds have
                // passed.
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (host.Rows("SELECT ObjectId FROM VideoObjectModel").Count < 4 && DateTime.UtcNow < deadline) Thread.Sleep(200);

                // The empty string is passed unchanged and prepare then sets the filter to null;
                // the range starting a minute early covers both minute 0 and minute 10.
                var objects = host.Query(Globals.ForensicSearchReportGuid, "", RunningPlugin.RecordingStart.AddMinutes(-1), query => query.FilterData = null);
                var plates = host.Query(Globals.LicensePlateSearchReportGuid, new LicensePlateSearchReportFilter { LicensePlate = "SNAP" }, RunningPlugin.RecordingStart.AddMinutes(-1));

                Assert.Equal(4, objects.Data.Rows.Count);
                // Only objects from camera 1, whose frames have an image, may carry snapshot
                // bytes.
                Assert.All(objects.Data.Rows.Cast<DataRow>(), row => Assert.Equal((Guid)row["Camera"] == RunningPlugin.CameraGuids[0], row["IncidentImage"] is byte[]));
                Assert.Equal(2, plates.Data.Rows.Count);
                // Likewise, only SNAP1 on camera 1 carries an image; SNAP2 comes back without one.
                Assert.All(plates.Data.Rows.Cast<DataRow>(), row => Assert.Equal((string)row["License Plate"] == "SNAP1", row["IncidentImage"] is byte[]));
            }
        }
    }
}
