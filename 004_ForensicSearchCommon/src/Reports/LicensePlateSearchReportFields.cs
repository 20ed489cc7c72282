/*
 * Fixed text labels for the license-plate report's columns; only the plate label contains a space.
 */
namespace ForensicSearchCommon.Reports
{
  public  class LicensePlateSearchReportFields
    {
         public const string Camera = "Camera";
         public const string Time = "Time";
         public const string LicensePlate = "License Plate";
         public const string IncidentImage = "IncidentImage";

    }
}
