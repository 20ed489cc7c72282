namespace Telvonex.OptimizerCommon.Metadata
{
    /// <summary>
    /// Kinds of vehicle. Bike covers both two-wheel kinds when the exact one is not told apart.
    /// </summary>
    public enum VehicleType
    {
        /// <summary>
        /// Vehicle type not yet known.
        /// </summary>
        Unknown,

        /// <summary>
        /// 4 wheel bus vehicle.
        /// </summary>
        Bus,

        /// <summary>
        /// 4 wheel car vehicle.
        /// </summary>
        Car,

        /// <summary>
        /// 4 wheel truck vehicle.
        /// </summary>
        Truck,

        /// <summary>
        /// 2 wheel bicycle vehicle.
        /// </summary>
        Bicycle,

        /// <summary>
        /// 2 wheel motorcycle vehicle.
        /// </summary>
        Motorcycle,

        /// <summary>
        /// 2 wheel combined vehicle concept of Motorcycle and Bicycle (other).
        /// </summary>
        Bike
    }
}
