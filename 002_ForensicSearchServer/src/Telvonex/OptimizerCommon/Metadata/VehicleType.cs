/*
 * Numbers vehicle kinds with Unknown as zero, keeping Bike, Bicycle and Motorcycle as distinct
 * values.
 */
namespace Telvonex.OptimizerCommon.Metadata
{
    /// <summary>
    /// Vehicle types.
    /// </summary>
    public enum VehicleType
    {
        Unknown = 0,

        Bus = 1,

        Car = 2,

        Truck = 3,

        Bicycle = 4,

        Motorcycle = 5,

        Bike = 6,
    }
}
