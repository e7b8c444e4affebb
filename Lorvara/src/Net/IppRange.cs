namespace Lorvara.Net
{
    /// <summary>
    /// Supports the IPP "rangeOfInteger" attribute syntax.
    /// </summary>
    public class IppRange
    {
        /// <summary>
        /// The lower value.
        /// </summary>
        public int Lower { get; set; }

        /// <summary>
        /// The upper value.
        /// </summary>
        public int Upper { get; set; }

        /// <summary>
        /// Allows a <see cref="IppRange"/> instance to be created from a value tuple.
        /// </summary>
        public static implicit operator IppRange((int lower, int upper) value)
        {
            // The tuple values are stored as given without reordering, so (5, 2) yields Lower 5
            // and Upper 2, and (3, 3) is a range holding a single value.
            return new IppRange
            {
                Lower = value.lower,
                Upper = value.upper
            };
        }
    }
}
