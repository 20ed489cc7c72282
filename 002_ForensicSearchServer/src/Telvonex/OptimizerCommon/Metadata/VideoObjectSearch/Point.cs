/*
 * Mutable two-coordinate point, serialized with members named X and Y.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using Telvonex.OptimizerCommon.Util;

using Newtonsoft.Json;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
	[DataContract]
	[Localizable(false)]
	internal class Point
	{
		[JsonConstructor]
		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}
		[DataMember(Name = "X")]
		public double X { get; set; }

		[DataMember(Name = "Y")]
		public double Y { get; set; }

		/// <summary>
		/// Each coordinate is shown to three decimals, so (1.5, 2) prints as "X: 1.500, Y: 2.000".
		/// </summary>
		public override string ToString()
		{
			return string.Format("X: {0:0.000}, Y: {1:0.000}", X, Y);
		}
	}
}
