namespace ForensicSearchServer.Persistence.Contracts
{
    using System;
    using System.Collections.Generic;
    using ForensicSearchCommon.Filters;
    using ForensicSearchCommon.Models;
    using ForensicSearchServer.Persistence.Helpers;

    /// <summary>
    /// Manages database access for Video Objects
    /// </summary>
    public interface IDbManager
    {
        /// <summary>
        /// Get the status of the database - if there is a connection and at least one Video Object
        /// </summary>
        /// <returns><value>DbStatus.Error</value> if Forensic Search database is inaccessible. <value>DbStatus.Ready</value> if database is ready for processing</returns>
        DbStatus GetStatus();

        /// <summary>
        /// Add a Video Object to the database
        /// </summary>
        /// <param name="videoObject">Validated Video Object</param>
        /// <returns><value>ID</value> of added video object. <value>-1</value> if Add Failed, otherwise gets a new Exception with a text with the reason why it failed</returns>
        int AddVideoObject(VideoObject videoObject);

        /// <summary>
        /// Add a License Plate Object to the database
        /// </summary>
        /// <param name="licensePlateObject">Validated Video Object</param>
        /// <returns><value>ID</value> of added video object. <value>-1</value> if Add Failed, otherwise gets a new Exception with a text with the reason why it failed</returns>
        int AddLicensePlateObject(LicensePlateObject licensePlateObject);

        /// <summary>
        /// Get Video Objects that matches the arguments given
        /// </summary>
        /// <param name="selectedCameras">Camera GUIDs</param>
        /// <param name="startDateTime">Absolute closest time for earliest video objects</param>
        /// <param name="endDateTime">Absolute closest time for latest video objects</param>
        /// <param name="objectType">Type of objects Vehicle/Human or Both</param>
        /// <param name="vehicleColor">Selected vehicle color</param>
        /// <param name="upperBodyColor">Selected upper body color</param>
        /// <param name="lowerBodyColor">Selected lower body color</param>
        /// <returns>A collection of Video Objects</returns>
        IEnumerable<VideoObject> GetVideoObjects(
            IList<Guid> selectedCameras,
            DateTime startDateTime,
            DateTime endDateTime,
            ObjectTypeFilter objectType,
            ObjectColor vehicleColor,
            ObjectColor upperBodyColor,
            ObjectColor lowerBodyColor,
            int maxRows);

        /// <summary>
        /// Get License Plate Objects that matches the arguments given
        /// </summary>
        /// <param name="selectedCameras">Camera GUIDs</param>
        /// <param name="startDateTime">Absolute closest time for earliest License Plates</param>
        /// <param name="endDateTime">Absolute closest time for latest License Plates</param>
        /// <param name="licensePlate">The License Plate to find (string can be null or empty to get all)</param>
        /// <returns>A collection of License Plate Objects</returns>
        IEnumerable<LicensePlateObject> GetLicensePlateObjects(
            IList<Guid> selectedCameras,
            DateTime startDateTime,
            DateTime endDateTime,
            string licensePlate, int maxRows);

        /// <summary>
        /// Cancel an ongoing call to GetVideoObjects in another thread
        /// </summary>
        void CancelGetVideoObjectConnection();

        /// <summary>
        /// Cancel an ongoing call to GetLicensePlateObjects in another thread
        /// </summary>
        void CancelGetLicensePlateObjectsConnection();

        /// <summary>
        /// Attempt to get last written time from the database, but log in status if timestamp is empty or invalid.
        /// </summary>
        /// <param name="cameraId">A valid camera GUID</param>
        /// <returns>the absolute latest time if there is one</returns>
        DateTime InitCameraData(Guid cameraId);

        /// <summary>
        /// Attempt to update the absolute latest written time in the database
        /// </summary>
        /// <param name="time">the time</param>
        /// <param name="cameraId">A valid camera GUID</param>
        void UpdateLatestTimestamp(DateTime time, Guid cameraId);
    }
}
