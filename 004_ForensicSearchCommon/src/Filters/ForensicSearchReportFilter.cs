using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ForensicSearchCommon.Filters
{
    /// <summary>
    /// Forensic search report filter for everything from the Genetec added plugins we want to keep
    /// </summary>
    [Serializable]
    [DataContract]
    public class ForensicSearchReportFilter
    {
        // Object Types
        [DataMember]
        public bool IsHuman { get; set; }
        /// <summary>
        /// DataMember names form the saved contract, so renaming a property makes previously saved
        /// filters lose that value.
        /// </summary>
        [DataMember]
        public bool IsVehicle { get; set; }
        [DataMember]
        public bool IsBike { get; set; }
        [DataMember]
        public bool IsBus { get; set; }
        [DataMember]
        public bool IsCar { get; set; }
        [DataMember]
        public bool IsTruck { get; set; }
        [DataMember]
        public bool IsFace { get; set; }
        [DataMember]
        public bool IsLicensePlate { get; set; }

        // Colors
        [DataMember]
        public bool IsBlack { get; set; }

        /// <summary>
        /// ObjectColor members are reference types and can be null when a filter is created or
        /// deserialized without them.
        /// </summary>
        [DataMember]
        public ObjectColor UpperBodyColor { get; set; }

        [DataMember]
        public ObjectColor LowerBodyColor { get; set; }

        [DataMember]
        public ObjectColor VehicleColor { get; set; }

        // Report Options
        [DataMember]
        public int CameraGuidsSelectedIndex { get; set; }
        /// <summary>
        /// Areas are in 32x32 mask cells, and each one carries its own camera Guid. The list can be
        /// null.
        /// </summary>
        [DataMember]
        public List<SelectionRectangle> CameraSelectionAreas { get; set; }

        /// <summary>
        /// Nullable, so null (never set) is kept distinct from an explicit false.
        /// </summary>
        [DataMember]
        public bool? IncludeImages { get; set; }

        // Expanded states
        [DataMember]
        public bool IsObjectTypeExpanded { get; set; }
        [DataMember]
        public bool IsOptionsExpanded { get; set; }
        [DataMember]
        public bool IsRegionOfInterestExpanded { get; set; }
    }

    /// <summary>
    /// Object color listing
    /// </summary>
    [Serializable]
    [DataContract]
    public class ObjectColor
    {
        [DataMember]
        public bool IsBlack { get; set; }

        [DataMember]
        public bool IsGray { get; set; }

        [DataMember]
        public bool IsRed { get; set; }

        [DataMember]
        public bool IsYellow { get; set; }

        [DataMember]
        public bool IsBeige { get; set; }

        [DataMember]
        public bool IsBlue { get; set; }

        [DataMember]
        public bool IsGreen { get; set; }

        [DataMember]
        public bool IsWhite { get; set; }
    }

    /// <summary>
    /// A rectangle for the region of interest
    /// </summary>
    [Serializable]
    [DataContract]
    public class SelectionRectangle
    {
        /// <summary>
        /// These are not DataMembers, so the grid size is not part of the saved data. Constants,
        /// because deserialization runs no field initializers.
        /// </summary>
        const int maskWidth = 32;
        const int maskHeight = 32;

        public SelectionRectangle()
        {
        }

        /// <summary>
        /// Converts a pixel rectangle to mask cells. For example, with imageWidth 640 the ratio is
        /// 20; x=100 and width=200 give MaskX 5 and a right edge of 300/20=15, so MaskWidth is 10.
        /// </summary>
        public SelectionRectangle(Guid camera, int x, int y, int width, int height, int imageWidth, int imageHeight)
        {
            Camera = camera;
            MaskX = XToMask(x, imageWidth);
            MaskY = YToMask(y, imageHeight);
            // Width comes from the converted right edge minus the converted left edge. This keeps
            // truncation consistent at both edges instead of scaling the width on its own.
            MaskWidth = XToMask(x + width, imageWidth) - MaskX;
            MaskHeight = YToMask(y + height, imageHeight) - MaskY;
        }

        [DataMember]
        public int MaskX { get; set;}

        [DataMember]
        public int MaskY { get; set; }

        [DataMember]
        public int MaskWidth { get; set; }

        [DataMember]
        public int MaskHeight { get; set; }

        [DataMember]
        public Guid Camera { get; set; }

        // Uses image width to map x pos
        public int MaskToImageX(int imageWidth)
        {
            double ratio = (double)imageWidth / maskWidth;
            // The reverse mapping truncates. MaskX 5 at 640 wide gives 100, but with 650 wide it
            // gives 101.
            return (int) (this.MaskX * ratio);
        }

        // Uses image height to map y pos
        public int MaskToImageY(int imageHeight)
        {
            double ratio = (double)imageHeight / maskHeight;
            return (int) (this.MaskY * ratio);
        }

        // Uses image width to map width
        public int MaskToImageWidth(int imageWidth)
        {
            double ratio = (double)imageWidth / maskWidth;
            return (int) (this.MaskWidth * ratio);
        }

        // Uses image height to map height
        public int MaskToImageHeight(int imageHeight)
        {
            double ratio = (double)imageHeight / maskHeight;
            return (int) (this.MaskHeight * ratio);
        }

        // Uses image height to get equivalent y pos in mask dimension
        private int YToMask(int value, int imageHeight)
        {
            double ratio = (double)imageHeight / maskHeight;
            // Truncates toward zero, so a part cell is dropped. Negative results are clamped to 0,
            // but values past the grid are not clamped to 32.
            int imagePosToMask = (int)(value / ratio);
            return imagePosToMask < 0 ? 0 : imagePosToMask;
        }

        private int XToMask(int value, int imageWidth)
        {
            double ratio = (double)imageWidth / maskWidth;
            int imagePosToMask = (int)(value / ratio);
            return imagePosToMask < 0 ? 0 : imagePosToMask;
        }
    }
}
