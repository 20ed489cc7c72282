/*
 * Tests shared types of the common library. SelectionRectangle turns a pixel rectangle on an image
 * into cells of a coarse mask and maps cells back to pixels. Search filters are round-tripped
 * through DataContractSerializer, and a plugin update through BinaryFormatter.
 * SnapshotSearchConverter and the default PluginConfig are also checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ForensicSearchCommon;
using ForensicSearchCommon.Communication;
using ForensicSearchCommon.Filters;
using ForensicSearchCommon.Models;
using Xunit;

namespace Tests.Common
{
    public class SelectionRectangleTests
    {
        [Fact]
        public void PixelRectangleMapsToMaskCellsAndBack()
        {
            // On a 640×320 image the asserted values imply cells 20 px wide and 10 px high: x 100
            // → 5, y 50 → 5, width 200 → 10, height 100 → 10. Mapping back multiplies by the same
            // sizes, and whole cells return exactly.
            var rect = new SelectionRectangle(Guid.Empty, 100, 50, 200, 100, 640, 320);
            Assert.Equal(new[] { 5, 5, 10, 10 }, new[] { rect.MaskX, rect.MaskY, rect.MaskWidth, rect.MaskHeight });
            Assert.Equal(new[] { 100, 50, 200, 100 },
                new[] { rect.MaskToImageX(640), rect.MaskToImageY(320), rect.MaskToImageWidth(640), rect.MaskToImageHeight(320) });
        }

        [Fact]
        public void NegativePositionIsClampedAndPartCellsTruncated()
        {
            // The width counts from the clamped edge: -40 + 59 = 19 px, which still lies in cell 0
            // of 20 px cells.
            var rect = new SelectionRectangle(Guid.Empty, -40, 0, 59, 9, 640, 320);
            Assert.Equal(0, rect.MaskX);
            Assert.Equal(0, rect.MaskWidth);   // right edge 19px -> cell 0
            Assert.Equal(0, rect.MaskHeight);  // 9px is less than one 10px cell
        }

        [Fact]
        public void FilterRoundTripsThroughDataContractKeepingNullables()
        {
            var camera = Guid.NewGuid();
            var filter = new ForensicSearchReportFilter
            {
                IsCar = true,
                VehicleColor = new ObjectColor { IsRed = true },
                CameraSelectionAreas = new List<SelectionRectangle> { new SelectionRectangle(camera, 0, 0, 320, 160, 640, 320) },
            };
            // Properties never set must come back as null rather than false, so the nullable
            // fields survive serialisation.
            var copy = RoundTrip(filter);
            Assert.True(copy.IsCar);
            Assert.True(copy.VehicleColor.IsRed);
            Assert.Null(copy.UpperBodyColor);
            Assert.Null(copy.IncludeImages);
            Assert.Equal(camera, copy.CameraSelectionAreas[0].Camera);
            // Half the width, 320 of 640 px, gives 16 cells of 20 px, and maps back to x 0 and
            // width 320 px.
            Assert.Equal(16, copy.CameraSelectionAreas[0].MaskWidth);
            Assert.Equal(new[] { 0, 320 }, new[] { copy.CameraSelectionAreas[0].MaskToImageX(640), copy.CameraSelectionAreas[0].MaskToImageWidth(640) });

            var plate = RoundTrip(new LicensePlateSearchReportFilter { LicensePlate = "ABC123", IncludeImages = false });
            Assert.Equal("ABC123", plate.LicensePlate);
            Assert.False(plate.IncludeImages);
        }

        /// <summary>
        /// The stream is rewound to 0 after writing, since ReadObject reads from the current
        /// position, which is otherwise at the end.
        /// </summary>
        internal static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }

    public class ModelTests
    {
        [Fact]
        public void ConvertListCopiesTheSnapshotFieldsOnly()
        {
            var time = new DateTime(2026, 1, 2, 3, 4, 5);
            var camera = Guid.NewGuid();
            var plates = new List<ISnapshot>
            {
                new LicensePlateObject { ID = 7, CameraId = camera, HighlightTime = time, LicensePlate = "XYZ" },
            };
            // The plate object sets no bounding rectangle, yet the converted snapshot is expected
            // to carry the full unit rectangle (0, 0, 1, 1).
            var converted = SnapshotSearchConverter.ConvertList(plates);
            Assert.Single(converted);
            Assert.Equal(7, converted[0].ID);
            Assert.Equal(camera, converted[0].CameraId);
            Assert.Equal(time, converted[0].HighlightTime);
            Assert.Equal(new RectangleF(0, 0, 1, 1), converted[0].HighlightBoundingRect);
            Assert.Empty(SnapshotSearchConverter.ConvertList(new List<ISnapshot>()));
            // A null entry is expected to throw rather than be skipped.
            Assert.Throws<NullReferenceException>(() => SnapshotSearchConverter.ConvertList(new ISnapshot[] { null }));
        }

        [Fact]
        public void DefaultConfigHasEmptyCameraListAndNoEvent()
        {
            var config = PluginConfig.GetDefaultConfig();
            Assert.Empty(config.CameraList);
            Assert.Equal(0, config.CommunicationEvent);
        }

        [Fact]
        public void PluginUpdateSurvivesBinarySerialisation()
        {
            var update = new CEPluginUpdate { PluginId = Globals.ForensicSearchPluginGuid, Status = "Running", TimeStamp = new DateTime(2026, 12, 24) };
            // BinaryFormatter needs CEPluginUpdate to be serialisable, and the stream is rewound
            // before reading back.
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, update);
                stream.Position = 0;
                var copy = (CEPluginUpdate)formatter.Deserialize(stream);
                Assert.Equal(update.PluginId, copy.PluginId);
                Assert.Equal("Running", copy.Status);
                Assert.Equal(update.TimeStamp, copy.TimeStamp);
            }
        }
    }
}
