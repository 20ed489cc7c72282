namespace ForensicSearchServer.Persistence.Helpers
{
    /// <summary>
    /// Chooses which object types a video object search includes; each flag turns on one type.
    /// </summary>
    public class ObjectTypeFilter
    {
        #region Constructors

        /// <summary>
        /// Arguments are positional booleans, so their order must match the parameter list exactly.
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

        #endregion

        #region Properties

        public bool IsHuman { get; set; }

        public bool IsVehicle { get; set; }

        public bool IsBike { get; set; }

        public bool IsBus { get; set; }

        public bool IsCar { get; set; }

        public bool IsTruck { get; set; }

        public bool IsFace { get; set; }

        public bool IsLicensePlate { get; set; }

        #endregion
    }
}
