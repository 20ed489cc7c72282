using System.Xml.Serialization;

namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    /// <summary>
    /// The object type recorded, which can be human, face, animal, vehicle and license plate.
    /// </summary>
    public enum ObjectType
    {
        /// <summary>
        /// The object type is unknown or not specified.
        /// Text bounding box doesn't have attribute.
        /// </summary>
        None = 0,

        /// <summary>
        /// The object type is an animal.
        /// </summary>
        Animal,

        /// <summary>
        /// The object type is a face.
        /// </summary>
        HumanFace,

        /// <summary>
        /// The object type is a person (human).
        /// </summary>
        Human,

        /// <summary>
        /// The object type is a bicycle.
        /// </summary>
        Bicycle,

        /// <summary>
        /// The object type is a vehicle.
        /// </summary>
        Vehicle,

        /// <summary>
        /// The object type is a license plate.
        /// </summary>
        LicensePlate,

        /// <summary>
        /// The object type is a bike.
        /// </summary>
        Bike
    }

    /// <summary>
    /// The classes that objects detected by object analytics belong to.
    /// </summary>
    public enum ClassType
    {
        /// <summary>
        /// The object type is unknown or not specified.
        /// Text bounding box doesn't have attribute.
        /// </summary>
        None = 0,

        /// <summary>
        /// The object type is an animal.
        /// </summary>
        [XmlEnum(Name = "Animal")]
        Animal,

        /// <summary>
        /// The object type is a face.
        /// </summary>
        [XmlEnum(Name = "Face")]
        Face,

        /// <summary>
        /// The object type is a person (human).
        /// </summary>
        [XmlEnum(Name = "Human")]
        Human,

        /// <summary>
        /// The object type is a vehicle.
        /// </summary>
        [XmlEnum(Name = "Vehical")]
        Vehical,

        /// <summary>
        /// The object type is a vehicle.
        /// </summary>
        [XmlEnum(Name = "Vehicle")]
        Vehicle,

        /// <summary>
        /// The object is something else.
        /// </summary>
        [XmlEnum(Name = "Other")]
        Other
    }
}
