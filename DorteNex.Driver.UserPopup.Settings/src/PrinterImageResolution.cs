/*
 * Four image resolutions in ascending order, with 300 as the default.
 */
namespace DorteNex.Driver.UserPopup {
    static class PrinterImageResolution {
        /// <summary>
        /// The constants declared below are compile-time values, so their later position does not
        /// affect this array.
        /// </summary>
        public static readonly int[] RESOLUTIONS = new int[] { RESOLUTION_DRAFT, RESOLUTION_LOW, RESOLUTION_MEDIUM, RESOLUTION_HIGH };

        public const int RESOLUTION_DRAFT = 150;
        public const int RESOLUTION_LOW = 200;
        public const int RESOLUTION_MEDIUM = 300;
        public const int RESOLUTION_HIGH = 600;

        public const int DEFAULT_RESOLUTION = RESOLUTION_MEDIUM;
    }
}
