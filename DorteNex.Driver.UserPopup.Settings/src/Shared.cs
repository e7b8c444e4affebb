/*
 * Constants shared across the project: a printer name and an access mask.
 */
namespace DorteNex.Driver.UserPopup
{
    internal static class Shared
    {
        public const string PRINTERNAME = "TALVETOR Print";

        public const uint PRINTER_ALL_ACCESS = 983052u;
    }
}
