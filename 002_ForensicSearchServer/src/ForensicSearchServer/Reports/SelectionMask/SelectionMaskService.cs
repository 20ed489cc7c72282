/*
 * Turns per-camera selection rectangles into 32x32 bitmasks and tests whether an object's motion
 * mask touches them. The constructor drops rectangles for cameras outside the given list, in place
 * in the caller's list. It merges all rectangles of one camera into a single 1024-bit mask by
 * setting their cells. IsInSelection looks up the camera's mask and reports a hit on any shared
 * set bit, while a camera with no mask passes every object.
 */
namespace ForensicSearchServer.Reports.SelectionMask
{
    using ForensicSearchCommon.Filters;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class SelectionMaskService : ISelectionMaskService
    {
        /// <summary>
        /// Holds at most one entry per camera, found by linear search.
        /// </summary>
        private readonly List<SelectionMaskData> selectionDataList = new List<SelectionMaskData>();
        private readonly int maskWidth = 32;
        private readonly int maskHeight = 32;

        public SelectionMaskService(List<SelectionRectangle> selectionRectangleList, List<Guid> cameras)
        {
            // Remove unselected camera
            if (selectionRectangleList != null)
            {
                // Rectangles for cameras outside this query are removed so they create no masks.
                selectionRectangleList.RemoveAll(x => !cameras.Contains(x.Camera));

                foreach (var rectangle in selectionRectangleList)
                {
                    SelectionMaskData selectionMaskData = selectionDataList.FirstOrDefault(i => i.Camera == rectangle.Camera);
                    if (selectionMaskData == null)
                    {
                        BitArray mask = AddArea(rectangle, new BitArray(maskWidth * maskHeight));
                        selectionDataList.Add(new SelectionMaskData(rectangle.Camera, mask));
                    }
                    else
                    {
                        selectionMaskData.Mask = AddArea(rectangle, selectionMaskData.Mask);
                    }
                }
            }
        }

        /// <summary>
        /// True once at least one rectangle for a queried camera has been added.
        /// </summary>
        public bool IsAnyAreaSelected
        {
            get
            {
                return ((selectionDataList != null) && (selectionDataList.Count > 0));
            }
        }

        public string SelectionToString(Guid camera)
        {
            SelectionMaskData selectionMaskData = selectionDataList.FirstOrDefault(i => i.Camera == camera);
            if (selectionMaskData != null)
            {
                return AreaToString(selectionMaskData.Mask);
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes each bit as 1 or 0, a dash after every 8 bits, and a new line after every 4
        /// dashes, so a 1024-bit mask prints as 32 lines of 32 bits.
        /// </summary>
        public string AreaToString(BitArray bitarray)
        {
            StringBuilder stringBuilder = new StringBuilder();
            int oneRowCount = 0;

            for (int i = 0; i < bitarray.Length; i++)
            {
                stringBuilder.Append(bitarray.Get(i) ? "1" : "0");
                if ((i + 1) % 8 == 0)
                {
                    oneRowCount++;
                    stringBuilder.Append("-");
                }

                if (oneRowCount == 4)
                {
                    stringBuilder.Append("\n");
                    oneRowCount = 0;
                }
            }
            return stringBuilder.ToString();
        }

        public bool IsInSelection(Guid camera, byte[] objectByteMask)
        {
            SelectionMaskData selectionMaskData = selectionDataList.FirstOrDefault(i => i.Camera == camera);
            if (selectionMaskData != null)
            {
                // BitArray takes the bits of each byte lowest bit first. The loop reads 1024 bits,
                // so the byte mask needs at least 128 bytes.
                BitArray objectBitmask = new BitArray(objectByteMask);
                for (int i = 0; i < maskHeight * maskWidth; i++)
                {
                    if (objectBitmask[i] && selectionMaskData.Mask[i])
                    {
                        return true;
                    }
                }
                return false;
            }
            // Cameras without a selected area keep all of their objects.
            return true;
        }
        /// <summary>
        /// Sets the rectangle's cells in the passed mask itself and returns it, covering columns
        /// MaskX to MaskX + MaskWidth - 1 and rows MaskY to MaskY + MaskHeight - 1. Cells already
        /// set by an earlier rectangle stay set.
        /// </summary>
        private BitArray AddArea(SelectionRectangle rectangle, BitArray mask)
        {
            for (int y = rectangle.MaskY; y < rectangle.MaskY + rectangle.MaskHeight; y++)
            {
                for (int x = rectangle.MaskX; x < rectangle.MaskX + rectangle.MaskWidth; x++)
                {
                    // Row-major index. Example: x 3, y 2 gives 67.
                    int index = maskWidth * y + x;
                    mask.Set(index, true);
                }
            }
            return mask;
        }
    }
}
