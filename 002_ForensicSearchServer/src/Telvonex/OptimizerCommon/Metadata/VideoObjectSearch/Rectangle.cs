/*
 * Stores a box as four serialized edges and derives its width, height and centre from them, so
 * edges given in either order still give a non-negative size.
 */
using System.Runtime.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    /// <summary>
    /// A box in frame coordinates from 0 to 1, Y pointing down.
    /// </summary>
    [DataContract]
    internal class Rectangle
    {
        public Rectangle()
        {
        }

        public Rectangle(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        [DataMember]
        public double Left { get; set; }

        [DataMember]
        public double Top { get; set; }

        [DataMember]
        public double Right { get; set; }

        [DataMember]
        public double Bottom { get; set; }

        /// <summary>
        /// This is the absolute difference of the edges: Left 0.6 and Right 0.2 give 0.4, the same
        /// as Left 0.2 and Right 0.6.
        /// </summary>
        public double Width => Right > Left ? Right - Left : Left - Right;

        public double Height => Bottom > Top ? Bottom - Top : Top - Bottom;

        public Point CenterOfGravity => new Point((Left + Right) / 2, (Top + Bottom) / 2);
    }
}
