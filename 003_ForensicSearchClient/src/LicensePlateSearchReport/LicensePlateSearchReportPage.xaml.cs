/*
 * Defines a report page that lists license plate results in time, camera, snapshot and plate
 * columns. Results are filtered by a camera entity selector, a time range and a custom license
 * plate filter. The custom filter is created lazily on the first read of CustomFilter and kept in
 * a field. Serialize and Deserialize move its string form to and from UTF-8 bytes, so they depend
 * on CustomFilter having been read first, since that is where the field gets set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Telvonex.ApplicationTracking;
using ForensicSearchCommon;
using ForensicSearchCommon.Communication;
using ForensicSearchCommon.Filters;
using Genetec.Sdk.Workspace.Pages;
using Genetec.Sdk.Workspace.Services;
using ForensicSearchClient.LicensePlateSearchReport.Filter;
using Genetec.Sdk;
namespace ForensicSearchClient.LicensePlateSearchReport
{
    [Page(typeof(LicensePlateSearchReportPageDescriptor))]
    public class LicensePlateSearchReportPage : ReportPage
    {

        /// <summary>
        /// Upper bounds for the snapshot column's image, applied to both width and height.
        /// </summary>
        private const int ImageMaxWidth = 500;
        private const int ImageMaxHeight = 500;

        private LicensePlateSearchReportFilterRedirect filter;

        #region Perperties

        /// <summary>
        /// Gets the list of fields to put in the report.
        /// </summary>
        public override List<ReportField> Fields
        {
            get
            {
                // A new list is built on each read. Time, Camera and License Plate are marked
                // IsSource; the snapshot column is not.
                return new List<ReportField>
                {
                    new ReportField
                    {
                        Name = "Time",
                        DisplayName = "Time",
                        Type = ReportFieldType.Time,
                        IsSource = true,
                        InitialWidth = 150
                    },

                    new ReportField
                    {
                        Name = "Camera",
                        DisplayName = "Camera",
                        Type = ReportFieldType.Entity,
                        IsSource = true,
                        InitialWidth = 200
                    },

                    new ReportField
                    {
                        Name = "IncidentImage",
                        DisplayName = "Snapshot",
                        Type = ReportFieldType.Image,
                        ImageMaxHeight = ImageMaxHeight,
                        ImageMaxWidth = ImageMaxWidth,
                        InitialWidth = 100
                    },

                    new ReportField
                    {
                        Name = "License Plate",
                        DisplayName = "License Plate",
                        Type = ReportFieldType.Text,
                        IsSource = true,
                        InitialWidth = 200
                    }

                };
            }
        }

        protected override bool DisplayEntityFilter => true;

        protected override bool DisplayTimeRangeFilter => true;

        protected override List<EntityType> EntityTypes
        {
            get
            {
                // Camera is the only entity type offered by the entity filter.
                return new List<EntityType>
                {
                    EntityType.Camera
                };
            }
        }

        protected override SortDescriptionCollection CustomSortDescriptionCollection
        {
            get
            {
                // Rows sort newest first by Time; this name must match the Name of the Time column
                // above.
                return new SortDescriptionCollection
                {
                    new SortDescription("Time", ListSortDirection.Descending)
                };
            }
        }

        protected override ReportFilter CustomFilter
        {
            get
            {
                // Created once, with the page's Workspace, and reused on later reads.
                return filter ?? (filter = new LicensePlateSearchReportFilterRedirect(Workspace));
            }
        }

        #endregion

        #region Override Methods

        protected override void Deserialize(byte[] data)
        {
            // Decodes as UTF-8 to match Serialize. An empty array gives an empty string, which the
            // filter treats as no saved data and fills with defaults.
            filter.FilterDataProxy = Encoding.UTF8.GetString(data);
        }

        protected override byte[] Serialize()
        {
            // If the filter fails to serialize, its data is an empty string and this returns an
            // empty array.
            return Encoding.UTF8.GetBytes(filter.FilterDataProxy);
        }
        #endregion
    }
}
