namespace Lorvara.Net
{
    /// <summary>
    /// Represents a 2-dimensional set of pixels in a resolution.
    /// </summary>
    public class IppResolution
    {
        /// <summary>
        /// Gets or sets the number of pixels in the horizontal axis.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Gets or sets the number of pixels in the vertical axis.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// Gets or sets the unit of resolution (dots per inch or dots per centimeter).
        /// </summary>
        public IppUnits Units { get; set; }

        /// <summary>
        /// Allows a <see cref="IppResolution"/> instance to be created from a value tuple.
        /// </summary>
        public static implicit operator IppResolution((int x, int y, IppUnits units) value)
        {
            // Tuple order is x, then y, then units, so (600, 300, units) gives X 600 and Y 300.
            // Values are copied without checks, so zero or negative numbers are kept as they are.
            return new IppResolution
            {
                X = value.x,
                Y = value.y,
                Units = value.units
            };
        }
    }
}
