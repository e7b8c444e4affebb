/*
 * Mutable holder for print settings: copies, duplex, color, collate, resolution, staple and punch.
 */
namespace DorteNex.Driver.UserPopup
{
    public class PrintTicket
    {
        public int Copies;
        public bool Duplex;
        public bool Color;
        public bool Collate;
        public int DPI;
        public string Staple;
        public string Punch;
    }
}
