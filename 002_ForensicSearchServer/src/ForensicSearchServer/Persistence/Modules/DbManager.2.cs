using ForensicSearchServer.Persistence.Contracts;
using System;
using System.Reflection;

namespace ForensicSearchServer.Persistence.Modules
{
    /// <summary>
    /// Database manager plugged into the Genetec plugin host: supplies the creation script, the
    /// versioned upgrade steps and the retention cleanup, and serves the forensic search queries
    /// through the handlers.
    /// </summary>
    public class DbManager : Genetec.Sdk.Plugin.DatabaseManager, IDbManager
    {
        private readonly ForensicSearchServer.Persistence.Contracts.IConnectionFactory connectionFactory;
        private readonly ForensicSearchServer.Persistence.Handlers.VideoObjectHandler videoObjectHandler;
        private readonly ForensicSearchServer.Persistence.Handlers.CameraDataObjectHandler cameraDataHandler;
        private AutoMapper.Mapper mapper;
        private Genetec.Sdk.Plugin.DatabaseConfiguration databaseConfiguration;

        public DbManager()
        {
            // The factory starts without connection details; they arrive later through
            // SetDatabaseInformation, so connections opened before that call have nothing to
            // connect with.
            connectionFactory = new ForensicSearchServer.Persistence.Modules.ConnectionFactory(null);
            // Registered globally on Dapper before any handler runs, so every DateTime read back
            // from any query comes out tagged as UTC.
            Dapper.SqlMapper.AddTypeHandler<DateTime>(new Persistence.Helpers.DateTimeTypeHandler());
            videoObjectHandler = new Persistence.Handlers.VideoObjectHandler(connectionFactory);
            cameraDataHandler = new Persistence.Handlers.CameraDataObjectHandler(connectionFactory);
            InitializeMapDbModels();
        }

        public override string GetSpecificCreationScript(string databaseName)
        {
            Telvonex.LoggerRegistryConfig.Log.Debug(MethodBase.GetCurrentMethod().Name);
            return ForensicSearchServer.Persistence.Scripts.Resources.CreateDatabase.Replace("DATABASE_NAME", databaseName);
        }

        public override void SetDatabaseInformation(Genetec.Sdk.Plugin.DatabaseConfiguration databaseConfiguration)
        {
            this.databaseConfiguration = databaseConfiguration;
            connectionFactory.UpdateInformation(databaseConfiguration);
        }

        public override System.Collections.Generic.IEnumerable<Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem> GetDatabaseUpgradeItems()
        {
            Telvonex.LoggerRegistryConfig.Log.Debug(MethodBase.GetCurrentMethod().Name);

            // Upgrade items are grouped by the version pair they move between; several items can
            // share the same pair and all run for that step.
            int currentVersion = 500001;
            int upgradeVersion = 500002;
            string script = @"IF OBJECT_ID(N'ImageModel', N'U') IS NOT NULL DROP TABLE ImageModel;";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeDropImageTable = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            // Still the 500001 to 500002 step; only the index script changes here.
            upgradeVersion = 500002;
            script = @"IF NOT EXISTS(SELECT* FROM sys.indexes WHERE Name = 'DeathTimeIndex') 
					BEGIN CREATE NONCLUSTERED INDEX DeathTimeIndex ON VideoObjectModel(DeathTime) END";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeAddIndex = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            // Every script below is guarded by an existence check, so re-running a step on a
            // partly upgraded database does nothing harmful.
            currentVersion = 500002;
            upgradeVersion = 500003;
            script = @"IF EXISTS(SELECT 1  from sys.columns WHERE name='MaxSizeX' AND OBJECT_ID = 
						OBJECT_ID('[dbo].[VideoObjectModel]'))
					ALTER TABLE[dbo].[VideoObjectModel] DROP COLUMN[MaxSizeX]";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeRemoveMaxSizeX = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            script = @"IF EXISTS(SELECT 1  from sys.columns WHERE name = 'MaxSizeY' AND OBJECT_ID =
							OBJECT_ID('[dbo].[VideoObjectModel]'))
					ALTER TABLE[dbo].[VideoObjectModel] DROP COLUMN[MaxSizeY]";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeRemoveMaxSizeY = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            script = @"IF EXISTS(SELECT 1  from sys.columns WHERE name='AverageSpeed' AND OBJECT_ID = 
						OBJECT_ID('[dbo].[VideoObjectModel]'))
					ALTER TABLE[dbo].[VideoObjectModel] DROP COLUMN[AverageSpeed]";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeRemoveAvarageSpeed = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            script = @"IF NOT EXISTS(SELECT 1  from sys.columns WHERE name = 'PrimaryColor' AND OBJECT_ID =
							OBJECT_ID('[dbo].[VideoObjectModel]'))
					ALTER TABLE[dbo].[VideoObjectModel] ADD PrimaryColor INT NULL";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeAddVideoObjectPrimaryColor = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            // This step drops DeathTimeIndex created by the 500002 step and replaces it with
            // indexes led by HighlightTime.
            currentVersion = 500003;
            upgradeVersion = 500004;
            script = @"IF OBJECT_ID(N'[dbo].CameraDataObjectModel', N'U') IS NULL CREATE 
				TABLE[dbo].CameraDataObjectModel( 
				[ID] INT IDENTITY NOT NULL PRIMARY KEY, 
				[CameraId] [uniqueidentifier]  NOT NULL, 
				[LastReadTimestamp] [datetime] NOT NULL, 
				[Attributes] INT NULL, 
        [CreatedOn] [datetime] NOT NULL, 
				[ModifiedOn] [datetime] NOT NULL 
        ) ON[PRIMARY];";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeCreateTable = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            script = @"IF EXISTS(SELECT* FROM sys.indexes WHERE Name = 'DeathTimeIndex') 
					BEGIN DROP INDEX DeathTimeIndex ON VideoObjectModel END";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeDropIndex = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            script = @"IF NOT EXISTS(SELECT* FROM sys.indexes WHERE Name = 'TimeCameraIndex') 
				BEGIN CREATE NONCLUSTERED INDEX [TimeCameraIndex] ON[dbo].[VideoObjectModel] 
				( 
				  [HighlightTime] DESC, 
			    [CameraId] ASC 
				) 
				END ";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeAddTimeCameraIndex = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            // Column order follows the search filters: time range first, then camera, object type
            // and color.
            script = @"IF NOT EXISTS(SELECT* FROM sys.indexes WHERE Name = 'TimeCameraTypeColorIndex') 
				BEGIN CREATE NONCLUSTERED INDEX [TimeCameraTypeColorIndex] ON[dbo].[VideoObjectModel] 
				( 
				  [HighlightTime] DESC, 
			    [CameraId] ASC,  
				  [MainObjectType] ASC, 
				  [PrimaryColor] ASC 
				) 
				END ";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeAddCompositeIndex = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            currentVersion = 500004;
            upgradeVersion = 500005;
            script = @"IF NOT EXISTS(SELECT 1  from sys.columns WHERE name = 'SecondaryColor' AND OBJECT_ID =
				OBJECT_ID('[dbo].[VideoObjectModel]'))
				ALTER TABLE[dbo].[VideoObjectModel] ADD SecondaryColor INT NULL";
            Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem upgradeAddVideoObjectSecondaryColor = new Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem(currentVersion, upgradeVersion, script);

            // Items are added in ascending version order; within one step the list order is the
            // order the scripts appear.
            System.Collections.Generic.List<Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem> listOfUpgrades = new System.Collections.Generic.List<Genetec.Sdk.Plugin.Objects.DatabaseUpgradeItem>();

            listOfUpgrades.Add(upgradeDropImageTable);
            listOfUpgrades.Add(upgradeAddIndex);

            listOfUpgrades.Add(upgradeRemoveMaxSizeX);
            listOfUpgrades.Add(upgradeRemoveMaxSizeY);
            listOfUpgrades.Add(upgradeRemoveAvarageSpeed);
            listOfUpgrades.Add(upgradeAddVideoObjectPrimaryColor);

            listOfUpgrades.Add(upgradeCreateTable);
            listOfUpgrades.Add(upgradeDropIndex);
            listOfUpgrades.Add(upgradeAddTimeCameraIndex);
            listOfUpgrades.Add(upgradeAddCompositeIndex);

            listOfUpgrades.Add(upgradeAddVideoObjectSecondaryColor);

            Telvonex.LoggerRegistryConfig.Log.Debug("Upgrade scripts checked CameraData table");

            return listOfUpgrades;

        }

        public override System.Collections.Generic.IEnumerable<Genetec.Sdk.Plugin.Objects.DatabaseCleanupThreshold> GetDatabaseCleanupThresholds()
        {
            // A single threshold named "Regular" with a default of 90 days; DatabaseCleanup reacts
            // only to this name.
            yield return new Genetec.Sdk.Plugin.Objects.DatabaseCleanupThreshold("Regular", "Regular Cleanup", true, 90);
        }

        #region IDbManager
        public System.Collections.Generic.IEnumerable<ForensicSearchCommon.Models.VideoObject> GetVideoObjects(System.Collections.Generic.IList<System.Guid> selectedCameras, DateTime startDateTime, DateTime endDateTime, ForensicSearchServer.Persistence.Helpers.ObjectTypeFilter objectType, ForensicSearchCommon.Filters.ObjectColor vehicleColor, ForensicSearchCommon.Filters.ObjectColor upperBodyColor, ForensicSearchCommon.Filters.ObjectColor lowerBodyColor, int maxRows)
        {
            System.Collections.Generic.IList<ForensicSearchServer.Persistence.Models.VideoObjectModel> modelVideoObjects = videoObjectHandler.GetVideoObjects(selectedCameras, startDateTime, endDateTime, objectType, vehicleColor, upperBodyColor, lowerBodyColor, maxRows);
   
            return mapper.Map<System.Collections.Generic.IList<ForensicSearchServer.Persistence.Models.VideoObjectModel>, System.Collections.Generic.IList<ForensicSearchCommon.Models.VideoObject>>(modelVideoObjects);
        }

        public void CancelGetVideoObjectConnection()
        {
            videoObjectHandler.CancelGetVideoObjectConnection();
        }

        /// <summary>
        /// Any failure is only tracked and never rethrown, so the caller cannot tell a failed
        /// cleanup from a successful one.
        /// </summary>
        public override void DatabaseCleanup(string name, int retentionPeriod)
        {
            try
            {
                // Must match the threshold name in GetDatabaseCleanupThresholds; any other name is
                // ignored.
                if (name == "Regular")
                {
                    Telvonex.LoggerRegistryConfig.Log.Debug(string.Format("Cleanup database retentionPeriod {0} days", retentionPeriod));
                    // The cutoff is counted back from now in UTC, e.g. a retention of 90 days run
                    // at noon on day 100 removes records older than noon on day 10.
                    videoObjectHandler.DeleteVideoObjectWithRetentionDatetime(DateTime.UtcNow.AddDays(-retentionPeriod));
                    Telvonex.LoggerRegistryConfig.Log.Debug("Cleaned up database finished");
                }
            }
            catch (System.Exception ex)
            {
                Telvonex.ApplicationTracking.TrackerFactory.Instance.TrackException(ex, "DatabaseCleanup Failed");
            }
        }

        /// <summary>
        /// Reports Ready when a connection can be obtained and disposed at once; any exception
        /// while doing so counts as Error.
        /// </summary>
        public ForensicSearchServer.Persistence.Modules.DbStatus GetStatus()
        {
            try
            {
                using (connectionFactory.GetNewConnection())
                {
                    return ForensicSearchServer.Persistence.Modules.DbStatus.Ready;
                }
            }
            catch (Exception)
            {
                return ForensicSearchServer.Persistence.Modules.DbStatus.Error;
            }
        }

        /// <summary>
        /// Returns the camera's stored last-read time, or creates its row on first sight. A handler
        /// result of -1 means no row exists.
        /// </summary>
        public DateTime InitCameraData(Guid cameraId)
        {
            int rowCameraId = cameraDataHandler.CameraDataExists(cameraId, out DateTime time);
            if (rowCameraId == -1)
            {
                ForensicSearchCommon.Models.CameraDataObject cameraData = AddCameraDataObject(cameraId);
                rowCameraId = cameraData.ID;
                Telvonex.LoggerRegistryConfig.Log.Debug(string.Format("CameraData does not exist {0} row = {1}",  cameraId, rowCameraId));        
                // For a new camera this is the SQL Server minimum datetime, so reading starts from
                // the earliest time the column can hold.
                return cameraData.LastReadTimestamp;
            }
            else
            {
                Telvonex.LoggerRegistryConfig.Log.Debug(string.Format("CameraData FOUND {0} row = {1}", cameraId, rowCameraId));
                return GetLastReadTimestamp(rowCameraId);
            }
        }

        /// <summary>
        /// Writes only when the stored time differs from the new one, which avoids an update per
        /// poll when nothing moved. The row id comes from the existence lookup, so the camera row
        /// is expected to exist already, normally through InitCameraData.
        /// </summary>
        public void UpdateLatestTimestamp(DateTime time, Guid cameraId)
        {
            int rowCameraId = cameraDataHandler.CameraDataExists(cameraId, out DateTime timeInDB);
            if (timeInDB != time)
            {
                ForensicSearchCommon.Models.CameraDataObject cameraData = new ForensicSearchCommon.Models.CameraDataObject();
                cameraData.CameraId = cameraId;
                cameraData.ID = rowCameraId;
                cameraData.LastReadTimestamp = time;
                ForensicSearchServer.Persistence.Models.CameraDataObjectModel cameraDataModel = mapper.Map<ForensicSearchCommon.Models.CameraDataObject, ForensicSearchServer.Persistence.Models.CameraDataObjectModel>(cameraData);
                cameraDataHandler.Update(cameraDataModel);
            }
        }

        public int AddVideoObject(ForensicSearchCommon.Models.VideoObject videoObject)
        {
            // Returns 0 when mapping or insert fails; callers must treat a value below 1 as "not
            // stored" because the exception is only logged.
            int newId = 0;
            try
            {
                ForensicSearchServer.Persistence.Models.VideoObjectModel model = mapper.Map<ForensicSearchCommon.Models.VideoObject, ForensicSearchServer.Persistence.Models.VideoObjectModel>(videoObject);
                // Every new row is written with Version 1, whatever the incoming object carries.
                model.Version = 1;
                newId = videoObjectHandler.Insert(model);
                if (newId < 1)
                {
                    throw new System.Data.DataException("Add video object: Insert did not return valid index");
                }

            }
            catch (System.Exception e)
            {
                Telvonex.LoggerRegistryConfig.Log.Error("Error while adding video object" + e);
            }
            return newId;
        }

        #endregion

        private ForensicSearchCommon.Models.CameraDataObject AddCameraDataObject(Guid cameraId)
        {
            ForensicSearchCommon.Models.CameraDataObject newCameraData = new ForensicSearchCommon.Models.CameraDataObject();
            newCameraData.CameraId = cameraId;
            // DateTime.MinValue is outside the range of the SQL datetime column, so the
            // SqlDateTime minimum is used instead.
            newCameraData.LastReadTimestamp = (DateTime)System.Data.SqlTypes.SqlDateTime.MinValue;
            try
            {
                ForensicSearchServer.Persistence.Models.CameraDataObjectModel model = mapper.Map<ForensicSearchCommon.Models.CameraDataObject, ForensicSearchServer.Persistence.Models.CameraDataObjectModel>(newCameraData);
                int newId = cameraDataHandler.Insert(model);
                if (newId < 1)
                {
                    throw new System.Data.DataException("Add camera data: Insert did not return valid index");
                }
                // On a failed insert the ID is left unset, yet the object is still returned, so
                // the caller receives a camera data object with no database row.
                newCameraData.ID = newId;
            }
            catch (System.Exception e)
            {
                Telvonex.LoggerRegistryConfig.Log.Error("Error while adding cameraData" + e);
            }

            return newCameraData;
        }

        private DateTime GetLastReadTimestamp(int rowId)
        {
            return cameraDataHandler.GetLastReadTimestamp(rowId);
        }

        private void InitializeMapDbModels()
        {
            AutoMapper.MapperConfiguration config = new AutoMapper.MapperConfiguration(cfg =>
            {
                // The domain TimeStamp is taken from the row's CreatedOn; the reverse map does not
                // set CreatedOn from TimeStamp.
                cfg.CreateMap<ForensicSearchServer.Persistence.Models.VideoObjectModel, ForensicSearchCommon.Models.VideoObject>()
                .ForMember(dest => dest.TimeStamp, opt => opt.MapFrom(src => src.CreatedOn));

                cfg.CreateMap<ForensicSearchCommon.Models.VideoObject, ForensicSearchServer.Persistence.Models.VideoObjectModel>();

                //CameraDataObject
                cfg.CreateMap<ForensicSearchServer.Persistence.Models.CameraDataObjectModel, ForensicSearchCommon.Models.CameraDataObject>()
                   .ForMember(dest => dest.TimeStamp, opt => opt.MapFrom(src => src.CreatedOn));

                cfg.CreateMap<ForensicSearchCommon.Models.CameraDataObject, ForensicSearchServer.Persistence.Models.CameraDataObjectModel>();
            });
            mapper = new AutoMapper.Mapper(config);
        }

    }
}
