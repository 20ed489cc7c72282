// Host example: does the host system's part only. It builds the stand-in engine with the plug-in's
// role (saved configuration naming two cameras) and the cameras, creates the real PluginModule, hands
// its DatabaseManager the database on the SQL Server stand-in (port from the setting SQLSERVER_PORT),
// loads and starts the role, and prints the role's state entries and the database it created.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using ForensicSearchCommon;
using ForensicSearchServer;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;

static class ServerHost
{
    static readonly Guid RoleGuid = new Guid("5a1e0000-0000-0000-0000-000000000001");
    static readonly Guid[] CameraGuids = { new Guid("ca000000-0000-0000-0000-000000000001"), new Guid("ca000000-0000-0000-0000-000000000002") };

    static void Main()
    {
        string port = Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "14330";
        string connectionString = $"Data Source=127.0.0.1,{port};Initial Catalog=ForensicSearch;User Id=sa;Password=standin";

        var engine = new Engine();
        var unit = engine.AddEntity(new VideoUnit(Guid.NewGuid(), "Unit 1", "Telvonex"));
        for (int i = 0; i < CameraGuids.Length; i++)
            engine.AddEntity(new Camera(CameraGuids[i], $"Camera {i + 1}", unit.Guid));
        var config = new PluginConfig { CameraList = new List<Guid>(CameraGuids) };
        engine.AddEntity(new Role(RoleGuid, "Forensic Search") { SpecificConfiguration = SerializationHelper.SerializeToString(config) });

        var plugin = new PluginModule();
        plugin.DatabaseManager.Deploy(connectionString);
        plugin.Initialize(engine, RoleGuid);
        PrintState(plugin);
        plugin.Start();
        while (!plugin.StateEntries[0].Description.Contains("running")) Thread.Sleep(100);
        PrintState(plugin);

        using (var connection = new SqlConnection(connectionString))
        {
            connection.Open();
            foreach (var query in new[] { "SELECT name FROM sys.tables", "SELECT name FROM sys.indexes" })
                using (var reader = new SqlCommand(query, connection).ExecuteReader())
                    while (reader.Read()) Console.WriteLine($"Database ForensicSearch {query.Substring(21)}: {reader.GetString(0)}");
        }

        plugin.Dispose();
    }

    static void PrintState(PluginModule plugin)
    {
        foreach (var entry in plugin.StateEntries) Console.WriteLine($"Role state {entry}");
    }
}
