using Telvonex.LoggerRegistryConfig;
using Dapper;
using DapperExtensions;
using ForensicSearchCommon.Filters;
using ForensicSearchServer.Persistence.Contracts;
using ForensicSearchServer.Persistence.Helpers;
using ForensicSearchServer.Persistence.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace ForensicSearchServer.Persistence.Handlers
{
    /// <summary>
    /// Base for per-table handlers; the SQL built here uses the model type name as the table name,
    /// so TDbModel's class name must match its table.
    /// </summary>
    public abstract class DbHandler<TDbModel> where TDbModel : DbModel
    {
        private readonly IConnectionFactory mfactory;

        protected DbHandler(IConnectionFactory factory)
        {
            mfactory = factory;
        }

        public virtual int Insert(TDbModel model)
        {
            using (var connection = mfactory.GetNewConnection())
            {
                // Both stamps get the same instant, so a fresh row has CreatedOn equal to
                // ModifiedOn.
                model.ModifiedOn = model.CreatedOn = DateTime.UtcNow;
                return connection.Insert(model);
            }
        }

        public virtual bool Update(TDbModel model)
        {
            using (var connection = mfactory.GetNewConnection())
            {
                model.ModifiedOn = DateTime.UtcNow;
                return connection.Update(model);
            }
        }

        public virtual List<TDbModel> GetList()
        {
            using (var connection = mfactory.GetNewConnection())
            {
                return connection.GetList<TDbModel>().ToList();
            }
        }

        public virtual TDbModel Get(int id)
        {
            using (var connection = mfactory.GetNewConnection())
            {
                return connection.Get<TDbModel>(id);
            }
        }

        /// <summary>
        /// Check whether a camera already exists in the database
        /// </summary>
        /// <param name="selectedCamera"></param>
        /// <returns>Table ID if found else -1</returns>
        public virtual int CameraDataExists(Guid selectedCamera, out DateTime lastReadTimestamp)
        {
            lastReadTimestamp = DateTime.MinValue;
            using (var connection = mfactory.GetNewConnection())
            {
                // The table name comes from typeof(TDbModel).Name; only the camera id is a
                // parameter.
                string selectSql = "SELECT ID, LastReadTimestamp FROM " + string.Format("{0} WHERE CameraId = @CameraId ", typeof(TDbModel).Name);
                using (IDataReader idr = connection.ExecuteReader(selectSql, new { CameraId = selectedCamera }))
                {
                    // Only the first matching row is used; if several rows share a CameraId, the
                    // others are ignored.
                    while (idr.Read())
                    {
                        object[] objectArray = new object[2];
                        idr.GetValues(objectArray);
                        // A NULL LastReadTimestamp would make this cast throw, since GetValues
                        // yields DBNull.
                        lastReadTimestamp = (DateTime)objectArray[1];
                        return (int)objectArray[0];
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Check last read timestamp
        /// </summary>
        /// <param name="rowId"></param>
        /// <returns>LastReadtimestamp according to given row id</returns>
        public virtual DateTime GetLastReadTimestamp(int rowId)
        {
            using (var connection = mfactory.GetNewConnection())
            {
                // Reads CameraDataObjectModel whatever TDbModel is; a missing row makes Get return
                // null and this line throw.
                return connection.Get<CameraDataObjectModel>(rowId).LastReadTimestamp;
            }
        }

        public virtual bool Delete(TDbModel model)
        {
            using (var connection = mfactory.GetNewConnection())
            {
                return connection.Delete(model);
            }
        }

        public virtual IList<TDbModel> GetListWithPredicate(IFieldPredicate predicate)
        {
            using (var connection = mfactory.GetNewConnection())
            {
                return connection.GetList<TDbModel>(predicate).ToList();
            }
        }

        public virtual void DeleteWithRetentionDatetime(DateTime retentionDateTime)
        {
            using (var connection = mfactory.GetNewConnection())
            {
                // Retention here is measured on ModifiedOn, so rows updated recently survive even
                // if created long ago.
                string sql = "DELETE FROM " + typeof(TDbModel).Name + " WHERE ModifiedOn <= @RetentionDateTime";
                Log.Debug(sql);
                // 300 is the command timeout in seconds, for large purges.
                int deleted = connection.Execute(sql, new { RetentionDateTime = retentionDateTime }, null, 300);
                Log.Debug($"Affected Rows: {deleted}");
            }
        }

        /// <summary>
        /// Holds the last query command so a cancel request from another thread can reach it;
        /// concurrent searches overwrite each other's command here.
        /// </summary>
        private SqlCommand getVideoDataCommand;

        public virtual IList<VideoObjectModel> GetVideoObjects(IList<Guid> selectedCameras, DateTime startDateTime, DateTime endDateTime, ObjectTypeFilter objectType, ObjectColor vehicleColor, ObjectColor upperBodyColor, ObjectColor lowerBodyColor, int maxRows)
        {
            var videoObjectList = new List<VideoObjectModel>();
            using (var connection = mfactory.GetNewConnection())
            {
                // Cameras and times are passed as parameters, but object type and colour values
                // are inlined into the SQL as literals.
                string sql = "SELECT top(@MaxRows) " + "Id, CameraId, HighlightTime, MainObjectType, PrimaryColor, SecondaryColor, ObjectId, SourceId, HighlightBoundingRectLeft, HighlightBoundingRectTop, HighlightBoundingRectWidth, HighlightBoundingRectHeight, TravelDistance, BornTime, DeathTime, InnerHabitatWidth, InnerHabitatHeight, MotionMask32 " +
                    " FROM VideoObjectModel " +
                    " WITH(NOLOCK) " +
                    "WHERE ( VideoObjectModel.HighlightTime > @StartDateTime " +
                    "AND VideoObjectModel.HighlightTime < @EndDateTime) " +
                    "AND (" + BuildCameraSQL(selectedCameras) + ") " +
                    ObjectTypeSQL(objectType, vehicleColor, upperBodyColor, lowerBodyColor) +
                    "ORDER BY HighlightTime DESC;";

                Log.Debug(sql);

                // CommandTimeout 0 means no timeout; the query runs until it finishes or is
                // cancelled.
                getVideoDataCommand =  new SqlCommand(sql, connection) { CommandTimeout = 0 };
                getVideoDataCommand.Parameters.AddWithValue("@MaxRows", maxRows);
                getVideoDataCommand.Parameters.AddWithValue("@StartDateTime", startDateTime);
                getVideoDataCommand.Parameters.AddWithValue("@EndDateTime", endDateTime);
                // Parameter names @Camera0..@CameraN-1 must match those produced by
                // BuildCameraSQL.
                for (int i = 0; i < selectedCameras.Count; i++)
                {
                    getVideoDataCommand.Parameters.AddWithValue("@Camera" + i, selectedCameras[i]);
                }
                using (SqlDataReader reader = getVideoDataCommand.ExecuteReader())
                {
                    while(reader.Read())
                    {
                        videoObjectList.Add(GetVideoModel(reader));
                    }
                }
            }

            return videoObjectList;
        }

        //CancelGetVideoObjectConnection
        public virtual void CancelGetVideoObjectConnection()
        {
            Log.Debug($"manager CancelGetVideoObjectConnection");
            // Throws a NullReferenceException if no search has run yet, since the field is only
            // set in GetVideoObjects.
            getVideoDataCommand.Cancel();                    
        }

        public virtual void DeleteVideoObjectWithRetentionDatetime(DateTime retentionDateTime)
        {
            using (var connection = mfactory.GetNewConnection())
            {
                int total = 0;
                // Deletes in batches of 100000 so each statement stays short; the loop ends once a
                // batch removes no rows.
                string sql = "DELETE TOP (100000) FROM " + "VideoObjectModel" + " WHERE HighlightTime <= @RetentionDateTime";
                var parameters = new { RetentionDateTime = retentionDateTime };
                Log.Debug(sql);
                int deleted = connection.Execute(sql, parameters, null, 300);
                total = deleted;
                while (deleted > 0)
                {
                    deleted = connection.Execute(sql, parameters, null, 300);
                    // Logged before adding the current batch, so the count shown lags by one
                    // batch.
                    Log.Debug($"Still deleting, deleted rows: {total}");
                    total = total + deleted;
                }
                Log.Debug($"Total deleted rows: {total}");
            }
        }

        /// <summary>
        /// The float columns go through ToString and float.Parse, which parse in the current
        /// culture; a decimal comma culture could misread values.
        /// </summary>
        private VideoObjectModel GetVideoModel(SqlDataReader reader) => new VideoObjectModel
        {
            Id = (int)reader["Id"],
            BornTime = (DateTime)reader["BornTime"],
            CameraId = (Guid)reader["CameraId"],
            DeathTime = (DateTime)reader["DeathTime"],
            HighlightBoundingRectHeight = float.Parse(reader["HighlightBoundingRectHeight"].ToString()),
            HighlightBoundingRectLeft = float.Parse(reader["HighlightBoundingRectLeft"].ToString()),
            HighlightBoundingRectTop = float.Parse(reader["HighlightBoundingRectTop"].ToString()),
            HighlightBoundingRectWidth = float.Parse(reader["HighlightBoundingRectWidth"].ToString()),
            HighlightTime = (DateTime)reader["HighlightTime"],
            InnerHabitatHeight = float.Parse(reader["InnerHabitatHeight"].ToString()),
            InnerHabitatWidth = float.Parse(reader["InnerHabitatWidth"].ToString()),
            MainObjectType = (int)reader["MainObjectType"],
            MotionMask32 = (byte[])reader["MotionMask32"],
            ObjectId = (int)reader["ObjectId"],
            PrimaryColor = (int)reader["PrimaryColor"],
            SecondaryColor = reader["SecondaryColor"] == DBNull.Value ? 0 : (int)reader["SecondaryColor"],
            SourceId = (string)reader["SourceId"],
            TravelDistance = float.Parse(reader["TravelDistance"].ToString())
        };

        /// <summary>
        /// Builds the vehicle subtype OR list plus optional colour filter, or an empty string if no
        /// vehicle type applies.
        /// </summary>
        private string AddVehicleObjectTypeCondition(ObjectTypeFilter objectType, ObjectColor vehicleColor)
        {
            string result = string.Empty;
            bool firstCondition = true;
            // The generic Vehicle type is matched when only "vehicle" is set or when all four
            // subtypes are set.
            if ((objectType.IsVehicle && !objectType.IsCar && !objectType.IsBus && !objectType.IsTruck && !objectType.IsBike) || (objectType.IsCar && objectType.IsBus && objectType.IsTruck && objectType.IsBike))
            {
                result += AddObjectTypeCondition((int)ObjectTypeFilter.VehicleType.Vehicle, ref firstCondition);
            }
            bool vehicleAddIfNothingSelected = false;
            // With only "vehicle" selected, every subtype is also matched, so the result is
            // Vehicle OR Car OR Bus OR Truck OR Bike.
            if (objectType.IsVehicle && !objectType.IsCar && !objectType.IsBus && !objectType.IsTruck && !objectType.IsBike)
            {
                vehicleAddIfNothingSelected = true;
            }
            if (objectType.IsCar || vehicleAddIfNothingSelected)
            {
                result += AddObjectTypeCondition((int)ObjectTypeFilter.VehicleType.Car, ref firstCondition);
            }
            if (objectType.IsBus || vehicleAddIfNothingSelected)
            {
                result += AddObjectTypeCondition((int)ObjectTypeFilter.VehicleType.Bus, ref firstCondition);
            }
            if (objectType.IsTruck || vehicleAddIfNothingSelected)
            {
                result += AddObjectTypeCondition((int)ObjectTypeFilter.VehicleType.Truck, ref firstCondition);
            }
            if (objectType.IsBike || vehicleAddIfNothingSelected)
            {
                result += AddObjectTypeCondition((int)ObjectTypeFilter.VehicleType.Bike, ref firstCondition);
            }
            string color = ColorSQL(vehicleColor);
            if (result == string.Empty)
            {
                return string.Empty;
            }
            else if (result != string.Empty && color != string.Empty)
            {
                return " ( " + result + " )  AND ( " + color + " ) ";
            }
            else if (result != string.Empty)
            {
                return result;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The first call opens with "(", later ones with "OR (", so repeated calls chain into one
        /// OR list; the flag is shared by ref.
        /// </summary>
        private string AddObjectTypeCondition(int value, ref bool firstCondition)
        {
            string result = string.Empty;
            if (firstCondition)
            {
                result += " ( ";
                firstCondition = false;
            }
            else
            {
                result += " OR ( ";
            }
            result += $" VideoObjectModel.MainObjectType = '{value}' ) ";
            return result;
        }

        /// <summary>
        /// A null colour object or no colour flags gives an empty string, meaning no colour filter.
        /// </summary>
        private string ColorSQL(ObjectColor vehicleColor, bool secondaryColor = false)
        {
            string result = string.Empty;
            bool firstCondition = true;
            if (vehicleColor != null)
            {
                if (vehicleColor.IsBlack)
                {
                    result += AddColorCondition((int)ObjectColor.ColorType.Black, ref firstCondition, secondaryColor);
                }
                if (vehicleColor.IsBlue)
                {
                    result += AddColorCondition((int)ObjectColor.ColorType.Blue, ref firstCondition, secondaryColor);
                }
                if (vehicleColor.IsGray)
                {
                    result += AddColorCondition((int)ObjectColor.ColorType.Gray, ref firstCondition, secondaryColor);
                }
                if (vehicleColor.IsGreen)
                {
                    result += AddColorCondition((int)ObjectColor.ColorType.Green, ref firstCondition, secondaryColor);
                }
                if (vehicleColor.IsRed)
                {
                    result += AddColorCondition((int)ObjectColor.ColorType.Red, ref firstCondition, secondaryColor);
                }
                if (vehicleColor.IsWhite)
                {
                    result += AddColorCondition((int)ObjectColor.ColorType.White, ref firstCondition, secondaryColor);
                }
                if (vehicleColor.IsYellow)
                {
                    result += AddColorCondition((int)ObjectColor.ColorType.Yellow, ref firstCondition, secondaryColor);
                }
            }
            return result;
        }

        private string AddColorCondition(int value, ref bool firstCondition, bool secondaryColor)
        {
            string result = string.Empty;
            if (firstCondition)
            {
                result += " ( ";
                firstCondition = false;
            }
            else
            {
                result += " OR ( ";
            }
            // Upper body and vehicle colours use PrimaryColor; lower body colour uses
            // SecondaryColor.
            var colorType = "PrimaryColor";
            if (secondaryColor)
                colorType = "SecondaryColor";
            result += $" VideoObjectModel.{colorType} = '{value}' ) ";
            return result;
        }

        private string ObjectTypeSQL(ObjectTypeFilter objectType, ObjectColor vehicleColor, ObjectColor upperBodyColor, ObjectColor lowerBodyColor)
        {
            string objectTypeSQL = string.Empty;
            if (objectType != null)
            {
                bool firstCondition = true;
                var vehicleTypeStr = AddVehicleObjectTypeCondition(objectType, vehicleColor);
                // Human is added to the OR list first, so a human colour filter wraps only the
                // human condition.
                if (objectType.IsHuman)
                {
                    objectTypeSQL += AddObjectTypeCondition((int)ObjectTypeFilter.ObjectType.Human, ref firstCondition);
                    string extraColorCondition = string.Empty;
                    string upperBodyColorCondition = ColorSQL(upperBodyColor);
                    string lowerBodyColorCondition = ColorSQL(lowerBodyColor, true);
                    if (upperBodyColorCondition != string.Empty && lowerBodyColorCondition != string.Empty)
                    {
                        extraColorCondition = " ( " + upperBodyColorCondition + " ) AND ( " + lowerBodyColorCondition + " ) ";
                    }
                    else if (upperBodyColorCondition == string.Empty)
                    {
                        extraColorCondition = lowerBodyColorCondition;
                    }
                    else if (lowerBodyColorCondition == string.Empty)
                    {
                        extraColorCondition = upperBodyColorCondition;
                    }
                    if (extraColorCondition != string.Empty)
                    {
                        // The whole human part is wrapped so that Face or LicensePlate terms added
                        // later join it by OR, not the AND.
                        objectTypeSQL = " ( ( " + objectTypeSQL + " AND ( " + extraColorCondition + " ) ) ) ";
                    }
                }
                if (objectType.IsFace)
                {
                    objectTypeSQL += AddObjectTypeCondition((int)ObjectTypeFilter.ObjectType.Face, ref firstCondition);
                }
                if (objectType.IsLicensePlate)
                {
                    objectTypeSQL += AddObjectTypeCondition((int)ObjectTypeFilter.ObjectType.LicensePlate, ref firstCondition);
                }
                // The result starts with " AND " so it can be appended right after the camera
                // clause; a null filter adds no condition.
                if (vehicleTypeStr != string.Empty && objectTypeSQL != string.Empty)
                {
                    return " AND ( " + vehicleTypeStr + " OR " + objectTypeSQL + " ) ";
                }
                else if (objectTypeSQL != string.Empty)
                {
                    return " AND ( " + objectTypeSQL + " ) ";
                }
                else if (vehicleTypeStr != string.Empty)
                {
                    return " AND ( " + vehicleTypeStr + " ) ";
                }
            }
            return string.Empty;
        }

        private string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        private string BuildCameraSQL(IList<Guid> selectedCameras)
        {
            string cameraSQL = " VideoObjectModel.CameraId = @Camera0 ";
            for (int i = 1; i < selectedCameras.Count; i++)
            {
                cameraSQL += $" OR VideoObjectModel.CameraId = @Camera{i} ";
            }
            return cameraSQL;
        }

        private string DateToSqlString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss:fff", CultureInfo.InvariantCulture);
        }
    }
}
