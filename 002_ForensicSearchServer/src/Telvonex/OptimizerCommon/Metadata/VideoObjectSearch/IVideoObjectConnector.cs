using System;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.OptimizerCommon.Metadata.Source;
using ForensicSearchServer.Persistence.Contracts;
using Genetec.Sdk;

namespace Telvonex.OptimizerCommon.Metadata.VideoObjectSearch
{
    /// <summary>
    /// Event handler used when OnObjectsFound is triggered
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    internal delegate void VideoObjectFoundEventHandler(object sender, VideoObjectsFoundEventArgs e);

    internal enum MessageType
    {
        [EnumMember(Value = "Unknown")] Unknown,
        [EnumMember(Value = "DiscoveryQuery")] DiscoveryQuery,
        [EnumMember(Value = "DiscoveryResult")] DiscoveryResult,
        [EnumMember(Value = "DataQuery")] DataQuery,
        [EnumMember(Value = "DataResult")] DataResult
    }

  /// <summary>
  /// Flags, so one value can combine several attributes, e.g. ObjectType | Color is 0x0005.
  /// </summary>
  [DataContractAttribute]
  [Flags]
  public enum ObjectAttribute
    {
        [EnumMember(Value = "None")]
        None = 0,

        [EnumMember(Value = "ObjectType")]
        ObjectType = 0x0001,

        [EnumMember(Value = "VehicleType")]
        VehicleType = 0x0002,

        [EnumMember(Value = "Color")]
        Color = 0x0004,

        [EnumMember(Value = "ClothingColor")]
        ClothingColor = 0x0008
    };

    /// <summary>
    /// These numbers are stored as PrimaryColor and SecondaryColor, so existing values must not
    /// change.
    /// </summary>
    public enum KnownColor
    {
        [EnumMember(Value = "Unknown")]
        Unknown = 0,
        [EnumMember(Value = "White")]
        White = 1,
        [EnumMember(Value = "Black")]
        Black = 2,
        [EnumMember(Value = "Gray")]
        Gray = 3,
        [EnumMember(Value = "Red")]
        Red = 4,
        [EnumMember(Value = "Blue")]
        Blue = 5,
        [EnumMember(Value = "Green")]
        Green = 6,
        [EnumMember(Value = "Yellow")]
        Yellow = 7,
        [EnumMember(Value = "Beige")]
        Beige = 8,
    }

    /// <summary>
    /// These numbers are stored as MainObjectType and compared as ints against other enums, so
    /// existing values must not change.
    /// </summary>
    internal enum ObjectClassType
    {
        [EnumMember(Value = "Unknown")]
        Unknown = 0,
        [EnumMember(Value = "Human")]
        Human = 1,
        [EnumMember(Value = "Vehicle")]
        Vehicle = 2,
        [EnumMember(Value = "Bike")]
        Bike = 3,
        [EnumMember(Value = "Bus")]
        Bus = 4,
        [EnumMember(Value = "Car")]
        Car = 5,
        [EnumMember(Value = "Truck")]
        Truck = 6,
        [EnumMember(Value = "Other")]
        Other = 7,
        [EnumMember(Value = "Animal")]
        Animal = 8,
        [EnumMember(Value = "Face")]
        Face = 9,
        [EnumMember(Value = "LicensePlate")]
        LicensePlate = 10,
    }

    /// <summary>
    /// Selects which colour TryGetColor reads: vehicle body, or upper or lower clothing.
    /// </summary>
    internal enum ObjectColor
    {
        Any = 0,
        Vehicle = 1,
        ClothingUpper = 2,
        ClothingLower = 3,
    }

    /// <summary>
    /// Base source of video analytic data.
    /// </summary>
    internal interface IVideoObjectSource
    {
        /// <summary>
        /// Occurs when there are video metadata objects that match 
        /// a set of criteria, defined under SearchParameters.
        /// </summary>
        event EventHandler<VideoObjectsFoundEventArgs> OnObjectsFound;

        /// <summary>
        /// Asynchronously start video metadata search. Returns last source time.
        /// </summary>
        /// <param name="searchParameters"></param>
        /// <param name="m_sdkEngine"></param>
        /// <param name="dbManager"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        Task<SearchReport> StartAsync(SearchParameters searchParameters, Engine m_sdkEngine, IDbManager dbManager, CancellationToken ct = default(CancellationToken));
  }
}
