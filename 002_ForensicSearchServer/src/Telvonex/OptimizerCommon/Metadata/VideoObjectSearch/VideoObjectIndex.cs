/*
 * Defines the enums shared by the video object search: metadata message kinds, combinable search
 * attributes, object classes, color slots and color values, plus a delegate for found-object
 * events. The EnumMember strings match the member names and serve as the serialized text.
 * ObjectAttribute is a flags enum of distinct bits, so attributes combine with bitwise OR; for
 * example, Color | ClothingColor is 0x0C. VideoSearcher casts ObjectClassType and KnownColor
 * values to int and stores them as an object's main type and colors. Changing their numbers
 * therefore changes what is written to the database.
 */
namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// Available metadata types.
    /// </summary>
    internal enum MessageType
    {
        /// <summary>
        /// Unknown message type. Reserved for unhandled/invalid messages.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Unknown")]
        Unknown = 0,

        /// <summary>
        /// Request for discovering archive metadata proximity.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "DiscoveryQuery")]
        DiscoveryQuery = 1,

        /// <summary>
        /// Response for proximity discovery.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "DiscoveryResult")]
        DiscoveryResult = 2,

        /// <summary>
        /// Request for actual metadata.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "DataQuery")]
        DataQuery = 3,

        /// <summary>
        /// Response for metadata requested.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "DataResult")]
        DataResult = 4
    }

    /// <summary>
    /// Object attributes for forensic searches.
    /// Note that this is a huge simplification of SearchableItem and SearchableTraits.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    [Flags]
    public enum ObjectAttribute
    {
        /// <summary>
        /// No specific object attribute.
        /// Represents i.e. traits where the profiles will decide the search logic.
        /// Can for instance be used in searches of yet unspecified object attributes.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "None")]
        None = 0x00000000,

        /// <summary>
        /// Object type until yet unspecified specific type like car, bus, bike, human, etc.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "ObjectType")]
        ObjectType = 0x00000001,

        /// <summary>
        /// Vehicle specific object attribute. Currently unspecified start of different vehicle types
        /// like car, bus, truck, bike, etc.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "VehicleType")]
        VehicleType = 0x00000002,

        /// <summary>
        /// Color is an object attribute, generally used for searching specified colors on different
        /// object attributes like colored shirts.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Color")]
        Color = 0x00000004,

        /// <summary>
        /// Object attribute used for specifying upper body clothing colors.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "ClothingColor")]
        ClothingColor = 0x00000008
    }

    /// <summary>
    /// Defines an object class.
    /// Note, this is a limited set of what can be expressed in SearchableItem.
    /// </summary>
    internal enum ObjectClassType
    {
        /// <summary>
        /// Unknown object class. Reserved for unknown/unhandled classes.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Unknown")]
        Unknown = 0,
        
        /// <summary>
        /// Human object class.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Human")]
        Human = 1,
        
        /// <summary>
        /// Vehicle object class, on ACAP model may not distinguish between objects like bus, car, bike.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Vehicle")]
        Vehicle = 2,
        
        /// <summary>
        /// Bike object class.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Bike")]
        Bike = 3,

        /// <summary>
        /// Bus object class.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Bus")]
        Bus = 4,

        /// <summary>
        /// Car object class.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Car")]
        Car = 5,

        /// <summary>
        /// Truck object class.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Truck")]
        Truck = 6,

        /// <summary>
        /// Some other object class, not being one of human, bike, bus, car or truck.
        /// On ACAP model, like vehicle, doesn't differentiate between object classes.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Other")]
        Other = 7,

        /// <summary>
        /// An animal.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Animal")]
        Animal = 8,

        /// <summary>
        /// A face. Currently not used in queries.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Face")]
        Face = 9,

        /// <summary>
        /// A license plate. Currently not used in queries.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "LicensePlate")]
        LicensePlate = 10,
    }

    /// <summary>
    /// Colors to use in searching.
    /// </summary>
    internal enum ObjectColor
    {
        /// <summary>
        /// Zero member, so it is the value of any ObjectColor that was never assigned.
        /// </summary>
        Any = 0,

        /// <summary>
        /// VideoSearcher reads this slot for Vehicle, Bike, Car, Bus and Truck objects and stores
        /// the result as the primary color.
        /// </summary>
        Vehicle = 1,

        /// <summary>
        /// Read for Human objects and stored as the primary color.
        /// </summary>
        ClothingUpper = 2,

        /// <summary>
        /// Read for Human objects and stored as the secondary color; if TryGetColor fails, the
        /// secondary color stays unset.
        /// </summary>
        ClothingLower = 3,
    }

    /// <summary>
    /// Colors, that can be searched for,
    /// and that are delivered with object attributes, according to the Genetec SDK.
    /// Currently used by OptimizerCommon, VideoSearcher only.
    /// </summary>
    public enum KnownColor
    {
        /// <summary>
        /// Unknown color, gray when mapped to Genetec SDK.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Unknown")]
        Unknown = 0,

        /// <summary>
        /// White color.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "White")]
        White = 1,

        /// <summary>
        /// Black color.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Black")]
        Black = 2,

        /// <summary>
        /// Gray color.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Gray")]
        Gray = 3,

        /// <summary>
        /// Red color.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Red")]
        Red = 4,

        /// <summary>
        /// Blue color.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Blue")]
        Blue = 5,

        /// <summary>
        /// Green color.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Green")]
        Green = 6,

        /// <summary>
        /// Yellow color.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Yellow")]
        Yellow = 7,

        /// <summary>
        /// Beige color.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Beige")]
        Beige = 8,
    }

    /// <summary>
    /// Event delegate for video object found.
    /// </summary>
    /// <param name="sender">Sender instance.</param>
    /// <param name="e">Event arguments with the found video objects.</param>
    internal delegate void VideoObjectFoundEventHandler(object sender, VideoObjectsFoundEventArgs e);
}
