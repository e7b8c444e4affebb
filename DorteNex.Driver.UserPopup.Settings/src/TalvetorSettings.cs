/*
 * Plain data structs with no logic. TalvetorSettings pairs each document option as a Force byte
 * and a Default byte, alongside a version number and a tick count.
 */
using System;

namespace DorteNex.Driver.UserPopup
{
    internal struct TalvetorSettings
    {
        public int Version;

        public UInt64 Ticks;

        //Document Defaults
        public byte ForceBlack;
        public byte DefaultBlack;

        public byte ForceDuplex;
        public byte DefaultDuplex;

        public byte ForceCollate;
        public byte DefaultCollate;

        /// <summary>
        /// DefaultPaper is an Int16, the same type as PJRPAPER.dmPaperSize, so a paper entry's code
        /// can be stored here directly.
        /// </summary>
        public Int16 DefaultPaper;

        public UInt32 DefaultResolution;

        public byte HideStaple;
        public byte HidePunch;
    }

    internal struct PJRPAPER
    {
        public string Name;
        public Int16 dmPaperSize;
        public int cx, cy;
    }
}
