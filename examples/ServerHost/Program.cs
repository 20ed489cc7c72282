// Host example: does the host system's part only. It builds the stand-in engine with the plug-in's
// role (saved configuration naming two cameras) and the cameras, creates the real PluginModule, hands
// its DatabaseManager a new database of its own on the SQL Server stand-in (port from the setting SQLSERVER_PORT),
// loads and starts the role, feeds camera 1's recorded metadata (metadata.xml) with frames and
// licence-plate events, sends report queries, changes and removes cameras, runs the user commands,
// and prints what comes back.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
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

static class ServerHost
{
    /// <summary>
    /// Fixed ids, so the saved role configuration, the plate events and the report queries all name
    /// the same role and cameras.
    /// </summary>
    static readonly Guid RoleGuid = new Guid("5a1e0000-0000-0000-0000-000000000001");
    static readonly Guid[] CameraGuids = { new Guid("ca000000-0000-0000-0000-000000000001"), new Guid("ca000000-0000-0000-0000-000000000002") };
    /// <summary>
    /// Base time for the plate capture times, the default query range and the indexing wait
    /// threshold.
    /// </summary>
    static readonly DateTime RecordingStart = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

    static void Main()
    {
        // Port 14330 is used when SQLSERVER_PORT is not set.
        string port = Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "14330";
        // The catalog name ends in the UTC time to the millisecond, so each run deploys into a
        // database of its own.
        string connectionString = $"Data Source=127.0.0.1,{port};Initial Catalog=ForensicSearch{DateTime.UtcNow:yyyyMMddHHmmssfff};User Id=sa;Password=standin";
        // The waits below count tracked events, and Tracker drops events while Enabled is false,
        // so the usage data collection setting is written before the plug-in starts.
        new RegistryService("SOFTWARE\\Telvonex Communications\\TELVONEX Security Center Plugins").WriteBool("UsageDataCollection", true);

        // The engine constructor already adds the SystemConfiguration entity that is read back
        // further down.
        var engine = new Engine();
        var unit = engine.AddEntity(new VideoUnit(Guid.NewGuid(), "Unit 1", "Telvonex"));
        for (int i = 0; i < CameraGuids.Length; i++)
            engine.AddEntity(new Camera(CameraGuids[i], $"Camera {i + 1}", unit.Guid));
        var config = new PluginConfig { CameraList = new List<Guid>(CameraGuids) };
        // The role's saved configuration is the serialized PluginConfig listing both cameras;
        // Saved reads it back the same way.
        var role = engine.AddEntity(new Role(RoleGuid, "Forensic Search") { SpecificConfiguration = SerializationHelper.SerializeToString(config) });
        var camera1 = (Camera)engine.GetEntity(CameraGuids[0]);
        // Each child of the root of metadata.xml, in the executable's directory, is one metadata
        // packet for camera 1.
        foreach (var packet in XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "metadata.xml")).Root.Elements())
        {
            // The time comes from the UtcTime attribute of the first descendant whose local name
            // is Frame, ignoring any namespace, converted to UTC; a packet without one throws
            // here.
            var time = DateTime.Parse(packet.Descendants().First(e => e.Name.LocalName == "Frame").Attribute("UtcTime").Value).ToUniversalTime();
            camera1.AddMetadata(time, packet.ToString());
            // One grey frame is stored at each metadata time, giving the report snapshots a frame
            // to cut at those times.
            camera1.AddFrame(time, FrameImage());
        }

        var plugin = new PluginModule();
        // Deploy runs before Initialize; the listing of sys.tables and sys.indexes further down
        // shows what the database then holds.
        plugin.DatabaseManager.Deploy(connectionString);
        plugin.Initialize(engine, RoleGuid);
        PrintState(plugin);
        plugin.Start();
        while (!plugin.StateEntries[0].Description.Contains("running")) Thread.Sleep(100);
        PrintState(plugin);
        // The jobs run once both managers have started on the role's two cameras, after the plug-in's start delay.
        while (TrackerFactory.Instance.Events.Count(e => e == "Search session running CameraCount=2") < 2) Thread.Sleep(100);

        using (var connection = new SqlConnection(connectionString))
        {
            connection.Open();
            // Substring(21) cuts the 21 characters of "SELECT name FROM sys." and leaves "tables"
            // or "indexes" as the label.
            foreach (var query in new[] { "SELECT name FROM sys.tables", "SELECT name FROM sys.indexes" })
                using (var reader = new SqlCommand(query, connection).ExecuteReader())
                    while (reader.Read()) Console.WriteLine($"Database ForensicSearch {query.Substring(21)}: {reader.GetString(0)}");

            // After this heading, the loop polls every 200 ms until a camera row has a
            // LastReadTimestamp at least 3 seconds after RecordingStart.
            Console.WriteLine("1. Forensic indexing of camera 1's metadata:");
            while (Scalar(connection, "SELECT COUNT(*) FROM CameraDataObjectModel WHERE LastReadTimestamp >= @time", RecordingStart.AddSeconds(3)) == 0) Thread.Sleep(200);
            Print(connection, "SELECT ObjectId, SourceId, MainObjectType, PrimaryColor, TravelDistance, BornTime, DeathTime, InnerHabitatWidth FROM VideoObjectModel");
            Print(connection, "SELECT CameraId, LastReadTimestamp FROM CameraDataObjectModel ORDER BY CameraId");

            Console.WriteLine("3. Licence plates from the plate events of camera 1:");
            var system = (SystemConfiguration)engine.GetEntity(SystemConfiguration.SystemConfigurationGuid);
            // Registers custom event 100, the id that RaisePlate raises.
            system.CustomEventService.Add(new CustomEvent(100, "ALPV.Lost", EntityType.Camera));
            // Twelve plates, ABC000 to ABC011, captured one minute apart from RecordingStart.
            for (int i = 0; i < 12; i++)
            {
                RaisePlate(engine, CameraGuids[0], $"ABC{i:D3}", RecordingStart.AddMinutes(i));
            }
            // LIKE 'ABC00%' matches ABC000 to ABC009, so at most 10 of the 12 rows are printed.
            Print(connection, "SELECT CameraId, LicensePlate, HighlightTime FROM LicensePlateObjectModel WHERE LicensePlate LIKE 'ABC00%'");
        }

        Console.WriteLine("4. Forensic search report, cars in blue (2. snapshots in IncidentImage):");
        var carFilter = new ForensicSearchReportFilter { IsCar = true, VehicleColor = new ObjectColor { IsBlue = true } };
        PrintResult(Query(engine, Globals.ForensicSearchReportGuid, SerializationHelper.SerializeToString(carFilter)));
        Console.WriteLine("4. Forensic search report, humans in the first hour of 2026-11-30 (empty):");
        // The range is the hour starting at that midnight, which ends before RecordingStart.
        PrintResult(Query(engine, Globals.ForensicSearchReportGuid, SerializationHelper.SerializeToString(new ForensicSearchReportFilter { IsHuman = true }), new DateTime(2026, 11, 30)));
        Console.WriteLine("4. Forensic search report with a filter that is no filter (error):");
        // Text that does not deserialize as a filter, to show the report's error result.
        PrintResult(Query(engine, Globals.ForensicSearchReportGuid, "<not a filter"));

        Console.WriteLine("5. Licence plate search report, plate ABC003:");
        PrintResult(Query(engine, Globals.LicensePlateSearchReportGuid, SerializationHelper.SerializeToString(new LicensePlateSearchReportFilter { LicensePlate = "ABC003" })));

        Console.WriteLine("6. Licence plate search report cancelled after its first batch:");
        // "ABC" matches the prefix of all twelve plates, so the result is cut short by the cancel.
        PrintResult(Query(engine, Globals.LicensePlateSearchReportGuid, SerializationHelper.SerializeToString(new LicensePlateSearchReportFilter { LicensePlate = "ABC" }), cancelAfterFirstBatch: true));

        Console.WriteLine("7. Camera 2 dropped from the role by another application, then camera 1 removed from the system:");
        // Raised while camera 2 is still in the role.
        RaisePlate(engine, CameraGuids[1], "CAM2A");
        // Saved returns a fresh copy, so removing camera 2 here changes nothing until the copy is
        // written back.
        var changed = Saved(role);
        changed.CameraList.Remove(CameraGuids[1]);
        // UpdateFromDirectory sets the configuration without the role's own notice and raises
        // EntitiesInvalidated with isLocalUpdate false, as a change from another application.
        engine.UpdateFromDirectory(RoleGuid, r => ((Role)r).SpecificConfiguration = SerializationHelper.SerializeToString(changed));
        // Both managers track the new camera count once they have re-checked their cameras.
        while (TrackerFactory.Instance.Events.Count(e => e == "Search session running CameraCount=1") < 2) Thread.Sleep(100);
        // Raised after the managers track one camera; the printout below shows whether each plate
        // from camera 2 was stored.
        RaisePlate(engine, CameraGuids[1], "CAM2B");
        using (var connection = new SqlConnection(connectionString))
        {
            connection.Open();
            Console.WriteLine("  Plates stored from camera 2 (CAM2A before the change, CAM2B after it):");
            Print(connection, "SELECT LicensePlate FROM LicensePlateObjectModel WHERE LicensePlate LIKE 'CAM2%'");
        }
        engine.RemoveEntities(CameraGuids[0]);
        // Polls at most 100 times 100 ms, about 10 seconds, for the saved camera list to empty,
        // then prints it either way.
        for (int i = 0; i < 100 && Saved(role).CameraList.Count > 0; i++) Thread.Sleep(100);
        Console.WriteLine($"Saved role configuration cameras: [{string.Join(", ", Saved(role).CameraList)}]");

        Console.WriteLine("8. Custom event and user commands:");
        Console.WriteLine($"Saved role configuration CommunicationEvent: {Saved(role).CommunicationEvent}");
        // The handler casts every event to CustomEventInstance; the filter set next admits only
        // custom events.
        engine.EventReceived += (s, e) => { var ev = (CustomEventInstance)e.Event; Console.WriteLine($"Event from the role: custom event {ev.Id.EventId}: {ev.Message}"); };
        // Replaces the engine's single filter set; RaiseEvent delivers only types in it.
        engine.SetEventFilter(new List<EventType> { EventType.CustomEvent });
        // Finds public methods of PluginModule that carry UserCommandAttribute and invokes each
        // with no arguments, printing what it returns; each must therefore take no parameters.
        foreach (var command in typeof(PluginModule).GetMethods().Where(m => m.GetCustomAttributes(typeof(Genetec.Sdk.Plugin.UserCommandAttribute), false).Length > 0))
            Console.WriteLine($"User command {command.Name}: {command.Invoke(plugin, null)}");
        Console.WriteLine($"Saved role configuration after the commands: {role.SpecificConfiguration}");
        foreach (var tracked in TrackerFactory.Instance.Events) Console.WriteLine($"Tracked: {tracked}");

        plugin.Dispose();
    }

    /// <summary>
    /// Deserializes the current SpecificConfiguration on each call, so every result is a new
    /// object.
    /// </summary>
    static PluginConfig Saved(Role role) => SerializationHelper.DeserializeFromString<PluginConfig>(role.SpecificConfiguration);

    static void RaisePlate(Engine engine, Guid camera, string plate, DateTime? captured = null)
    {
        // A UTC DateTime gives a zero offset, so this is Unix time in milliseconds; RecordingStart
        // plus one minute gives 60000 more than RecordingStart.
        long unixMilliseconds = new DateTimeOffset(captured ?? RecordingStart).ToUnixTimeMilliseconds();
        engine.RaiseEvent(new CustomEventInstance(camera, 100, $"text : {plate}, capture_timestamp : {unixMilliseconds}", DateTime.UtcNow));
    }

    static QueryCompletedEventArgs Query(Engine engine, Guid report, string filter, DateTime? from = null, bool cancelAfterFirstBatch = false)
    {
        var query = (CustomQuery)engine.ReportManager.CreateReportQuery(ReportType.Custom);
        query.CustomReportId = report;
        // Both cameras are queried each time, even after they are dropped or removed.
        query.QueryEntities.AddRange(CameraGuids);
        query.FilterData = filter;
        // By default the range starts one minute before RecordingStart and lasts one hour,
        // covering the plates at minutes 0 to 11.
        query.TimeRange = new Genetec.Sdk.Queries.TimeRange(from ?? RecordingStart.AddMinutes(-1), TimeSpan.FromHours(1));
        // The handler cancels on every batch it receives; the first one already does it.
        if (cancelAfterFirstBatch) query.ResultReceived += (s, e) => engine.ReportManager.CancelQuery(query);
        // EndQuery waits for the query begun here, so each report finishes before the next starts.
        return query.EndQuery(query.BeginQuery(null, null));
    }

    static void PrintResult(QueryCompletedEventArgs result)
    {
        Console.WriteLine($"  success {result.Success}, error {result.Error} {result.ErrorMessage}, {result.Batches.Count} batches, {result.Data.Rows.Count} rows");
        foreach (DataRow row in result.Data.Rows)
            Console.WriteLine("  " + string.Join(", ", result.Data.Columns.Cast<DataColumn>().Select(c => $"{c.ColumnName}={(row[c] is byte[] image ? $"{image.Length}-byte JPEG" : row[c])}")));
    }

    static int Scalar(SqlConnection connection, string sql, DateTime time)
    {
        var command = new SqlCommand(sql, connection);
        // Only @time is bound, so the SQL passed in may use no other parameter.
        command.Parameters.AddWithValue("@time", time);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    static void Print(SqlConnection connection, string sql)
    {
        using (var reader = new SqlCommand(sql, connection).ExecuteReader())
            while (reader.Read())
                Console.WriteLine("  " + string.Join(", ", Enumerable.Range(0, reader.FieldCount).Select(i => $"{reader.GetName(i)}={reader.GetValue(i)}")));
    }

    static byte[] FrameImage()
    {
        using (var bitmap = new Bitmap(320, 240))
        using (var stream = new MemoryStream())
        {
            // The Graphics is disposed before Save, so the grey fill is in the bitmap when it is
            // encoded.
            using (var graphics = Graphics.FromImage(bitmap)) graphics.Clear(Color.Gray);
            bitmap.Save(stream, ImageFormat.Jpeg);
            return stream.ToArray();
        }
    }

    static void PrintState(PluginModule plugin)
    {
        foreach (var entry in plugin.StateEntries) Console.WriteLine($"Role state {entry}");
    }
}
