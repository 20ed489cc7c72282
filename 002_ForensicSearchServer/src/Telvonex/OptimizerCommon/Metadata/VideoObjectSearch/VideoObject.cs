/*
 * Carries one tracked object's time span, class, tracking info and colour list, and answers colour
 * queries by position in that list. Equality and hashing use only Id and StartTimeUtc, so
 * instances sharing that pair count as one in sets and dictionaries even when their colours or end
 * times differ.
 */
using System;
using System.Collections.Generic;
using Telvonex.OptimizerCommon.Util;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    /// <summary>
    /// One tracked object from its first to its last frame. Colors hold either one whole-object
    /// colour, or the upper and then the lower clothing colour.
    /// </summary>
    internal class VideoObject : IEquatable<VideoObject>
    {
        public VideoObject(SourceObjectId id, DateTime startTimeUtc, DateTime endTimeUtc, DateTime highlightTimeUtc, SafeEnum<ObjectClassType> objectClassType, ObjectTrackingInfo objectTrackingInfo, List<ColorDescriptor> colors)
        {
            Id = id;
            StartTimeUtc = startTimeUtc;
            EndTimeUtc = endTimeUtc;
            HighlightTimeUtc = highlightTimeUtc;
            ObjectClassType = objectClassType;
            ObjectTrackingInfo = objectTrackingInfo;
            // A null list becomes empty, so TryGetColor can read Count without a null check.
            Colors = colors ?? new List<ColorDescriptor>();
        }

        public SourceObjectId Id { get; }

        public DateTime StartTimeUtc { get; }

        public DateTime EndTimeUtc { get; }

        public DateTime HighlightTimeUtc { get; }

        public TimeSpan Duration => EndTimeUtc - StartTimeUtc;

        public ObjectClassType ObjectClassType { get; }

        public ObjectTrackingInfo ObjectTrackingInfo { get; }

        public List<ColorDescriptor> Colors { get; }

        public bool TryGetColor(ObjectColor objectColor, out KnownColor color)
        {
            int index = objectColor == ObjectColor.ClothingLower ? 1 : 0;
            // Any accepts a list of any length, Vehicle needs exactly one colour, and every other
            // value needs exactly two. For example, ClothingLower with two colours reads index 1,
            // while Vehicle with two colours yields Unknown and false, as does an empty list or a
            // stored Unknown.
            bool fits = objectColor == ObjectColor.Any
                || (objectColor == ObjectColor.Vehicle ? Colors.Count == 1 : Colors.Count == 2);
            color = fits && index < Colors.Count ? Colors[index].KnownColor.Value : KnownColor.Unknown;
            return color != KnownColor.Unknown;
        }

        public bool Equals(VideoObject other) => other != null && Id.Equals(other.Id) && StartTimeUtc == other.StartTimeUtc;

        public override bool Equals(object obj) => Equals(obj as VideoObject);

        public override int GetHashCode() => (Id, StartTimeUtc).GetHashCode();
    }
}
