using System;
using System.Collections;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    /// <summary>
    /// The cells of a 32 x 32 grid over the frame that an object's centre passed through, row by row.
    /// </summary>
    internal class MotionMask
    {
        private const int Size = 32;
        private readonly BitArray mask = new BitArray(Size * Size);

        public void AddMotionPoint(Point point)
        {
            int x = Math.Min(Size - 1, Math.Max(0, (int)(point.X * Size)));
            int y = Math.Min(Size - 1, Math.Max(0, (int)(point.Y * Size)));
            mask.Set(y * Size + x, true);
        }

        public BitArray GetMask() => mask;
    }
}
