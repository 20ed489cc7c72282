/*
 * Numbers analytics object types with None as zero; unlike ClassType, it separates faces, license
 * plates, bicycles and bikes.
 */
namespace Telvonex.OptimizerCommon.Metadata.Analytics
{
    /// <summary>
    /// Object types of analytics metadata.
    /// </summary>
    public enum ObjectType
    {
        None = 0,

        Animal = 1,

        HumanFace = 2,

        Human = 3,

        Bicycle = 4,

        Vehicle = 5,

        LicensePlate = 6,

        Bike = 7,
    }
}
