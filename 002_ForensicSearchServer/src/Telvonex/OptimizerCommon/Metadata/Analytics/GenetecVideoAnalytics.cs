using System.Collections.Generic;
using System.Xml.Serialization;
using System;

namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    /// <summary>
    /// Object appearance as read from one metadata frame. Any of its parts may be null when the
    /// element is absent from the XML.
    /// </summary>
    public class Appearance
    {
        /// <summary>
        /// Specifies the bounding box, center of gravity, convex hull.
        /// 
        /// </summary>
        public Shape Shape { get; set; }

        /// <summary>
        ///  Specifies the normalized color information of the various color clusters.
        ///  
        /// </summary>
        public ColorDescriptor Color { get; set; }

        /// <summary>
        /// Specifies the classes this object belongs to.
        /// 
        /// </summary>
        public Class Class { get; set; }

        /// <summary>
        /// Specifies the VehicleInfo.
        /// 
        /// </summary>
        public VehicleInfo VehicleInfo { get; set; }

        /// <summary>
        /// Specifies the HumanBody metadata.
        /// </summary>
        [XmlElement(ElementName = "HumanBody", Namespace = "http://www.onvif.org/ver10/schema")]
        public HumanBody HumanBodyNew { get; set; }

        /// <summary>
        /// The same HumanBody element occurs under two schema namespaces. Each namespace
        /// deserializes into its own property, so both forms can be read.
        /// </summary>
        [XmlElement(ElementName = "HumanBody", Namespace = "http://www.onvif.org/ver20/analytics/humanbody")]
        public HumanBody HumanBodyLegacy { get; set; }

        /// <summary>
        /// Prefers the ver10 schema element and falls back to the humanbody namespace. It is null
        /// when neither is present.
        /// </summary>
        [XmlIgnore]
        public HumanBody HumanBody => HumanBodyNew ?? HumanBodyLegacy;
    }

    /// <summary>
    /// Lower-body clothing color, read from either of two namespaces.
    /// </summary>
    public class Bottoms
    {
        /// <summary>
        /// Specifies the color of the bottom.
        /// </summary>
        [XmlElement(ElementName = "Color", Namespace = "http://www.onvif.org/ver20/analytics/humanbody")]
        public ColorDescriptor ColorNew { get; set; }

        /// <summary>
        /// Holds the element when it comes in the ver10 schema namespace rather than the humanbody
        /// one.
        /// </summary>
        [XmlElement(ElementName = "Color", Namespace = "http://www.onvif.org/ver10/schema")]
        public ColorDescriptor ColorLegacy { get; set; }

        /// <summary>
        /// Prefers the humanbody namespace element, which is the reverse of the precedence in
        /// Appearance.HumanBody. It is null when neither is present.
        /// </summary>
        [XmlIgnore]
        public ColorDescriptor Color => ColorNew ?? ColorLegacy;
    }

    public class Class
    {
        public ClassCandidate ClassCandidate { get; set; }

        public StringLikelihood<ObjectType> Type { get; set; }
    }

    public class ClassCandidate
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor. When the Type element is missing, the
        /// class stays Other.
        /// </summary>
        public ClassCandidate() : this(ClassType.Other)
        {
        }

        public ClassCandidate(ClassType type)
        {
            ClassType = type;
        }

        /// <summary>
        /// Specifies the classificationType. For example: "Vehicle, HumanFace, LicensePlate, Human, Other”
        /// </summary>
        [XmlElement("Type")]
        public ClassType ClassType { get; set; }

        public float Likelihood { get; set; }
    }

    public class Clothing
    {
        /// <summary>
        /// Specifies information about the tops.
        /// </summary>
        public Tops Tops { get; set; }

        /// <summary>
        /// Specifies information about the bottoms.
        /// </summary>
        public Bottoms Bottoms { get; set; }
    }

    /// <summary>
    /// One color cluster value. The three components are interpreted according to Colorspace.
    /// </summary>
    public class Color
    {
        /// <summary>
        /// Specifies the Color value of the X component.
        /// </summary>
        [XmlAttribute(AttributeName = "X")]
        public double X { get; set; }

        /// <summary>
        /// Specifies the Color value of the Y component.
        /// </summary>
        [XmlAttribute(AttributeName = "Y")]
        public double Y { get; set; }

        /// <summary>
        /// Specifies the Color value of the Z component.
        /// </summary>
        [XmlAttribute(AttributeName = "Z")]
        public double Z { get; set; }

        /// <summary>
        /// Specifies the Colorspace of the cluster.
        /// </summary>
        [XmlAttribute(AttributeName = "Colorspace")]
        public string Colorspace { get; set; }

        /// <summary>
        /// Packs the components as 0xRRGGBB. For example, X=255, Y=128, Z=0 gives 0xFF8000.
        /// Fractions are truncated by the int casts. The result is a single RGB value only when
        /// each component lies in 0..255, because larger values spill into the neighbouring byte.
        /// </summary>
        public int ToRgbHexValue()
        {
            // A null or empty Colorspace is treated as RGB. Any other named colorspace throws.
            if (!string.IsNullOrEmpty(Colorspace) && Colorspace != "RGB")
            {
                throw new NotImplementedException($"Colorspace \"{Colorspace}\" not supported");
            }

            return (int)X << 16 |
                   (int)Y << 8 |
                   (int)Z;
        }
    }

    public class ColorCluster
    {
        /// <summary>
        /// The color of the color cluster.
        /// </summary>
        /// <returns>The color of the color cluster.</returns>
        public Color Color { get; set; }
    }

    /// <summary>
    /// Color clusters of one object or garment. The list may be null when no cluster element is
    /// present.
    /// </summary>
    public class ColorDescriptor
    {
        /// <summary>
        /// Specifies information about the color down to the pixel level, detecting the most common colors.
        /// The list var shall contain at least one element and 
        ///    typically up to three. If the AreaFillingRatio is high, more than three colors might be detected.
        /// </summary>
        /// <returns>
        /// Specifies information about the color down to the pixel level, detecting the most common colors.
        /// The list var shall contain at least one element and 
        ///    typically up to three. If the AreaFillingRatio is high, more than three colors might be detected.
        /// </returns>
        [XmlElement(ElementName = "ColorCluster", Namespace = "http://www.onvif.org/ver10/schema")]
        public List<ColorCluster> ColorClusters { get; set; }
    }

    /// <summary>
    /// Root element of one analytics frame. It carries the objects and the object tree changes for
    /// a single instant.
    /// </summary>
    [XmlRoot("Frame", Namespace = "http://www.onvif.org/ver10/schema")]
    public class Frame
    {
        /// <summary>
        /// Specifies the time instant when the serialization was applied in UTC format.
        /// </summary>
        [XmlAttribute(AttributeName = "UtcTime")]
        public DateTime UtcTime { get; set; }

        /// <summary>
        /// Specifies the source of the frame, such as video device ID, video resolution, counter. 
        /// </summary>
        [XmlAttribute(AttributeName = "Source")]
        public string Source { get; set; }

        /// <summary>
        /// Specifies the Transformation of the frame. For example, scale is used if the frame sent by the Analytics Engine has different dimensions from the video frame.
        /// </summary>
        public Transformation Transformation { get; set; }

        /// <summary>
        /// Specifies an instance of the frame object class
        /// List of Object in the Frame
        /// </summary>
        [XmlElement("Object")]
        public List<FrameObject> ObjectList { get; set; }

        /// <summary>
        /// No initializer, so this is null when the frame has no ObjectTree element.
        /// </summary>
        [XmlElement("ObjectTree")]
        public List<ObjectTree> ObjectTreeList { get; set; }
    }

    public class FrameObject
    {
        /// <summary>
        /// Specifies the Object Id.
        /// </summary>
        [XmlAttribute(AttributeName = "ObjectId")]
        public int ObjectId { get; set; }


        /// <summary>
        /// Specifies the Shape, Color and Class of the Object.
        /// </summary>
        public Appearance Appearance { get; set; }
        /// <summary>
        /// Velocity components carry no XML attribute, so they map to child elements named
        /// VelocityX and VelocityY.
        /// </summary>
        public double VelocityX { get; set; }
        public double VelocityY { get; set; }
        /// <summary>
        /// The two time values and the Transformation are not read from or written to XML. They
        /// stay at their defaults unless code assigns them.
        /// </summary>
        [XmlIgnore]
        public DateTime DeviceUtcTime { get; set; }
        [XmlIgnore]
        public DateTime VmsUtcTime { get; set; }
        [XmlIgnore]
        public Transformation Transformation { get; set; }
    }

    public class GeoLocation
    {
        /// <summary>
        /// Specifies the Longitude.
        /// </summary>
        [XmlAttribute(AttributeName = "lon")]
        public double Longitude { get; set; }

        /// <summary>
        /// Specifies the Latitude.
        /// </summary>
        [XmlAttribute(AttributeName = "lat")]
        public double Latitude { get; set; }

        /// <summary>
        /// Specifies the Elevation.
        /// </summary>
        [XmlAttribute(AttributeName = "elevation")]
        public double Elevation { get; set; }
    }

    public class HumanBody
    {
        /// <summary>
        /// Specifies information about the clothing of an object.
        /// </summary>
        [XmlElement(Namespace = "http://www.onvif.org/ver20/analytics/humanbody")]
        public Clothing Clothing { get; set; }
    }

    /// <summary>
    /// Links source object ids to destination object ids for one merge or split.
    /// </summary>
    public class MergeSplitInfo
    {
        /// <summary>
        /// Specifies the id of object sources.
        /// </summary>
        [XmlElement("from")]
        public List<ObjectId> FromList { get; set; }

        /// <summary>
        /// Specifies the id of object destinations.
        /// </summary>
        [XmlElement("to")]
        public List<ObjectId> ToList { get; set; }
    }

    /// <summary>
    /// Wraps an object id so that it can be compared by value.
    /// </summary>
    public class ObjectId
    {
        /// <summary>
        /// Specifies the attributes about Object Id.   
        /// </summary>
        [XmlAttribute(AttributeName = "ObjectId")]
        public int Id { get; set; }

        /// <summary>
        /// EqualityComparer.Default handles nulls. Two nulls are equal, one null is unequal, and
        /// otherwise Equals compares Id.
        /// </summary>
        public static bool operator ==(ObjectId left, ObjectId right)
        {
            return EqualityComparer<ObjectId>.Default.Equals(left, right);
        }

        public static bool operator !=(ObjectId left, ObjectId right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Equality depends only on Id, so two instances with the same Id are interchangeable as
        /// keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ObjectId oId && Id == oId.Id;
        }

        /// <summary>
        /// Matches Equals, because equal Ids give equal hashes. The constant offset does not change
        /// which values collide.
        /// </summary>
        public override int GetHashCode()
        {
            return 2108858624 + Id.GetHashCode();
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }

    /// <summary>
    /// Object tree changes in a frame: deleted objects, splits and merges.
    /// </summary>
    public class ObjectTree
    {
        /// <summary>
        /// The lists start empty, so a frame without Delete, Split or Merge elements yields empty
        /// lists rather than null.
        /// </summary>
        public ObjectTree()
        {
            DeleteList = new List<ObjectId>();
            SplitList = new List<MergeSplitInfo>();
            MergeList = new List<MergeSplitInfo>();
        }

        /// <summary>
        /// Specifies the id of objects which will be deleted.
        /// 
        /// </summary>
        [XmlElement("Delete")]
        public List<ObjectId> DeleteList { get; set; }

        /// <summary>
        /// Specifies information about object split.
        /// 
        /// </summary>
        [XmlElement("Split")]
        public List<MergeSplitInfo> SplitList { get; set; }

        /// <summary>
        /// Specifies information about object merge.
        /// 
        /// </summary>
        [XmlElement("Merge")]
        public List<MergeSplitInfo> MergeList { get; set; }
    }

    public class Polygon
    {
        /// <summary>
        /// Specifies the points of the polygon.
        /// 
        /// </summary>
        /// <returns>Points of the polygon.
        /// 
        /// </returns>
        [XmlElement("Point")]
        public List<Vector> PointList { get; set; }
    }

    /// <summary>
    /// Bounding box edges as given in the XML. No ordering between opposite edges is assumed.
    /// </summary>
    public class Rectangle
    {
        /// <summary>
        /// Required by XmlSerializer.
        /// </summary>
        public Rectangle()
        {
        }

        /// <summary>
        /// Specifies the left value of the rectangle.
        /// </summary>
        /// <returns>Left value of the rectangle.
        ///             </returns>
        [XmlAttribute(AttributeName = "left")]
        public double Left { get; set; }

        /// <summary>
        /// Specifies the top value of the rectangle.
        /// </summary>
        /// <returns>
        /// Top value of the rectangle.
        /// </returns>
        [XmlAttribute(AttributeName = "top")]
        public double Top { get; set; }

        /// <summary>
        /// Specifies the right value of the rectangle.
        /// </summary>
        /// <returns>
        /// Right value of the rectangle.
        /// </returns>
        [XmlAttribute(AttributeName = "right")]
        public double Right { get; set; }

        /// <summary>
        /// Specifies the bottom value of the rectangle.
        /// </summary>
        /// <returns>Bottom value of the rectangle.
        /// </returns>
        [XmlAttribute(AttributeName = "bottom")]
        public double Bottom { get; set; }


        /// <summary>
        /// Get the width of the rectangle.
        /// </summary>
        /// <returns>Width of the rectangle.
        /// </returns>
        [XmlIgnore]
        internal double Width { get { return Right > Left ? Right - Left : Left - Right; } }

        /// <summary>
        /// Get the height of the rectangle.
        /// </summary>
        /// <returns>Height of the rectangle.
        /// </returns>
        [XmlIgnore]
        internal double Height { get { return Bottom > Top ? Bottom - Top : Top - Bottom; } }
    }

    /// <summary>
    /// Per-telvonex scale between analytics coordinates and video frame coordinates.
    /// </summary>
    public class Scale
    {
        /// <summary>
        /// Specifies the scale factor of x telvonex.
        /// 
        /// </summary>
        /// <returns>Scale factor of x telvonex
        ///             </returns>
        [XmlAttribute(AttributeName = "x")]
        public double X { get; set; }

        /// <summary>
        /// Specifies the scale factor of y telvonex.
        /// 
        /// </summary>
        /// <returns>Scale factor of y telvonex
        ///             </returns>
        [XmlAttribute(AttributeName = "y")]
        public double Y { get; set; }
    }

    public class Shape
    {
        /// <summary>
        /// Specifies the bounding box of the object.
        /// 
        /// </summary>
        public Rectangle BoundingBox { get; set; }

        /// <summary>
        /// Specifies the center of gravity position of the object.
        /// 
        /// </summary>
        /// <returns>The object of the position.
        ///             </returns>
        public Vector CenterOfGravity { get; set; }

        /// <summary>
        /// Specifies the polygon of the object.
        /// 
        /// </summary>
        public Polygon Polygon { get; set; }
    }

    /// <summary>
    /// Text value with a likelihood. Name maps the text to enum T.
    /// </summary>
    public class StringLikelihood<T>
    {
        [XmlText]
        public string Text { get; set; }

        [XmlIgnore]
        public T Name
        {
            // Matches Text against enum member names, and the match is case-sensitive. For
            // example, "car" does not match a member named Car.
            get
            {
                // Enum.GetValues is reflection-based and runs on every read, because the result is
                // not cached.
                var values = Enum.GetValues(typeof(T));
                foreach (var value in values)
                {
                    if (value.ToString() == Text)
                    {
                        return (T)value;
                    }
                }

                // Unknown, null or empty text falls back to the first value returned by
                // Enum.GetValues. T must have at least one member, or this throws.
                return (T)values.GetValue(0);
            }
        }

        /// <summary>
        /// Specifies the likelihood of the object.
        /// 
        /// </summary>
        /// <returns>Likelihood of the object.
        ///             </returns>
        [XmlAttribute(AttributeName = "Likelihood")]
        public float Likelihood { get; set; }
    }

    /// <summary>
    /// Upper-body clothing color. It is resolved the same way as Bottoms.
    /// </summary>
    public class Tops
    {
        /// <summary>
        /// Specifies the color of the top.
        /// </summary>
        [XmlElement(ElementName = "Color", Namespace = "http://www.onvif.org/ver20/analytics/humanbody")]
        public ColorDescriptor ColorNew { get; set; }

        [XmlElement(ElementName = "Color", Namespace = "http://www.onvif.org/ver10/schema")]
        public ColorDescriptor ColorLegacy { get; set; }

        /// <summary>
        /// Prefers the humanbody namespace element and falls back to ver10. It is null when neither
        /// is present.
        /// </summary>
        [XmlIgnore]
        public ColorDescriptor Color => ColorNew ?? ColorLegacy;
    }

    public class Transformation
    {
        /// <summary>
        /// Specifies the Translate value.
        /// 
        /// </summary>
        /// <returns>Translate value.
        ///             </returns>
        public Translate Translate { get; set; }

        /// <summary>
        /// Specifies the Scale value.
        /// 
        /// </summary>
        /// <returns>Scale value.
        ///             </returns>
        public Scale Scale { get; set; }
    }

    public class Translate
    {
        /// <summary>
        /// Specifies the translate factor of x telvonex.
        /// </summary>
        [XmlAttribute(AttributeName = "x")]
        public double X { get; set; }

        /// <summary>
        /// Specifies the translate factor of y telvonex.
        /// </summary>
        [XmlAttribute(AttributeName = "y")]
        public double Y { get; set; }
    }

    /// <summary>
    /// A two-dimensional point. The parameterless constructor is needed by XmlSerializer.
    /// </summary>
    public class Vector
    {
        public Vector()
        {
        }

        public Vector(double x, double y)
        {
            X = x;
            Y = y;
        }

        [XmlAttribute(AttributeName = "x")]
        public double X { get; set; }

        [XmlAttribute(AttributeName = "y")]
        public double Y { get; set; }
    }

    public class VehicleInfo
    {
        public StringLikelihood<VehicleType> Type { get; set; }
    }

    /// <summary>
    /// Wrapper that holds one Frame.
    /// </summary>
    public class VideoAnalytics
    {

        /// <summary>
        /// Specifies the frame
        /// </summary>
        public Frame Frame { get; set; }
    }

}
