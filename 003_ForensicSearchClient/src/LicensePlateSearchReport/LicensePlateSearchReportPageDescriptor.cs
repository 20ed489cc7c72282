/*
 * Describes the license plate search page to the workspace: its name, icons, type and category
 * identifiers, and when it may be offered.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ForensicSearchCommon;
using Genetec.Sdk.Workspace.Pages;

namespace ForensicSearchClient.LicensePlateSearchReport
{
    public class LicensePlateSearchReportPageDescriptor : PageDescriptor
    {
        /// <summary>
        /// Each read builds a new bitmap from an image embedded in the ForensicSearchClient
        /// assembly: the 24x24 file for the icon, the 64x64 one for the thumbnail.
        /// </summary>
        public override ImageSource Icon
        {
            get { return new BitmapImage(new Uri("pack://application:,,,/ForensicSearchClient;component/Resources/telvonex_license_plate_search_for_genetec_24x24.png", UriKind.RelativeOrAbsolute)); }
        }

        public override ImageSource Thumbnail
        {
            get { return new BitmapImage(new Uri("pack://application:,,,/ForensicSearchClient;component/Resources/telvonex_license_plate_search_for_genetec_64x64.png", UriKind.RelativeOrAbsolute)); }
        }

        public override string Name => "Telvonex license plate search";

        public override Guid Type => Globals.LicensePlateSearchReportGuid;

        public override Guid CategoryId => new Guid("{789E8929-5211-47bc-B834-2F27513D332C}");

        /// <summary>
        /// The page is offered only while m_sdk reports a live connection.
        /// </summary>
        public override bool HasPrivilege()
        {
            return m_sdk.IsConnected;
        }
    }
}
