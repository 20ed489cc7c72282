/*
 * Carries one true-or-false switch per object type for filtering searches by object type.
 */
namespace ForensicSearchServer.Persistence.Helpers
{
    /// <summary>
    /// Select filter for the search query.
    /// </summary>
    public class ObjectTypeFilter
    {
        /// <summary>
        /// Arguments map in order onto the properties of the same names, which stay settable
        /// afterwards.
        /// </summary>
        public ObjectTypeFilter(bool isHuman, bool isVehicle, bool isBike, bool isBus, bool isCar, bool isTruck, bool isFace, bool isLicensePlate)
        {
            IsHuman = isHuman;
            IsVehicle = isVehicle;
            IsBike = isBike;
            IsBus = isBus;
            IsCar = isCar;
            IsTruck = isTruck;
            IsFace = isFace;
            IsLicensePlate = isLicensePlate;
        }
        
        public bool IsHuman { get; set; }
        public bool IsVehicle { get; set; }
        public bool IsBike { get; set; }
        public bool IsBus { get; set; }
        public bool IsCar { get; set; }
        public bool IsTruck { get; set; }
        public bool IsFace { get; set; }
        public bool IsLicensePlate { get; set; }
    }
}
