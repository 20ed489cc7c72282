/*
 * Acts as the plugin's database manager for the platform. It supplies the creation script, the
 * versioned upgrade scripts and one cleanup threshold, and it receives the database configuration,
 * which it hands to the shared connection factory. Three handlers share that factory, one for each
 * table: video objects, camera data and license plates. AutoMapper converts between the domain
 * objects and these table models in both directions. Searches and inserts go through the handlers,
 * and per-camera last read times live in the camera data table. The factory starts with no
 * configuration, so SetDatabaseInformation must run before any query, insert or status check.
 */
using Genetec.Sdk.Plugin.Objects;
using Genetec.Sdk.Plugin;
using ForensicSearchServer.Persistence.Contracts;
using ForensicSearchServer.Persistence.Handlers;
using ForensicSearchCommon.Filters;
using ForensicSearchCommon.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using ForensicSearchServer.Persistence.Helpers;
using ForensicSearchServer.Persistence.Models;
using AutoMapper;
using Dapper;
using ForensicSearchServer.Persistence.Scripts;
using Telvonex.ApplicationTracking;
using Telvonex.LoggerRegistryConfig;

namespace ForensicSearchServer.Persistence.Modules
{
    public class DbManager : DatabaseManager, IDbManager
    {
        /// <summary>
        /// A single instance is shared by all three handlers, so one UpdateInformation call
        /// redirects all of them.
        /// </summary>
        IConnectionFactory connectionFactory;
        VideoObjectHandler videoObjectHandler;
        CameraDataObjectHandler cameraDataHandler;
        LicensePlateObjectHandler licensePlateHandler;
        /// <summary>
        /// Built once by InitializeMapDbModels and used everywhere except the video search, which
        /// builds its own mapper.
        /// </summary>
        AutoMapper.Mapper mapper;

        DatabaseConfiguration databaseConfiguration;

        public DbManager()
        {        
            // Null configuration until SetDatabaseInformation; opening a connection before then
            // fails.
            connectionFactory = new ConnectionFactory(null);

            // Dapper keeps type handlers process-wide, so this affects every DateTime that Dapper
            // reads, not only this class's queries.
            SqlMapper.AddTypeHandler(new DateTimeTypeHandler());

            videoObjectHandler = new VideoObjectHandler(connectionFactory);
            cameraDataHandler = new CameraDataObjectHandler(connectionFactory);
            licensePlateHandler = new LicensePlateObjectHandler(connectionFactory);
            
            // Must run in the constructor because the add, update and license plate search methods
            // all use the resulting mapper.
            InitializeMapDbModels();
        }

        public override string GetSpecificCreationScript(string databaseName)
        {
            Log.Debug("GetSpecificCreationScript");
            // Every occurrence of the token DATABASE_NAME in the embedded creation script is
            // replaced with the given name.
            return Resources.CreateDatabase.Replace("DATABASE_NAME", databaseName);
        }

        public override void SetDatabaseInformation(DatabaseConfiguration databaseConfiguration)
        {
            this.databaseConfiguration = databaseConfiguration;
            connectionFactory.UpdateInformation(databaseConfiguration);
        }

        public override IEnumerable<DatabaseUpgradeItem> GetDatabaseUpgradeItems()
        {
            Log.Debug("GetDatabaseUpgradeItems");

            // Each script below checks for existence before it creates, drops or alters anything,
            // so running it again against a schema that already has the change does nothing.
            string dropImageModelTable = @"IF OBJECT_ID(N'ImageModel', N'U') IS NOT NULL DROP TABLE ImageModel;";

            string addDeathTimeIndex = @"IF NOT EXISTS(SELECT* FROM sys.indexes WHERE Name = 'DeathTimeIndex') 
					BEGIN CREATE NONCLUSTERED INDEX DeathTimeIndex ON VideoObjectModel(DeathTime) END";

            string deleteColumnMaxSizeX = @"IF EXISTS(SELECT 1  from sys.columns WHERE name='MaxSizeX' AND OBJECT_ID = 
						OBJECT_ID('[dbo].[VideoObjectModel]'))
					ALTER TABLE[dbo].[VideoObjectModel] DROP COLUMN[MaxSizeX]";

            string deleteColumnMaxSizeY = @"IF EXISTS(SELECT 1  from sys.columns WHERE name = 'MaxSizeY' AND OBJECT_ID =
							OBJECT_ID('[dbo].[VideoObjectModel]'))
					ALTER TABLE[dbo].[VideoObjectModel] DROP COLUMN[MaxSizeY]";

            string deleteColumnAverageSpeed = @"IF EXISTS(SELECT 1  from sys.columns WHERE name='AverageSpeed' AND OBJECT_ID = 
						OBJECT_ID('[dbo].[VideoObjectModel]'))
					ALTER TABLE[dbo].[VideoObjectModel] DROP COLUMN[AverageSpeed]";

            string addColumnPrimaryColor = @"IF NOT EXISTS(SELECT 1  from sys.columns WHERE name = 'PrimaryColor' AND OBJECT_ID =
							OBJECT_ID('[dbo].[VideoObjectModel]'))
					ALTER TABLE[dbo].[VideoObjectModel] ADD PrimaryColor INT NULL";

            string addCameraDataTable = @"IF OBJECT_ID(N'[dbo].CameraDataObjectModel', N'U') IS NULL CREATE 
				TABLE[dbo].CameraDataObjectModel( 
				[ID] INT IDENTITY NOT NULL PRIMARY KEY, 
				[CameraId] [uniqueidentifier]  NOT NULL, 
				[LastReadTimestamp] [datetime] NOT NULL, 
				[Attributes] INT NULL, 
        [CreatedOn] [datetime] NOT NULL, 
				[ModifiedOn] [datetime] NOT NULL 
        ) ON[PRIMARY];";

            // Together with the earlier step, a database starting at 500001 first creates
            // DeathTimeIndex and later drops it again.
            string dropDeathTimeIndex = @"IF EXISTS(SELECT* FROM sys.indexes WHERE Name = 'DeathTimeIndex') 
					BEGIN DROP INDEX DeathTimeIndex ON VideoObjectModel END";

            // The index is ordered newest HighlightTime first and then by camera; the next index
            // extends the same key with type and primary color.
            string addTimeCameraIndex = @"IF NOT EXISTS(SELECT* FROM sys.indexes WHERE Name = 'TimeCameraIndex') 
				BEGIN CREATE NONCLUSTERED INDEX [TimeCameraIndex] ON[dbo].[VideoObjectModel] 
				( 
				  [HighlightTime] DESC, 
			    [CameraId] ASC 
				) 
				END ";
            
            string addTimeCameraTypeColorIndex = @"IF NOT EXISTS(SELECT* FROM sys.indexes WHERE Name = 'TimeCameraTypeColorIndex') 
				BEGIN CREATE NONCLUSTERED INDEX [TimeCameraTypeColorIndex] ON[dbo].[VideoObjectModel] 
				( 
				  [HighlightTime] DESC, 
			    [CameraId] ASC,  
				  [MainObjectType] ASC, 
				  [PrimaryColor] ASC 
				) 
				END ";

            string addColumnSecondaryColor = @"IF NOT EXISTS(SELECT 1  from sys.columns WHERE name = 'SecondaryColor' AND OBJECT_ID =
				OBJECT_ID('[dbo].[VideoObjectModel]'))
				ALTER TABLE[dbo].[VideoObjectModel] ADD SecondaryColor INT NULL";

            string addLicensePlateTable = @"IF OBJECT_ID(N'[dbo].LicensePlateObjectModel', N'U') IS NULL CREATE
				TABLE[dbo].LicensePlateObjectModel(
				[ID] INT IDENTITY NOT NULL PRIMARY KEY,
				[CameraId][uniqueidentifier] NOT NULL,
				[LicensePlate][nvarchar](20) NULL,
				[HighlightTime][datetime] NOT NULL,
				[CreatedOn][datetime] NOT NULL,
				[ModifiedOn][datetime] NOT NULL,
			) ON[PRIMARY];";

            // The first two arguments are the schema version pair each script moves between. Items
            // sharing a pair form one step, and the steps chain from 500001 to 500006; a database
            // at 500004, for example, gets only the SecondaryColor column and then the license
            // plate table.
            var items = new List<DatabaseUpgradeItem>();
            items.Add(new DatabaseUpgradeItem(500001, 500002, dropImageModelTable));
            items.Add(new DatabaseUpgradeItem(500001, 500002, addDeathTimeIndex));

            items.Add(new DatabaseUpgradeItem(500002, 500003, deleteColumnMaxSizeX));
            items.Add(new DatabaseUpgradeItem(500002, 500003, deleteColumnMaxSizeY));
            items.Add(new DatabaseUpgradeItem(500002, 500003, deleteColumnAverageSpeed));
            items.Add(new DatabaseUpgradeItem(500002, 500003, addColumnPrimaryColor));

            items.Add(new DatabaseUpgradeItem(500003, 500004, addCameraDataTable));
            items.Add(new DatabaseUpgradeItem(500003, 500004, dropDeathTimeIndex));
            items.Add(new DatabaseUpgradeItem(500003, 500004, addTimeCameraIndex));
            items.Add(new DatabaseUpgradeItem(500003, 500004, addTimeCameraTypeColorIndex));

            items.Add(new DatabaseUpgradeItem(500004, 500005, addColumnSecondaryColor));

            items.Add(new DatabaseUpgradeItem(500005, 500006, addLicensePlateTable));

            Log.Debug("Upgrade scripts checked CameraData table");
            return items;
        }

        public override IEnumerable<DatabaseCleanupThreshold> GetDatabaseCleanupThresholds()
        {
            // The name "Regular" is what DatabaseCleanup compares against, so renaming it here
            // alone would make cleanup do nothing.
            yield return new DatabaseCleanupThreshold("Regular", "Regular Cleanup", true, 90);
        }

        public IEnumerable<VideoObject> GetVideoObjects(
                                                        IList<Guid> selectedCameras,
                                                        DateTime startDateTime, 
                                                        DateTime endDateTime,
                                                        ObjectTypeFilter objectType,
                                                        ObjectColor vehicleColor,
                                                        ObjectColor upperBodyColor,
                                                        ObjectColor lowerBodyColor,
                                                        int maxRows
                                                       )
        {
            // The filters are passed to the handler unchanged; this method only converts the
            // returned rows.
            var model = videoObjectHandler.GetVideoObjects(    
                                                            selectedCameras,
                                                            startDateTime,
                                                            endDateTime,
                                                            objectType,
                                                            vehicleColor,
                                                            upperBodyColor,
                                                            lowerBodyColor,
                                                            maxRows
                                                          );

            // Load config and create the map instance
            var local_mapper = new MapperConfiguration(cfg => {
                // The mapper is rebuilt on every call. It builds the bounding rectangle from four
                // columns: left 10, top 20, width 30 and height 40 become RectangleF(10, 20, 30,
                // 40). Like the shared mapper, it fills TimeStamp from CreatedOn.
                cfg.CreateMap<VideoObjectModel, VideoObject>()
                .ForMember(dest => dest.TimeStamp, opt => opt.MapFrom(src => src.CreatedOn))
                .ForMember(dest => dest.HighlightBoundingRect, opt => opt.MapFrom(src => new System.Drawing.RectangleF(src.HighlightBoundingRectLeft, src.HighlightBoundingRectTop, src.HighlightBoundingRectWidth, src.HighlightBoundingRectHeight)));
            }).CreateMapper();

            var results = local_mapper.Map<IList<VideoObjectModel>, IList<VideoObject>>(model);
            return results;
        }

        public IEnumerable<LicensePlateObject> GetLicensePlateObjects(
                                                        IList<Guid> selectedCameras,
                                                        DateTime startDateTime,
                                                        DateTime endDateTime,
                                                        string licensePlate,
                                                        int maxRows
                                                       )
        {
            var model = licensePlateHandler.GetLicensePlateObjects(
                                                            selectedCameras,
                                                            startDateTime,
                                                            endDateTime,
                                                            licensePlate,
                                                            maxRows
                                                          );
            // The shared mapper sets each result's TimeStamp from the row's CreatedOn.
            var results = mapper.Map<IList<LicensePlateObjectModel>, IList<LicensePlateObject>>(model);
            return results;
        }

        public void CancelGetVideoObjectConnection()
        {
            // Cancellation is delegated to the handler that runs the search; this class holds no
            // query state of its own.
            videoObjectHandler.CancelGetVideoObjectConnection();
        }

        public void CancelGetLicensePlateObjectsConnection()
        {
            licensePlateHandler.CancelGetLicensePlateObjectConnection();
        }

        public override void DatabaseCleanup(string name, int retentionPeriod)
        {
            try
            {
                // "Regular" is the name given in GetDatabaseCleanupThresholds()
                if (name == "Regular")
                {
                    Log.Debug(String.Format("Cleanup database retentionPeriod {0} days", retentionPeriod));
                    // The cutoff is the current UTC time minus the retention days, so a value of
                    // 90 deletes rows older than 90 days. Each call reads UtcNow separately, so
                    // the two cutoffs can differ slightly. Camera data rows are not touched.
                    videoObjectHandler.DeleteObjects(DateTime.UtcNow.AddDays(-retentionPeriod));
                    licensePlateHandler.DeleteObjects(DateTime.UtcNow.AddDays(-retentionPeriod));
                    Log.Debug("Cleaned up database finished");
                }
            }
            catch(Exception ex)
            {
                // Exceptions are reported to the tracker and swallowed. If the video deletion
                // throws, the license plate deletion is skipped for this run.
                TrackerFactory.Instance.TrackException(ex, "DatabaseCleanup Failed");
            }
        }

        public DbStatus GetStatus()
        {
            // Readiness means one connection could be opened and disposed. Any exception,
            // including one from a missing configuration, is reported as Error rather than thrown.
            try
            {
                // Try to create one connection
                using (connectionFactory.GetNewConnection()) { }
                return DbStatus.Ready;
            }
            catch (Exception)
            {
                return DbStatus.Error;
            }
        }

        public DateTime InitCameraData(Guid cameraId)
        {
            int cameraDataRowId = 0;
            // A return of -1 is treated as "no row for this camera"; the timestamp output is not
            // used in this method.
            cameraDataRowId = cameraDataHandler.CameraDataExists(cameraId, out DateTime dbTimestamp);

            if (cameraDataRowId == -1)
            {
                // No LastReadTimestamp exists in DB: save one with the minimum SQL date
                CameraDataObject cameraDataObject = AddCameraDataObject(cameraId);
                // If the insert failed, the ID stays 0, but the method still returns the SQL
                // minimum date as the starting read time.
                cameraDataRowId = cameraDataObject.ID;
                Log.Debug(string.Format("CameraData does not exist {0} row = {1}", cameraId, cameraDataRowId));
                return cameraDataObject.LastReadTimestamp;
            }

            Log.Debug(String.Format("CameraData FOUND {0} row = {1}", cameraId, cameraDataRowId));
            // The timestamp for an existing row is read by row id in a second query.
            return GetLastReadTimestamp(cameraDataRowId);
        }

        public void UpdateLatestTimestamp(DateTime time, Guid cameraId)
        {
            int rowId = 0;

            // Check if CameraData object (a LastReadTimestamp) exists in DB
            rowId = cameraDataHandler.CameraDataExists(cameraId, out DateTime dbTimestamp);

            // The write is skipped when the stored time already equals the new one. DateTime
            // equality compares ticks only, so a difference in Kind alone does not trigger an
            // update.
            if (dbTimestamp != time)
            {
                // Update
                CameraDataObject cameraDataObject = new CameraDataObject();
                cameraDataObject.CameraId = cameraId;
                // The row id from the lookup tells the handler which row to overwrite.
                cameraDataObject.ID = rowId;
                cameraDataObject.LastReadTimestamp = time;

                CameraDataObjectModel cameraDataObjectModel = mapper.Map<CameraDataObject, CameraDataObjectModel>(cameraDataObject);
                cameraDataHandler.Update(cameraDataObjectModel);
            }

            return;
        }


        #region Video objects, Camera-data objects, Licence plate objects

        /// <summary>
        /// Add the given video object to the database
        /// </summary>
        /// <param name="videoObject">The video object we want to store in the database</param>
        public int AddVideoObject(VideoObject videoObject)
        {
            int rowId = 0;

            try
            {
                var videoObjModel = mapper.Map<VideoObject, VideoObjectModel>(videoObject);
                // Every inserted video object gets Version 1, whatever the source object carried.
                videoObjModel.Version = (int)1; 
                rowId = videoObjectHandler.Insert(videoObjModel);
                // Ids below 1 are treated as failure. The caller then receives a value below 1:
                // either the invalid id itself, or 0 if mapping or the insert threw.
                if (rowId < 1)
                    throw new DataException("Add video object: Insert did not return valid index");
            }
            catch (Exception ex)
            {
                // Errors are only logged; callers must check the returned id to detect failure.
                Log.Error("Error while adding video object"+ex);
            }

            return rowId;
        }

        public int AddLicensePlateObject(LicensePlateObject licensePlateObject)
        {
            int rowId = 0;

            try
            {
                var licensePlateObjectModel = mapper.Map<LicensePlateObject, LicensePlateObjectModel>(licensePlateObject);
                rowId = licensePlateHandler.Insert(licensePlateObjectModel);
                if (rowId < 1)
                    throw new DataException("Add license plate: Insert did not return valid index");
            }
            catch (Exception ex)
            {
                Log.Error("Error while adding licencse plate object" + ex);
            }

            return rowId;
        }
        #endregion

        #region Private functions

        private CameraDataObject AddCameraDataObject(Guid cameraId)
        {
            CameraDataObject cameraDataObject = new CameraDataObject();
            cameraDataObject.CameraId = cameraId;
            // The SQL datetime type cannot hold DateTime.MinValue, so the earliest value it
            // accepts is used as the "nothing read yet" start.
            cameraDataObject.LastReadTimestamp = SqlDateTime.MinValue.Value;
            try
            {
                CameraDataObjectModel cameraDataObjectModel = mapper.Map<CameraDataObject, CameraDataObjectModel>(cameraDataObject);
                var rowId = cameraDataHandler.Insert(cameraDataObjectModel);
                if (rowId < 1)
                    throw new DataException("Add camera data: Insert did not return valid index");
                // The ID is set only after a valid insert; on failure it stays 0.
                cameraDataObject.ID = rowId;
            }
            catch (Exception ex)
            {
                Log.Error("Error while adding cameraData" + ex);
            }
            return cameraDataObject;
        }

        private DateTime GetLastReadTimestamp(int rowId)
        {
            return cameraDataHandler.GetLastReadTimestamp(rowId); 
        }

        private void InitializeMapDbModels()
        {
            var config = new MapperConfiguration(cfg =>
            {
                /* VideoObjectModel <=> VideoObject */
                cfg.CreateMap<VideoObjectModel, VideoObject>()
                    .ForMember(dest => dest.TimeStamp, opt => opt.MapFrom(src => src.CreatedOn));
                // The write-direction maps have no custom rules, so properties are copied only by
                // matching names.
                cfg.CreateMap<VideoObject, VideoObjectModel>();

                /* CameraDataObjectModel <=> CameraDataObject */
                cfg.CreateMap<CameraDataObjectModel, CameraDataObject>()
                    .ForMember(dest => dest.TimeStamp, opt => opt.MapFrom(src => src.CreatedOn));
                cfg.CreateMap<CameraDataObject, CameraDataObjectModel>();

                /* LicensePlateObjectModel <=> LicensePlateObject */
                cfg.CreateMap<LicensePlateObjectModel, LicensePlateObject>()
                    .ForMember(dest => dest.TimeStamp, opt => opt.MapFrom(src => src.CreatedOn));
                cfg.CreateMap<LicensePlateObject, LicensePlateObjectModel>();
            });
            // The mapper is built once and reused by all methods except GetVideoObjects.
            mapper = new AutoMapper.Mapper(config);
        }
        #endregion
    }
}
