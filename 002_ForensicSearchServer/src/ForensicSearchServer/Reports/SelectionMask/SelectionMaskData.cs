/*
 * Holds one camera's selection bitmask, which SelectionMaskService builds from rectangles and
 * checks object masks against.
 */
using System;
using System.Collections;

namespace ForensicSearchServer.Reports.SelectionMask
{
    public class SelectionMaskData
    {
        public SelectionMaskData(Guid camera, BitArray mask)
        {
            Mask = mask;
            Camera = camera;
        }
        public BitArray Mask { get; set; }
        public Guid Camera { get; set; }

    }
}
