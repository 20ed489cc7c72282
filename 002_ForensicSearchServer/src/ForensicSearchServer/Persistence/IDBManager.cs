using System;
using System.Collections.Generic;
using ForensicSearchCommon.Filters;
using ForensicSearchCommon.Models;
using ForensicSearchServer.Persistence.Helpers;
using Genetec.Sdk.Entities;

namespace ForensicSearchServer.Persistence
{
    public enum DbStatus
    {
        Ready,
        Error
    }
}

namespace ForensicSearchServer.Persistence.Contracts
{
    /// <summary>
    /// IDbManager
    /// </summary>
    public interface IDbManager
    {
        DbStatus GetStatus();

        /// <summary>
        /// Returns a negative value when the insert fails.
        /// </summary>
        int AddVideoObject(VideoObject videoObject);

        /// <summary>
        /// Returns at most maxRows objects from the given cameras between the two times, matching
        /// the type and colour filters.
        /// </summary>
        IEnumerable<VideoObject> GetVideoObjects(IList<Guid> selectedCameras,
                                                 DateTime startDateTime,
                                                 DateTime endDateTime,
                                                 ObjectTypeFilter objectType,
                                                 ObjectColor vehicleColor,
                                                 ObjectColor upperBodyColor,
                                                 ObjectColor lowerBodyColor,
                                                 int maxRows);

        /// <summary>
        /// Stops a GetVideoObjects read that is in progress.
        /// </summary>
        void CancelGetVideoObjectConnection();

        /// <summary>
        /// Prepares stored data for the camera and returns its latest stored timestamp.
        /// </summary>
        DateTime InitCameraData(Guid cameraId);

        /// <summary>
        /// Records how far metadata for this camera has been processed.
        /// </summary>
        void UpdateLatestTimestamp(DateTime time, Guid cameraId);
    }
}
