/*
 * XmlEnum fixes the exact strings the XML serializer reads and writes. "Vehical" and "Vehicle" are
 * accepted as two separate values, and None, which has no attribute, uses its member name.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    using System.Xml.Serialization;

    /// <summary>
    /// Object class types as named in analytics metadata.
    /// </summary>
    public enum ClassType
    {
        None = 0,

        [XmlEnum(Name = "Animal")]
        Animal = 1,

        [XmlEnum(Name = "Face")]
        Face = 2,

        [XmlEnum(Name = "Human")]
        Human = 3,

        [XmlEnum(Name = "Vehical")]
        Vehical = 4,

        [XmlEnum(Name = "Vehicle")]
        Vehicle = 5,

        [XmlEnum(Name = "Other")]
        Other = 6,
    }
}
