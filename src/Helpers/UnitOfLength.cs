namespace Galdelin.Valroren.Pro.Core.Helpers
{
    /// <summary>
    /// Represents a unit of length.
    /// </summary>
    public class UnitOfLength
    {
        /// <summary>
        /// Factors multiply a distance in miles, e.g. 10 miles times 1.609344 gives 16.09344 km.
        /// </summary>
        public static UnitOfLength Kilometers = new UnitOfLength(KilometersPerMile);
        public static UnitOfLength NauticalMiles = new UnitOfLength(NauticalMilesPerMile);
        public static UnitOfLength Miles = new UnitOfLength(1);

        private readonly double _fromMilesFactor;
        /// <summary>
        /// The constructor is private, so only these three units exist.
        /// </summary>
        private UnitOfLength(double fromMilesFactor) => _fromMilesFactor = fromMilesFactor;

        /// <summary>
        /// Converts to this unit of length from miles.
        /// </summary>
        /// <param name="input">The input value in miles.</param>
        /// <returns>The converted value in this unit.</returns>
        public double ConvertFromMiles(double input) => input * _fromMilesFactor;

        private const double KilometersPerMile = 1.609344;
        private const double NauticalMilesPerMile = 0.8684;
    }
}
