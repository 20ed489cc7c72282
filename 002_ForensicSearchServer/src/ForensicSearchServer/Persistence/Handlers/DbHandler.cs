/*
 * Provides generic data access for one detection table, opening a fresh connection from the
 * injected factory on every call. Simple create, read, update and delete calls go through
 * DapperExtensions. The search methods build SQL text from camera, time, object-type and colour
 * filters, then read the rows by hand into models. Each of the two search methods stores its
 * running command's Cancel delegate in its own field, so the matching Cancel method can abort the
 * query while it is still reading. Afterwards the field is cleared only if it still holds that
 * same delegate. Retention deletion removes rows in repeated batches until none match.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Telvonex.LoggerRegistryConfig;
using Dapper;
using DapperExtensions;
using ForensicSearchServer.Persistence.Contracts;
using ForensicSearchServer.Persistence.Models;
using ForensicSearchCommon.Filters;
using ForensicSearchServer.Persistence.Helpers;
using KnownColor = Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.KnownColor;
using ObjectClassType = Telvonex.OptimizerCommon.Metadata.VideoObjectSearch.ObjectClassType;

namespace ForensicSearchServer.Persistence.Handlers
{
    /// <summary>
    /// The raw SQL in this class uses typeof(TDbModel).Name as the table name, so for those
    /// statements the model class name and the table name have to match.
    /// </summary>
    public abstract class DbHandler<TDbModel> where TDbModel : DbModel
    {
        private readonly IConnectionFactory mfactory;
        /// <summary>
        /// Cancel delegate of the video search command that is executing, or null when none is. It
        /// is written by GetVideoObjects and invoked by CancelGetVideoObjectConnection.
        /// </summary>
        private Action cancelVideoDataCommand;
        /// <summary>
        /// Cancel delegate of the license-plate search command that is executing, or null when none
        /// is. It is shared between GetLicensePlateObjects and
        /// CancelGetLicensePlateObjectConnection.
        /// </summary>
        private Action cancelLicensePlateDataCommand;

        protected DbHandler(IConnectionFactory factory)
        {
            mfactory = factory;
        }

        public virtual int Insert(TDbModel model)
        {
            using (var conn = mfactory.GetNewConnection())
            {
                // Both timestamps get the same UTC value on insert. DeleteWithRetentionDatetime
                // later compares ModifiedOn against its cutoff.
                model.ModifiedOn = model.CreatedOn = DateTime.UtcNow;

                return conn.Insert(model);
            }
        }

        public virtual bool Update(TDbModel model)
        {
            using (var conn = mfactory.GetNewConnection())
            {
                // Only ModifiedOn is refreshed. Because DeleteWithRetentionDatetime deletes by
                // ModifiedOn, an update also resets the row's age for that deletion.
                model.ModifiedOn = DateTime.UtcNow;

                return conn.Update(model);
            }
        }

        public virtual List<TDbModel> GetList()
        {
            using (var conn = mfactory.GetNewConnection())
            {
                return conn.GetList<TDbModel>().ToList();
            }
        }

        public virtual TDbModel Get(int id)
        {
            using (var conn = mfactory.GetNewConnection())
            {
                return conn.Get<TDbModel>(id);
            }
        }

        /// <summary>
        /// Returns the Id of the row for one camera, or -1 when no row matches. The row's
        /// LastReadTimestamp comes back through the out parameter, which stays DateTime.MinValue
        /// when nothing is found.
        /// </summary>
        public virtual int CameraDataExists(Guid selectedCamera, out DateTime lastReadTimestamp)
        {
            lastReadTimestamp = DateTime.MinValue;
            using (var conn = mfactory.GetNewConnection())
            {
                string sqlCommand = "SELECT ID, LastReadTimestamp FROM " + string.Format("{0} WHERE CameraId = '{1}' ", typeof(TDbModel).Name, selectedCamera);
                using (var reader = conn.ExecuteReader(sqlCommand))
                {
                    // The loop returns on the first row, so if several rows share the camera, only
                    // the first one the database returns is used.
                    while (reader.Read())
                    {
                        object[] elements = new object[2];
                        reader.GetValues(elements);

                        lastReadTimestamp = (DateTime)elements[1];

                        return (int)elements[0];
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Reads a CameraDataObjectModel row by Id whatever TDbModel is, so the rowId must come
        /// from that table.
        /// </summary>
        public virtual DateTime GetLastReadTimestamp(int rowId)
        {
            using (var conn = mfactory.GetNewConnection())
            {
                var cameraData = conn.Get<CameraDataObjectModel>(rowId);
                return cameraData.LastReadTimestamp;
            }
        }

        public virtual bool Delete(TDbModel model)
        {
            using (var conn = mfactory.GetNewConnection())
            {
                return conn.Delete(model);
            }
        }

        public virtual IList<TDbModel> GetListWithPredicate(IFieldPredicate predicate)
        {
            using (var conn = mfactory.GetNewConnection())
            {
                return conn.GetList<TDbModel>(predicate).ToList();
            }
        }

        /// <summary>
        /// Deletes every row whose ModifiedOn is at or before the cutoff in a single statement with
        /// a 300-second timeout. DeleteObjects, by contrast, filters on HighlightTime and works in
        /// batches.
        /// </summary>
        public virtual void DeleteWithRetentionDatetime(DateTime retentionDateTime)
        {
            using (var conn = mfactory.GetNewConnection())
            {

                var command = "DELETE FROM " + typeof(TDbModel).Name + " WHERE ModifiedOn <= " + "'" +
                              DateToSqlString(retentionDateTime) + "'";
                Log.Debug(command);
                var deletedRows = conn.Execute(command, commandTimeout: 300);
                Log.Debug(string.Format("Affected Rows: {0}", deletedRows));
            }
        }

        /// <summary>
        /// Builds one SELECT over VideoObjectModel that returns at most maxRows rows, newest
        /// HighlightTime first. Both time bounds are exclusive, any selected camera matches, and
        /// ObjectTypeSQL adds the optional type and colour clause. NOLOCK reads without taking
        /// shared locks, so rows from uncommitted transactions can appear.
        /// </summary>
        public virtual IList<VideoObjectModel> GetVideoObjects(IList<Guid> selectedCameras, DateTime startDateTime, DateTime endDateTime, ObjectTypeFilter objectType, ObjectColor vehicleColor, ObjectColor upperBodyColor, ObjectColor lowerBodyColor, int maxRows)
        {
            using (var conn = mfactory.GetNewConnection())
            {
                String getVideoObjectSql = string.Format("SELECT top({0}) ", maxRows) +
                                           "Id, CameraId, HighlightTime, MainObjectType, PrimaryColor, SecondaryColor, ObjectId, SourceId, HighlightBoundingRectLeft, HighlightBoundingRectTop, HighlightBoundingRectWidth, HighlightBoundingRectHeight, TravelDistance, BornTime, DeathTime, InnerHabitatWidth, InnerHabitatHeight, MotionMask32 "
                                           + " FROM VideoObjectModel " +
                                           " WITH(NOLOCK) WHERE ( VideoObjectModel.HighlightTime > '" +
                                           DateToSqlString(startDateTime) + "' AND VideoObjectModel.HighlightTime < '" +
                                           DateToSqlString(endDateTime) + "') AND (" +
                                           BuildCameraSQL("VideoObjectModel", selectedCameras) + ") " +
                                           ObjectTypeSQL(objectType, vehicleColor, upperBodyColor, lowerBodyColor) +
                                           "ORDER BY HighlightTime DESC;";
                Log.Debug(getVideoObjectSql);
                // A CommandTimeout of 0 lets the query run without a time limit, so
                // CancelGetVideoObjectConnection is the way to stop a long search.
                using (var command = new SqlCommand(getVideoObjectSql, conn) { CommandTimeout = 0 })
                {
                    Action cancelCommand = command.Cancel;
                    // The delegate is published before ExecuteReader, so a cancel request that
                    // arrives during the read reaches this command.
                    cancelVideoDataCommand = cancelCommand;
                    try
                    {
                        List<VideoObjectModel> resultList = new List<VideoObjectModel>();
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                resultList.Add(GetVideoModel(reader));
                            }
                        }

                        return resultList;
                    }
                    finally
                    {
                        // Clears the field only if it still holds this command's delegate. If
                        // another search has replaced it in the meantime, that newer delegate
                        // stays so its search can still be cancelled.
                        Interlocked.CompareExchange(ref cancelVideoDataCommand, null, cancelCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as GetVideoObjects against LicensePlateObjectModel, matching
        /// the plate text as a substring and selecting only four columns.
        /// </summary>
        public virtual IList<LicensePlateObjectModel> GetLicensePlateObjects(IList<Guid> selectedCameras, DateTime startDateTime, DateTime endDateTime, string licensePlate, int maxRows)
        {
            using (var conn = mfactory.GetNewConnection())
            {
                String getObjSql = string.Format("SELECT top({0}) ", maxRows) +
                                           "Id, CameraId, LicensePlate, HighlightTime FROM LicensePlateObjectModel " +
                                           " WITH(NOLOCK) WHERE ( LicensePlateObjectModel.HighlightTime > '" +
                                           DateToSqlString(startDateTime) + "' AND LicensePlateObjectModel.HighlightTime < '" +
                                           DateToSqlString(endDateTime) + "') AND (" +
                                           BuildCameraSQL("LicensePlateObjectModel", selectedCameras) + ") AND (LicensePlateObjectModel.LicensePlate LIKE @LicensePlate) " +
                                           "ORDER BY HighlightTime DESC;";
                Log.Debug(getObjSql);
                using (var command = new SqlCommand(getObjSql, conn) { CommandTimeout = 0 })
                {
                    // The plate text is passed as a parameter wrapped in % wildcards, so "AB1"
                    // matches any plate that contains AB1. An empty or null plate becomes "%%" and
                    // matches every plate.
                    command.Parameters.AddWithValue("@LicensePlate", "%" + licensePlate + "%");

                    Action cancelCommand = command.Cancel;
                    cancelLicensePlateDataCommand = cancelCommand;
                    try
                    {
                        List<LicensePlateObjectModel> resultList = new List<LicensePlateObjectModel>();
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                resultList.Add(GetLicensePlateModel(reader));
                            }
                        }

                        return resultList;
                    }
                    finally
                    {
                        Interlocked.CompareExchange(ref cancelLicensePlateDataCommand, null, cancelCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the video search command that last stored its delegate and does nothing when the
        /// field is null. The null-conditional reads the field once, so a clear that happens at the
        /// same moment cannot cause a call on null.
        /// </summary>
        public virtual void CancelGetVideoObjectConnection()
        {
            Log.Debug($"manager CancelGetVideoObjectConnection");
            cancelVideoDataCommand?.Invoke();
        }

        public virtual void CancelGetLicensePlateObjectConnection()
        {
            Log.Debug($"manager CancelGetLicensePlateObjectConnection");
            cancelLicensePlateDataCommand?.Invoke();
        }

        /// <summary>
        /// Deletes rows whose HighlightTime is at or before the cutoff in batches of at most
        /// 100000. The same statement is repeated, each time with a 300-second timeout, until a run
        /// affects no rows.
        /// </summary>
        public virtual void DeleteObjects(DateTime retentionDateTime)
        {
            Log.Debug("DeleteObjects: " + typeof (TDbModel).Name);
            using (var conn = mfactory.GetNewConnection())
            {
                
                int totalDeletedRows = 0;
                int deletedRows = 0;
                var command = "DELETE TOP (100000) FROM " + typeof(TDbModel).Name + " WHERE HighlightTime <= " + "'" +
                              DateToSqlString(retentionDateTime) + "'";

                Log.Debug(command);
                deletedRows = totalDeletedRows = conn.Execute(command, commandTimeout: 300);                

                // For example, 250000 matching rows give runs deleting 100000, 100000, 50000 and
                // then 0, which ends the loop with a total of 250000.
                while(deletedRows > 0)
                {
                    deletedRows = conn.Execute(command, commandTimeout: 300);
                    Log.Debug(string.Format("Still deleting, deleted rows: {0}", totalDeletedRows));
                    totalDeletedRows = totalDeletedRows + deletedRows;
                }
                Log.Debug(string.Format("Total deleted rows: {0}", totalDeletedRows));
            }
        }

        /// <summary>
        /// Maps one row by column name, and float columns are converted through their string form.
        /// SecondaryColor is the only column checked for DBNull, where it becomes 0. A NULL in any
        /// other column makes its cast throw.
        /// </summary>
        private VideoObjectModel GetVideoModel(SqlDataReader reader)
        {
                return new VideoObjectModel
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
                    SecondaryColor = reader["SecondaryColor"] == DBNull.Value ? 0 :(int)reader["SecondaryColor"],
                    SourceId = (string)reader["SourceId"],
                    TravelDistance = float.Parse(reader["TravelDistance"].ToString()),
                };
        }

        private LicensePlateObjectModel GetLicensePlateModel(SqlDataReader reader)
        {
            return new LicensePlateObjectModel
            {
                Id = (int) reader["Id"],
                CameraId = (Guid) reader["CameraId"],
                HighlightTime = (DateTime) reader["HighlightTime"],
                LicensePlate = (string) reader["LicensePlate"],
            };
        }

        /// <summary>
        /// Returns OR-ed MainObjectType terms for the chosen vehicle kinds, ANDed with the vehicle
        /// colour terms when any colour is set. It returns an empty string when no vehicle kind is
        /// chosen. For example, IsVehicle with no subtype flag, or all four subtype flags set,
        /// yields types 2, 5, 4, 6 and 3, while IsCar with IsBus alone yields 5 OR 4.
        /// </summary>
        private string AddVehicleObjectTypeCondition(ObjectTypeFilter objectType, ObjectColor vehicleColor)
        {
            string condition = string.Empty;
            bool newcondition = true;
            if ((objectType.IsVehicle && !objectType.IsCar && !objectType.IsBus && !objectType.IsTruck && !objectType.IsBike) ||
                (objectType.IsCar && objectType.IsBus && objectType.IsTruck && objectType.IsBike))
            {
                condition += AddObjectTypeCondition((int)ObjectClassType.Vehicle, ref newcondition);
            }

            bool allVehicleTypes = false;
            if (objectType.IsVehicle && !objectType.IsCar && !objectType.IsBus && !objectType.IsTruck && !objectType.IsBike)
            {
                allVehicleTypes = true;
            }
            
            if (objectType.IsCar || allVehicleTypes)
            {
                condition += AddObjectTypeCondition((int)ObjectClassType.Car, ref newcondition);
            }
            if (objectType.IsBus || allVehicleTypes)
            {
                condition += AddObjectTypeCondition((int)ObjectClassType.Bus, ref newcondition);
            }
            if (objectType.IsTruck || allVehicleTypes)
            {
                condition += AddObjectTypeCondition((int)ObjectClassType.Truck, ref newcondition);
            }
            if (objectType.IsBike || allVehicleTypes)
            {
                condition += AddObjectTypeCondition((int)ObjectClassType.Bike, ref newcondition);
            }

            string colorCondition = ColorSQL(vehicleColor);
            // Without a type term the colour filter is dropped as well, so a vehicle colour on its
            // own never restricts the results.
            if (condition == string.Empty)
            {
                return string.Empty;
            }
            if (condition != string.Empty && colorCondition != string.Empty)
            {
                return " ( " + condition + " )  AND ( " + colorCondition + " ) ";
            }
            else if (condition != string.Empty)
            {
                return condition;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Appends one parenthesised equality term. The first call opens with " ( " and flips the
        /// shared flag, and later calls open with " OR ( ", so successive calls that share one flag
        /// form a single OR chain.
        /// </summary>
        private string AddObjectTypeCondition(int value, ref bool firstCondition)
        {
            string condition = string.Empty;
            if (firstCondition)
            {
                condition += " ( ";
                firstCondition = false;
            }
            else
            {
                condition += " OR ( ";
            }

            condition += string.Format(" VideoObjectModel.MainObjectType = '{0}' ) ", value);
            return condition;
        }

        /// <summary>
        /// Builds an OR chain of colour terms, one for each flag set on the filter. The terms test
        /// PrimaryColor, or SecondaryColor when secondaryColor is true. A null filter or a filter
        /// with no flag set yields an empty string. For example, IsBlack with IsRed gives
        /// PrimaryColor = '2' OR PrimaryColor = '4'.
        /// </summary>
        private string ColorSQL(ObjectColor vehicleColor, bool secondaryColor = false)
        {
            string condition = string.Empty;
            bool newcondition = true;
            if (vehicleColor != null)
            {
                if (vehicleColor.IsBlack)
                {
                    condition += AddColorCondition((int)KnownColor.Black, ref newcondition, secondaryColor);
                }
                if (vehicleColor.IsBlue)
                {
                    condition += AddColorCondition((int)KnownColor.Blue, ref newcondition, secondaryColor);
                }
                if (vehicleColor.IsGray)
                {
                    condition += AddColorCondition((int)KnownColor.Gray, ref newcondition, secondaryColor);
                }
                if (vehicleColor.IsGreen)
                {
                    condition += AddColorCondition((int)KnownColor.Green, ref newcondition, secondaryColor);
                }
                if (vehicleColor.IsRed)
                {
                    condition += AddColorCondition((int)KnownColor.Red, ref newcondition, secondaryColor);
                }
                if (vehicleColor.IsWhite)
                {
                    condition += AddColorCondition((int)KnownColor.White, ref newcondition, secondaryColor);
                }
                if (vehicleColor.IsYellow)
                {
                    condition += AddColorCondition((int)KnownColor.Yellow, ref newcondition, secondaryColor);
                }
                if (vehicleColor.IsBeige)
                {
                    condition += AddColorCondition((int)KnownColor.Beige, ref newcondition, secondaryColor);                
                }
            }
            return condition;
        }

        /// <summary>
        /// Each term compares the colour column to the code as a quoted literal, in the same way
        /// AddObjectTypeCondition quotes type codes.
        /// </summary>
        private string AddColorCondition(int value, ref bool firstCondition, bool secondaryColor)
        {
            string condition = string.Empty;
            if (firstCondition)
            {
                condition += " ( ";
                firstCondition = false;
            }
            else
            {
                condition += " OR ( ";
            }

            var colorString = "PrimaryColor";
            if (secondaryColor)
            {
                colorString = "SecondaryColor";
            }

            condition += string.Format(" VideoObjectModel.{0} = '{1}' ) ", colorString, value);
            return condition;
        }

        /// <summary>
        /// Produces the clause appended after the camera filter. It is empty when objectType is
        /// null or nothing is selected; otherwise it is " AND ( ... ) ", joining the vehicle clause
        /// with the human, face and license-plate terms by OR.
        /// </summary>
        private string ObjectTypeSQL(ObjectTypeFilter objectType, ObjectColor vehicleColor, ObjectColor upperBodyColor, ObjectColor lowerBodyColor)
        {
            string condition = string.Empty;
            if (objectType != null)
            {
                // This flag is shared by the human, face and plate terms below so they chain with
                // OR, while the vehicle clause keeps its own flag inside
                // AddVehicleObjectTypeCondition.
                bool newcondition = true;
                string vehicleCondition = AddVehicleObjectTypeCondition(objectType, vehicleColor);
                if (objectType.IsHuman)
                {
                    condition += AddObjectTypeCondition((int)ObjectClassType.Human, ref newcondition);
                    string humanColorCondition = string.Empty;
                    // Upper-body colour is matched against PrimaryColor and lower-body colour
                    // against SecondaryColor. When both are set they are ANDed; when only one is
                    // set, that one is used alone.
                    string upperbodyCondition = ColorSQL(upperBodyColor, false);
                    string lowerbodyCondition = ColorSQL(lowerBodyColor, true);
                    if (upperbodyCondition != string.Empty && lowerbodyCondition != string.Empty)
                    {
                        humanColorCondition = " ( " + upperbodyCondition + " ) AND ( " + lowerbodyCondition + " ) ";
                    }
                    else if (upperbodyCondition == string.Empty)
                    {
                        humanColorCondition = lowerbodyCondition;
                    }
                    else if (lowerbodyCondition == string.Empty)
                    {
                        humanColorCondition = upperbodyCondition;
                    }
                    if(humanColorCondition != string.Empty)
                    {
                        // The colour filter binds only to the human term. For example, human with
                        // a red upper body plus face gives ((human AND red)) OR face.
                        condition = " ( ( " + condition + " AND ( " + humanColorCondition + " ) ) ) ";                        
                    }
                }
                if (objectType.IsFace)
                {
                    condition += AddObjectTypeCondition((int)ObjectClassType.Face, ref newcondition);
                }
                if (objectType.IsLicensePlate)
                {
                    condition += AddObjectTypeCondition((int)ObjectClassType.LicensePlate, ref newcondition);
                }
                if (vehicleCondition != string.Empty && condition != string.Empty)
                {
                    return " AND ( " + vehicleCondition + " OR " + condition + " ) ";
                }
                else if (condition != string.Empty)
                {
                    return " AND ( " + condition + " ) ";
                }
                else if (vehicleCondition != string.Empty)
                {
                    return " AND ( " + vehicleCondition + " ) ";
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

        /// <summary>
        /// Produces an OR chain of CameraId equality terms, one per camera in list order. The list
        /// must hold at least one camera, because index 0 is read directly. The callers wrap the
        /// result in parentheses so the OR stays inside the camera filter.
        /// </summary>
        private string BuildCameraSQL(string model, IList<Guid> selectedCameras)
        {
            string retVal = string.Format(" {0}.CameraId = '{1}' ", model, selectedCameras[0]);
            foreach (Guid cam in selectedCameras.Skip(1))
            {
                retVal += string.Format(" OR {0}.CameraId = '{1}' ", model, cam);
            }
            return retVal;
        }

        /// <summary>
        /// The invariant culture keeps digits and separators fixed whatever the server's regional
        /// settings are. The pattern is millisecond-precise, with a colon before the milliseconds.
        /// </summary>
        private string DateToSqlString(DateTime date)
        {
            return  date.ToString("yyyy-MM-dd HH:mm:ss:fff",  System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
