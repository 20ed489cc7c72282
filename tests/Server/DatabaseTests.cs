/*
 * Integration tests of DbManager against a SQL Server–compatible endpoint reached through
 * SqlClient. Each test instance builds its own connection string naming a new database, so tests
 * share no tables. Deploy creates or upgrades the schema, and the tests then check three things:
 * upgrading an old layout can be repeated, stored objects are found by their searches, and the
 * cleanup thresholds remove only old rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ForensicSearchCommon.Filters;
using ForensicSearchCommon.Models;
using ForensicSearchServer.Persistence.Helpers;
using ForensicSearchServer.Persistence.Modules;
using Xunit;

namespace Tests.Server
{
    // Runs against the SQL Server stand-in (stubs/SqlServer) on SQLSERVER_PORT; ./run-tests starts it (stubs/SqlServer/with-standin).
    public class DatabaseTests
    {
        /// <summary>
        /// The catalog name ends in 32 hex digits of a new Guid, so each test instance starts with
        /// an empty database.
        /// </summary>
        private readonly string connectionString =
            $"Data Source=127.0.0.1,{Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "14330"};Initial Catalog=Test{Guid.NewGuid():N};User Id=sa;Password=standin";

        /// <summary>
        /// Runs the query as a plain batch and returns its first column as strings.
        /// </summary>
        private List<string> Names(string query)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                var names = new List<string>();
                using (var reader = new SqlCommand(query, connection).ExecuteReader())
                    while (reader.Read()) names.Add(reader.GetString(0));
                return names;
            }
        }

        private DbManager Deployed()
        {
            var manager = new DbManager();
            manager.Deploy(connectionString);
            return manager;
        }

        [Fact]
        public void OldSchemaIsUpgradedAndASecondStartChangesNothing()
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The old layout has columns that the upgrade should drop and an ImageModel table
                // that is expected to be gone afterwards.
                new SqlCommand("CREATE TABLE [dbo].[VideoObjectModel]([ID] INT IDENTITY NOT NULL PRIMARY KEY, [CameraId] UNIQUEIDENTIFIER NOT NULL, " +
                    "[HighlightTime] DATETIME NOT NULL, [MainObjectType] INT NOT NULL, [DeathTime] DATETIME NOT NULL, [MaxSizeX] REAL NULL, " +
                    "[MaxSizeY] REAL NULL, [AverageSpeed] REAL NULL); CREATE TABLE [dbo].[ImageModel]([ID] INT NOT NULL);", connection).ExecuteNonQuery();
            }

            // The second Deploy runs on an already upgraded schema, and the asserted tables,
            // indexes and columns must be the same after it.
            Deployed();
            Deployed();

            Assert.Equal(new[] { "CameraDataObjectModel", "LicensePlateObjectModel", "VideoObjectModel" }, Names("SELECT name FROM sys.tables").OrderBy(n => n));
            Assert.Equal(new[] { "TimeCameraIndex", "TimeCameraTypeColorIndex" }, Names("SELECT name FROM sys.indexes").OrderBy(n => n));
            var columns = Names("SELECT name FROM sys.columns WHERE OBJECT_ID = OBJECT_ID('[dbo].[VideoObjectModel]')");
            Assert.Contains("PrimaryColor", columns);
            Assert.Contains("SecondaryColor", columns);
            Assert.DoesNotContain("MaxSizeX", columns);
            Assert.DoesNotContain("AverageSpeed", columns);
        }

        /// <summary>
        /// The bounding-rectangle values are exact binary fractions, so they compare equal after
        /// being stored as REAL.
        /// </summary>
        private static VideoObject Car(Guid camera, DateTime time) => new VideoObject
        {
            ObjectId = 7, SourceId = "src", CameraId = camera, HighlightTime = time, MainObjectType = 5,
            HighlightBoundingRectLeft = 0.25f, HighlightBoundingRectTop = 0.5f, HighlightBoundingRectWidth = 0.125f, HighlightBoundingRectHeight = 0.0625f,
            BornTime = time.AddSeconds(-2), DeathTime = time.AddSeconds(3), MotionMask32 = new byte[] { 1, 2, 3 }, PrimaryColor = 4,
        };

        [Fact]
        public void StoredObjectsComeBackFromTheirSearches()
        {
            var manager = Deployed();
            var camera = Guid.NewGuid();
            // The 120 ms survive DATETIME's 1/300 s steps: 120 × 0.3 = 36 steps, and 36 / 0.3 =
            // 120 ms back.
            var time = new DateTime(2026, 12, 1, 10, 0, 0, 120);
            Assert.True(manager.AddVideoObject(Car(camera, time)) > 0);
            // The second car is on another camera and must not appear in the camera search below.
            manager.AddVideoObject(Car(Guid.NewGuid(), time));
            manager.AddLicensePlateObject(new LicensePlateObject { CameraId = camera, LicensePlate = "ABC123", HighlightTime = time });

            // Only the filter's fifth flag is set, and it finds the car; with only the first flag
            // set, the search below finds nothing.
            var cars = manager.GetVideoObjects(new[] { camera }, time.AddHours(-1), time.AddHours(1),
                new ObjectTypeFilter(false, false, false, false, true, false, false, false), null, null, null, 10).ToList();
            var found = Assert.Single(cars);
            Assert.Equal(camera, found.CameraId);
            Assert.Equal(time, found.HighlightTime);
            Assert.Equal(new System.Drawing.RectangleF(0.25f, 0.5f, 0.125f, 0.0625f), found.HighlightBoundingRect);
            Assert.Equal(new byte[] { 1, 2, 3 }, found.MotionMask32);
            Assert.Empty(manager.GetVideoObjects(new[] { camera }, time.AddHours(-1), time.AddHours(1),
                new ObjectTypeFilter(true, false, false, false, false, false, false, false), null, null, null, 10));

            // A part of the plate, "C12", is expected to match "ABC123".
            Assert.Equal("ABC123", Assert.Single(manager.GetLicensePlateObjects(new[] { camera }, time.AddHours(-1), time.AddHours(1), "C12", 10)).LicensePlate);
            Assert.Empty(manager.GetLicensePlateObjects(new[] { camera }, time.AddHours(-1), time.AddHours(1), "XYZ", 10));

            // Repeated calls must return the same start time until UpdateLatestTimestamp stores a
            // new one.
            var start = manager.InitCameraData(camera);
            Assert.Equal(start, manager.InitCameraData(camera));
            manager.UpdateLatestTimestamp(time, camera);
            Assert.Equal(time, manager.InitCameraData(camera));
        }

        [Fact]
        public void CleanupByThresholdDeletesOnlyObjectsOlderThanItsRetention()
        {
            var manager = Deployed();
            var camera = Guid.NewGuid();
            // One object of each kind is 100 days old and one is a day old, so the cleanup must
            // split them.
            var now = DateTime.UtcNow;
            manager.AddVideoObject(Car(camera, now.AddDays(-100)));
            manager.AddVideoObject(Car(camera, now.AddDays(-1)));
            manager.AddLicensePlateObject(new LicensePlateObject { CameraId = camera, LicensePlate = "OLD1", HighlightTime = now.AddDays(-100) });
            manager.AddLicensePlateObject(new LicensePlateObject { CameraId = camera, LicensePlate = "NEW1", HighlightTime = now.AddDays(-1) });

            // Runs every enabled default threshold with its own retention period; the test relies
            // on these removing 100-day-old rows and keeping day-old ones.
            foreach (var threshold in manager.GetDatabaseCleanupThresholds().Where(t => t.IsEnabled))
                manager.DatabaseCleanup(threshold.Name, threshold.RetentionPeriod);

            var any = new ObjectTypeFilter(false, true, false, false, false, false, false, false);
            // Only the dates are compared, because DATETIME rounds the milliseconds of
            // DateTime.UtcNow to 1/300 s steps.
            Assert.Equal(now.AddDays(-1).Date, Assert.Single(manager.GetVideoObjects(new[] { camera }, now.AddDays(-200), now, any, null, null, null, 10)).HighlightTime.Date);
            // An empty plate text is expected to match every plate in the range.
            Assert.Equal("NEW1", Assert.Single(manager.GetLicensePlateObjects(new[] { camera }, now.AddDays(-200), now, "", 10)).LicensePlate);
        }
    }
}
