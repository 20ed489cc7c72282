/*
 * Holds a fixed palette of named RGB colors as static readonly fields, shared by UI code such as
 * the task window, which takes Yellow4 for its progress bar.
 */
using System.Drawing;

namespace Telvonex.OptimizerCommon.UI.Util
{
    internal static class TelvonexColors
    {
        /// <summary>
        /// Blue shades darken as the number rises, from Blue3 to Blue5.
        /// </summary>
        public static readonly Color Blue3 = Color.FromArgb(61, 200, 255);
        public static readonly Color Blue4 = Color.FromArgb(0, 157, 220);
        public static readonly Color Blue5 = Color.FromArgb(0, 130, 181);

        public static readonly Color Green = Color.FromArgb(141, 198, 63);

        /// <summary>
        /// The grey ramp runs from nearly white at Grey1 to nearly black at Grey11, with each step
        /// darker than the one before it.
        /// </summary>
        public static readonly Color Grey1 = Color.FromArgb(250, 250, 250);
        public static readonly Color Grey2 = Color.FromArgb(244, 244, 244);
        public static readonly Color Grey3 = Color.FromArgb(230, 230, 230);
        public static readonly Color Grey4 = Color.FromArgb(205, 205, 205);
        public static readonly Color Grey5 = Color.FromArgb(178, 178, 178);
        public static readonly Color Grey6 = Color.FromArgb(140, 140, 140);
        public static readonly Color Grey7 = Color.FromArgb(102, 102, 102);
        public static readonly Color Grey8 = Color.FromArgb(77, 77, 77);
        public static readonly Color Grey9 = Color.FromArgb(55, 55, 55);
        public static readonly Color Grey10 = Color.FromArgb(43, 43, 43);
        public static readonly Color Grey11 = Color.FromArgb(31, 31, 31);

        public static readonly Color Red = Color.FromArgb(237, 26, 59);

        /// <summary>
        /// The yellows also darken with the number, from a pale tint at Yellow1 to a saturated one
        /// at Yellow5.
        /// </summary>
        public static readonly Color Yellow1 = Color.FromArgb(255, 248, 227);
        public static readonly Color Yellow2 = Color.FromArgb(255, 233, 169);
        public static readonly Color Yellow3 = Color.FromArgb(255, 219, 110);
        public static readonly Color Yellow4 = Color.FromArgb(255, 204, 51);
        public static readonly Color Yellow5 = Color.FromArgb(240, 180, 0);
    }
}
