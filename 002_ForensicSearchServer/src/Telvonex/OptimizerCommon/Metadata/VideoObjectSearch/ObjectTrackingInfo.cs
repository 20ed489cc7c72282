/*
 * Describes how one tracked object moved: its habitat rectangle, its travel distance and its
 * sequence of bounding boxes. All three are set once, through the constructor. The motion mask is
 * derived from the boxes only when first read.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using Telvonex.OptimizerCommon.Util;

using Newtonsoft.Json;
namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
	[DataContract]
	[Localizable(false)]
	internal class ObjectTrackingInfo
	{
		/// <summary>
		/// Cache for the MotionMask property. It has no DataMember, so it is left out of
		/// serialization.
		/// </summary>
		private MotionMask motionMask;

		[JsonConstructor]
		public ObjectTrackingInfo(Rectangle habitat, double travelDistance, Sequence<Rectangle> boundingBoxSequence)
		{
			Habitat = habitat;
			TravelDistance = travelDistance;
			BoundingBoxSequence = boundingBoxSequence;
		}
		[DataMember(Name = "Habitat")]
		public Rectangle Habitat { get; }

		[DataMember(Name = "Distance")]
		public double TravelDistance { get; }

		[DataMember(Name = "BoundingBoxes")]
		public Sequence<Rectangle> BoundingBoxSequence { get; }

		public MotionMask MotionMask {
			get {
				// On first read, the mask gets the centre of gravity of each bounding box in
				// sequence order. Later reads return the same cached instance.
				if (motionMask == null)
				{
					motionMask = new MotionMask();
					foreach (var r in BoundingBoxSequence.GetEnumerable())
					{
						motionMask.AddMotionPoint(r.CenterOfGravity);
					}
				}
			
				return motionMask;
			}
		}
	}
}
