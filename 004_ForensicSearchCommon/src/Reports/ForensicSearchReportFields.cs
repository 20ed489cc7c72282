/*
 * Fixed report column names as compile-time constants, so every use refers to the same spelling.
 */
namespace ForensicSearchCommon.Reports
{
    /// <summary>
    /// Forensic Search report fields that we will use everywhere
    /// </summary>
    public class ForensicSearchReportFields
    {
        /// <summary>
        /// Const values are copied into calling assemblies at build time, so changing one needs
        /// those assemblies rebuilt.
        /// </summary>
        public const string Camera = "Camera";
        public const string Time = "Time";
        public const string Type = "Type";
        public const string Color = "Color";
        public const string TravelDistance = "TravelDistance";
        public const string AverageSpeed = "AverageSpeed";
        public const string IncidentImage = "IncidentImage";
        public const string ObjectId = "ObjectId";
        public const string Duration = "Duration";
    }
}
