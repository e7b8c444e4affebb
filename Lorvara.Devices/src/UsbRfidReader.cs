/*
 * Drives a USB HID RFID reader: reading card data, switching its four LEDs, playing beeps, moving
 * between normal and boot-loader modes, and parsing Intel HEX configuration files. Framed commands
 * go through SendCommand. It builds a frame of magic, length, command, payload and CRC in
 * CreateCommand, splits it over output reports in WriteDevice, rebuilds the reply from input
 * reports in ReadDevice and checks the reply header in CheckResultData. The shared state is the
 * open stream mDevice plus the report sizes read from the HID capabilities. Public commands lock
 * the instance, open the device lazily through InitDevice and, on any exception, close it through
 * ResetDevice so the next call reopens it. LED animations chain single LED commands through
 * LedAutomate, with wait steps that return false once a cancellation token is signalled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Lorvara.Security;
using Lorvara.Windows;

namespace Lorvara.Devices
{
    public partial class UsbRfidReader : IDisposable
    {
        /// <summary>
        /// Sent as the first four bytes of every framed command and expected at the start of every
        /// reply. CreateCommand passes it through Extension.NetworkByteOrder, and CheckResultData
        /// reads the reply's first four bytes with IPAddress.NetworkToHostOrder before comparing.
        /// </summary>
        private const uint LORVARA_4200READER_MAGIC = 0xFFFFA55A;
        /// <summary>
        /// Command codes placed in the command byte of a frame; CheckResultData throws unless the
        /// reply carries the same code.
        /// </summary>
        private const byte CMD_LED = 0x01;
        private const byte CMD_START_BEEPER_SEQUENCE = 0x02;
        private const byte CMD_BEEPER_EVENT = 0x03;
        private const byte CMD_PLAY_BEEPER_SEQUENCE = 0x04;
        private const byte CMD_GET_CARDDATA = 0x0A;
        
        /// <summary>
        /// LED_ON and LED_OFF form the second payload byte of CMD_LED and the colour codes form the
        /// first; yellow is 0x00, so a zero colour byte selects yellow.
        /// </summary>
        private const byte LED_ON = 0x01;
        private const byte LED_OFF = 0x00;
        private const byte LED_BLUE = 0x01;
        private const byte LED_GREEN = 0x03;
        private const byte LED_YELLOW = 0x00;
        private const byte LED_RED = 0x02;

        /// <summary>
        /// Boot-mode codes go raw into byte 1 of a report with no frame around them, as
        /// SwitchToNormal does with the reset code and WriteConfigDirect does with the program
        /// code.
        /// </summary>
        private const byte BOOTMODE_QUERY_DEVICE = 0x02;
        private const byte BOOTMODE_PROGRAM_DEVICE = 0x05;
        private const byte BOOTMODE_PROGRAM_COMPLETE = 0x06;
        private const byte BOOTMODE_RESET_DEVICE = 0x08;

        /// <summary>
        /// Intel HEX record types matched in ReadConfig; records of any other type are read,
        /// checksum-tested and then skipped.
        /// </summary>
        private const byte HEX_FILE_EXTENDED_LINEAR_ADDRESS = 0x04;
        private const byte HEX_FILE_EOF = 0x01;
        private const byte HEX_FILE_DATA = 0x00;

        private const int MAX_DATA_REGIONS = 6;
        private const byte DEVICE_FAMILY_PIC24 = 0x02;

        /// <summary>
        /// Type codes for the Type byte of READER_MEMORY_REGION.
        /// </summary>
        private const byte MEMORY_REGION_PROGRAM_MEM = 1;
        private const byte MEMORY_REGION_EEDATA = 2;
        private const byte MEMORY_REGION_END = 255;

        /// <summary>
        /// Pack = 1 leaves no padding: WindowsReserved at offset 0, Command at 1, Address at 2 to
        /// 5, BytesPerPacket at 6, seven bytes in all. WriteConfigDirect lays this over the start
        /// of an output report, so its data can start no lower than offset 7.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct READER_PROGRAM_DEVICE
        {
            public byte WindowsReserved;
            public byte Command;
            public uint Address;
            public byte BytesPerPacket;
        };

        /// <summary>
        /// Packed to nine bytes: a one-byte type, then a four-byte address and a four-byte size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct READER_MEMORY_REGION
        {
            public byte Type;
            public uint Address;
            public uint Size;
        };

        /// <summary>
        /// Packed to 13 bytes: four single bytes followed by one nine-byte region; WindowsReserved
        /// sits at offset 0 like byte 0 of every report.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct READER_QUERY_RESULT
        {
            public byte WindowsReserved;
            public byte Command;
            public byte BytesPerPacket;
            public byte DeviceFamily;
            public READER_MEMORY_REGION MemoryRegions;
        };

        /// <summary>
        /// mHid describes the device for the object's whole life; mDevice is the open stream, null
        /// while closed, set by InitDevice and cleared by ResetDevice.
        /// </summary>
        private HidDevice mHid;
        private FileStream mDevice;

        /// <summary>
        /// Report lengths from HidP_GetCaps, set by InitDevice; every read and write buffer is
        /// sized from them, so they hold meaningful values only after InitDevice has succeeded
        /// once.
        /// </summary>
        private int mReadBufferSize;
        private int mWriteBufferSize;

        private string mVendorName;
        private string mProductName;

        /// <summary>
        /// Reload's result is ignored here, so an instance can exist with no open handle; each
        /// later command tries to open it again through InitDevice.
        /// </summary>
        private UsbRfidReader(HidDevice hid)
        {
            mHid = hid;
            Reload();
        }

        ~UsbRfidReader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag changes nothing: both Dispose and the finalizer only close the device
        /// stream.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ResetDevice();
        }

        public bool IsPresent
            => mHid.IsPresent;

        public string Vendor
            => mVendorName;

        /// <summary>
        /// Uses the HID name when the product string is null or empty, for instance while the
        /// device has never been opened.
        /// </summary>
        public string Name
            => !string.IsNullOrEmpty(mProductName) ? mProductName : mHid.Name;

        /// <summary>
        /// Read from indexed string 4 by InitDevice, and only outside boot-loader mode; otherwise
        /// it keeps whatever value it held before.
        /// </summary>
        public string SerialNumber { get; private set; }

        public string ConfigCrc { get; private set; }

        public string ConfigName { get; private set; }

        /// <summary>
        /// False while no handle is open; after the write-only fallback in InitDevice,
        /// FileStream.CanRead is also false.
        /// </summary>
        public bool CanRead
            => mDevice?.CanRead ?? false;

        public bool CanWrite
            => mDevice?.CanWrite ?? false;

        /// <summary>
        /// Boot-loader mode is recognised only by a product id of "0000", compared
        /// case-insensitively.
        /// </summary>
        public bool IsBootLoader
            => string.Equals(mHid.ProductId, "0000", StringComparison.InvariantCultureIgnoreCase);

        public string ProductId
            => mHid.ProductId;

        public override string ToString() => mHid.ToString();

        /// <summary>
        /// The finally block clears mDevice even when Dispose throws, so the next InitDevice always
        /// opens a fresh stream; errors while closing are swallowed.
        /// </summary>
        private void ResetDevice()
        {
            if (mDevice != null)
                try
                {
                    mDevice.Dispose();
                }
                catch (Exception)
                { }
                finally
                {
                    mDevice = null;
                }
        }

        /// <summary>
        /// Returns true at once while a stream is open. Otherwise it opens the device, reads the
        /// report sizes from the preparsed data and reads the identity strings. A failure at any
        /// step closes the stream and returns false, so mDevice is never left half set up; values
        /// such as report sizes from an earlier success are left as they were.
        /// </summary>
        private bool InitDevice()
        {
            if (mDevice == null)
            {
                try
                {
                    mDevice = mHid.Open(FileAccess.ReadWrite, FileShare.ReadWrite, false);
                }
                catch (Exception)
                {
                    try
                    {
                        // Write-only access is the fallback when the read-write open throws; in
                        // that mode every command that reads a reply fails inside ReadAsync and
                        // ends in ResetDevice.
                        mDevice = mHid.Open(FileAccess.Write, FileShare.ReadWrite, false);
                    }
                    catch (Exception)
                    {
                        ResetDevice();
                        return false;
                    }
                }
                IntPtr ptr;
                try
                {
                    // The preparsed data is needed only for HidP_GetCaps; a false return is turned
                    // into an exception so the same catch closes the device.
                    if (!Win32.HidD_GetPreparsedData(mDevice.SafeFileHandle.DangerousGetHandle(), out ptr))
                        throw new Win32Exception();
                }
                catch (Exception)
                {
                    ResetDevice();
                    return false;
                }
                try
                {
                    Win32.HIDP_CAPS caps;
                    if (Win32.HidP_GetCaps(ptr, out caps) != Win32.HIDP_STATUS_SUCCESS)
                        throw new Exception("HidP_GetCaps failed");

                    // These lengths count byte 0 of each report, which is why ReadDevice and
                    // WriteDevice treat bytes 0 to 2 as a header and carry payload from byte 3.
                    mReadBufferSize = caps.InputReportByteLength;
                    mWriteBufferSize = caps.OutputReportByteLength;
                }
                catch (Exception)
                {
                    ResetDevice();
                    return false;
                }
                finally
                {
                    // Runs whether or not HidP_GetCaps succeeded; it is reached only after
                    // HidD_GetPreparsedData returned a pointer.
                    Win32.HidD_FreePreparsedData(ptr);
                }
                try
                {
                    var handle = mDevice.SafeFileHandle.DangerousGetHandle();
                    mVendorName = Win32.HidD_GetManufacturerString(handle);
                    mProductName = Win32.HidD_GetProductString(handle);
                    // The indexed strings 4, 6 and 7 are read only outside boot-loader mode; in
                    // boot-loader mode SerialNumber, ConfigCrc and ConfigName are not touched.
                    if (!IsBootLoader)
                    {
                        SerialNumber = Win32.HidD_GetIndexedString(handle, 4);
                        ConfigCrc = Win32.HidD_GetIndexedString(handle, 6);
                        ConfigName = Win32.HidD_GetIndexedString(handle, 7);
                    }
                }
                catch (Exception)
                {
                    ResetDevice();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends CMD_GET_CARDDATA with no payload and returns the reply payload, which may be an
        /// empty array. Returns null when the device cannot be opened or any step throws, and in
        /// the latter case also closes the stream.
        /// </summary>
        public byte[] ReadCardDataBytes()
        {
            lock (this)
            {
                if (!InitDevice())
                    return null;

                try
                {
                    return SendCommand(CMD_GET_CARDDATA, new byte[] { });
                }
                catch (Exception)
                {
                    ResetDevice();
                    return null;
                }
            }
        }

        public string ReadCardDataString()
            => ReadCardDataString(Encoding.ASCII);

        public string ReadCardDataString(Encoding encoding)
        {
            var data = ReadCardDataBytes();

            // An empty payload and a failed read both give null, so callers cannot tell the two
            // apart from the result.
            return (data != null && data.Length > 0) ? encoding.GetString(data) : null;
        }

        /// <summary>
        /// Sends CMD_LED with the given payload, normally two bytes, colour then on or off. Each
        /// call takes the lock on its own, so other commands can run between the steps of an LED
        /// sequence.
        /// </summary>
        private bool Led(params byte[] data)
        {
            lock (this)
            {
                if (!InitDevice())
                    return false;

                try
                {
                    SendCommand(CMD_LED, data);
                    return true;
                }
                catch (Exception)
                {
                    ResetDevice();
                    return false;
                }
            }
        }

        /// <summary>
        /// on defaults to false, so passing only a colour code turns that LED off.
        /// </summary>
        private bool Led(byte led, bool on = false)
        {
            return Led(new byte[] { led, on ? LED_ON : LED_OFF });
        }

        public bool LedBlue(bool on)
        {
            return Led(LED_BLUE, on);
        }

        public bool LedBlueOn()
        {
            return LedBlue(true);
        }

        public bool LedBlueOff()
        {
            return LedBlue(false);
        }

        public bool LedGreen(bool on)
        {
            return Led(LED_GREEN, on);
        }

        public bool LedGreenOn()
        {
            return LedGreen(true);
        }

        public bool LedGreenOff()
        {
            return LedGreen(false);
        }

        public bool LedYellow(bool on)
        {
            return Led(LED_YELLOW, on);
        }

        public bool LedYellowOn()
        {
            return LedYellow(true);
        }

        public bool LedYellowOff()
        {
            return LedYellow(false);
        }

        public bool LedRed(bool on)
        {
            return Led(LED_RED, on);
        }

        public bool LedRedOn()
        {
            return LedRed(true);
        }

        public bool LedRedOff()
        {
            return LedRed(false);
        }

        /// <summary>
        /// Enumerable.All stops at the first false, so later actions never run. Waits return false
        /// on cancellation and LED calls return false on device errors, so either one ends the
        /// sequence with the LEDs as last set. An empty list returns true.
        /// </summary>
        private bool LedAutomate(params Func<bool>[] args)
        {
            return args.All(x => x());
        }

        /// <summary>
        /// &amp;&amp; stops at the first failure: if blue fails, green, yellow and red are not
        /// sent.
        /// </summary>
        public bool Led(bool blue, bool green, bool yellow, bool red)
        {
            return LedBlue(blue) && LedGreen(green) && LedYellow(yellow) && LedRed(red);
        }

        public bool LedAllOn()
        {
            return Led(true, true, true, true);
        }

        public bool LedAllOff()
        {
            return Led(false, false, false, false);
        }

        /// <summary>
        /// Leaves blue alone lit, the state the FromBlue walks start from; LedPlayStartWithRed sets
        /// up the mirror state for the FromRed walks.
        /// </summary>
        public bool LedPlayStartWithBlue()
        {
            return LedAutomate(LedBlueOn,
                               LedGreenOff,
                               LedYellowOff,
                               LedRedOff);
        }

        public bool LedPlayStartWithRed()
        {
            return LedAutomate(LedBlueOff,
                               LedGreenOff,
                               LedYellowOff,
                               LedRedOn);
        }
        /// <summary>
        /// Expects blue alone lit and moves the light one step at a time from blue through green
        /// and yellow to red, with two waits, ending with red alone lit. That end state is exactly
        /// where LedPlayMarqueeFromRed starts, which lets the loops alternate the two.
        /// </summary>
        private bool LedPlayMarqueeFromBlue(Func<bool> wait)
        {
            return LedAutomate(LedBlueOff,
                               LedGreenOn,
                               wait,
                               LedGreenOff,
                               LedYellowOn,
                               wait,
                               LedYellowOff,
                               LedRedOn);
        }

        /// <summary>
        /// Lights blue and waits before the walk, since the walk only turns blue off and never
        /// lights it; the other LEDs are left as they were.
        /// </summary>
        private bool LedPlayMarqueeFromBlue2(Func<bool> wait)
        {
            return LedAutomate(LedBlueOn,
                               wait)
                && LedPlayMarqueeFromBlue(wait);
        }

        /// <summary>
        /// wait is in milliseconds. The lambda returns false as soon as the token is signalled,
        /// because WaitOne then returns true early. Returns true only when every step ran. With
        /// wait 500 the three waits take about 1.5 seconds.
        /// </summary>
        public bool LedPlayMarqueeFromBlue(int wait, CancellationToken token)
        {
            return LedPlayMarqueeFromBlue2(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Mirror of the blue walk: starts from red alone lit, moves through yellow and green, and
        /// ends with blue alone lit.
        /// </summary>
        private bool LedPlayMarqueeFromRed(Func<bool> wait)
        {
            return LedAutomate(LedRedOff,
                               LedYellowOn,
                               wait,
                               LedYellowOff,
                               LedGreenOn,
                               wait,
                               LedGreenOff,
                               LedBlueOn);
        }
        /// <summary>
        /// Lights red and waits first, mirroring LedPlayMarqueeFromBlue2.
        /// </summary>
        private bool LedPlayMarqueeFromRed2(Func<bool> wait)
        {
            return LedAutomate(LedRedOn,
                               wait)
                && LedPlayMarqueeFromRed(wait);
        }
        public bool LedPlayMarqueeFromRed(int wait, CancellationToken token)
        {
            return LedPlayMarqueeFromRed2(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Lights, waits on and turns off each LED in turn from blue to red, four waits in all, and
        /// always ends with all four off; this is why its loop starts from LedAllOff.
        /// </summary>
        private bool LedPlayMarquee1FromBlue(Func<bool> wait)
        {
            return LedAutomate(LedBlueOn, wait,
                               LedBlueOff,
                               LedGreenOn, wait,
                               LedGreenOff,
                               LedYellowOn, wait,
                               LedYellowOff,
                               LedRedOn, wait,
                               LedRedOff);
        }
        public bool LedPlayMarquee1FromBlue(int wait, CancellationToken token)
        {
            return LedPlayMarquee1FromBlue(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Same single-LED pass from red to blue, also ending with all four off.
        /// </summary>
        private bool LedPlayMarquee1FromRed(Func<bool> wait)
        {
            return LedAutomate(LedRedOn, wait,
                               LedRedOff,
                               LedYellowOn, wait,
                               LedYellowOff,
                               LedGreenOn, wait,
                               LedGreenOff,
                               LedBlueOn, wait,
                               LedBlueOff);
        }
        public bool LedPlayMarquee1FromRed(int wait, CancellationToken token)
        {
            return LedPlayMarquee1FromRed(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Starting from blue alone lit, it lights the next LED before turning off the previous
        /// one, so the states run blue, blue+green, green, green+yellow, yellow, yellow+red, red,
        /// with five waits. It ends with red alone lit, the start state of LedPlayMarquee2FromRed.
        /// </summary>
        private bool LedPlayMarquee2FromBlue(Func<bool> wait)
        {
            return LedAutomate(LedGreenOn, wait,
                               LedBlueOff, wait,
                               LedYellowOn, wait,
                               LedGreenOff, wait,
                               LedRedOn, wait,
                               LedYellowOff);
        }

        /// <summary>
        /// Lights blue and waits before the overlapping walk, which itself never lights blue.
        /// </summary>
        private bool LedPlayMarquee2FromBlue2(Func<bool> wait)
        {
            return LedAutomate(LedBlueOn,
                               wait)
                && LedPlayMarquee2FromBlue(wait);
        }
        public bool LedPlayMarquee2FromBlue(int wait, CancellationToken token)
        {
            return LedPlayMarquee2FromBlue2(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Mirror of the overlapping walk, from red alone lit to blue alone lit.
        /// </summary>
        private bool LedPlayMarquee2FromRed(Func<bool> wait)
        {
            return LedAutomate(LedYellowOn, wait,
                               LedRedOff, wait,
                               LedGreenOn, wait,
                               LedYellowOff, wait,
                               LedBlueOn, wait,
                               LedGreenOff);
        }

        private bool LedPlayMarquee2FromRed2(Func<bool> wait)
        {
            return LedAutomate(LedRedOn,
                               wait)
                && LedPlayMarquee2FromRed(wait);
        }
        public bool LedPlayMarquee2FromRed(int wait, CancellationToken token)
        {
            return LedPlayMarquee2FromRed2(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Overlapping pairs like Marquee2 but from all off back to all off: blue, blue+green,
        /// green, green+yellow, yellow, yellow+red, red, then off, with seven waits.
        /// </summary>
        private bool LedPlayMarquee3FromBlue(Func<bool> wait)
        {
            return LedAutomate(LedBlueOn, wait,
                               LedGreenOn, wait,
                               LedBlueOff, wait,
                               LedYellowOn, wait,
                               LedGreenOff, wait,
                               LedRedOn, wait,
                               LedYellowOff, wait,
                               LedRedOff);
        }
        public bool LedPlayMarquee3FromBlue(int wait, CancellationToken token)
        {
            return LedPlayMarquee3FromBlue(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Mirror of Marquee3 from red to blue, also ending with all four off.
        /// </summary>
        private bool LedPlayMarquee3FromRed(Func<bool> wait)
        {
            return LedAutomate(LedRedOn, wait,
                               LedYellowOn, wait,
                               LedRedOff, wait,
                               LedGreenOn, wait,
                               LedYellowOff, wait,
                               LedBlueOn, wait,
                               LedGreenOff, wait,
                               LedBlueOff);
        }
        public bool LedPlayMarquee3FromRed(int wait, CancellationToken token)
        {
            return LedPlayMarquee3FromRed(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// With blue lit, it adds green, yellow and red one at a time, then clears blue, green and
        /// yellow in that order, with five waits. It ends with red alone lit, ready for
        /// LedPlayMarquee4FromRed.
        /// </summary>
        private bool LedPlayMarquee4FromBlue(Func<bool> wait)
        {
            return LedAutomate(LedGreenOn, wait,
                               LedYellowOn, wait,
                               LedRedOn, wait,
                               LedBlueOff, wait,
                               LedGreenOff, wait,
                               LedYellowOff);
        }

        private bool LedPlayMarquee4FromBlue2(Func<bool> wait)
        {
            return LedAutomate(LedBlueOn,
                               wait)
                && LedPlayMarquee4FromBlue(wait);
        }
        public bool LedPlayMarquee4FromBlue(int wait, CancellationToken token)
        {
            return LedPlayMarquee4FromBlue2(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Mirror of Marquee4: with red lit, it fills yellow, green and blue, then clears red,
        /// yellow and green, ending with blue alone lit.
        /// </summary>
        private bool LedPlayMarquee4FromRed(Func<bool> wait)
        {
            return LedAutomate(LedYellowOn, wait,
                               LedGreenOn, wait,
                               LedBlueOn, wait,
                               LedRedOff, wait,
                               LedYellowOff, wait,
                               LedGreenOff);
        }
        private bool LedPlayMarquee4FromRed2(Func<bool> wait)
        {
            return LedAutomate(LedRedOn,
                               wait)
                && LedPlayMarquee4FromRed(wait);
        }
        public bool LedPlayMarquee4FromRed(int wait, CancellationToken token)
        {
            return LedPlayMarquee4FromRed2(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Fills all four from blue to red, then empties them in the same order, with seven waits,
        /// ending with all off.
        /// </summary>
        private bool LedPlayMarquee5FromBlue(Func<bool> wait)
        {
            return LedAutomate(LedBlueOn, wait,
                               LedGreenOn, wait,
                               LedYellowOn, wait,
                               LedRedOn, wait,
                               LedBlueOff, wait,
                               LedGreenOff, wait,
                               LedYellowOff, wait,
                               LedRedOff);
        }

        public bool LedPlayMarquee5FromBlue(int wait, CancellationToken token)
        {
            return LedPlayMarquee5FromBlue(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Mirror of Marquee5: fills from red to blue, then empties from red to blue.
        /// </summary>
        private bool LedPlayMarquee5FromRed(Func<bool> wait)
        {
            return LedAutomate(LedRedOn, wait,
                               LedYellowOn, wait,
                               LedGreenOn, wait,
                               LedBlueOn, wait,
                               LedRedOff, wait,
                               LedYellowOff, wait,
                               LedGreenOff, wait,
                               LedBlueOff);
        }

        public bool LedPlayMarquee5FromRed(int wait, CancellationToken token)
        {
            return LedPlayMarquee5FromRed(() => !token.WaitHandle.WaitOne(wait));
        }

        /// <summary>
        /// Blocks the calling thread. It runs start, then wait, then repeats begin, waitMirror,
        /// end, waitMirror. Each begin half ends in the state its end half starts from and the
        /// other way round, so the light bounces back and forth. It returns only when a step
        /// returns false, from cancellation or an LED failure, and being void it cannot report
        /// which.
        /// </summary>
        private void LedLoopMarquee(Func<bool> wait,
                                    Func<bool> waitMirror,
                                    Func<bool> start,
                                    Func<Func<bool>, bool> begin,
                                    Func<Func<bool>, bool> end)
        {
            if (start() && wait())
            {
                // The empty body is intended: all the work is in the condition, and && stops the
                // loop at the first false step.
                do { } while (begin(wait) && waitMirror() && end(wait) && waitMirror());
            }
        }

        /// <summary>
        /// Turns milliseconds into wait steps: waitBetween is used after start and between steps
        /// inside a half, and waitMirror between the two halves. For example, 500 and 500 pause
        /// half a second at each point.
        /// </summary>
        private void LedLoopMarquee(int waitBetween,
                                    int waitMirror,
                                    CancellationToken token,
                                    Func<bool> start,
                                    Func<Func<bool>, bool> begin,
                                    Func<Func<bool>, bool> end)
        {
            LedLoopMarquee(() => !token.WaitHandle.WaitOne(waitBetween),
                           () => !token.WaitHandle.WaitOne(waitMirror),
                           start,
                           begin,
                           end);
        }
        /// <summary>
        /// Starts with blue alone lit and bounces between the blue and red walks; the overload that
        /// takes only a token uses 500 ms for both waits.
        /// </summary>
        public void LedLoopMarqueeFromBlue(int waitBetween,
                                           int waitMirror,
                                           CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedPlayStartWithBlue,
                           LedPlayMarqueeFromBlue,
                           LedPlayMarqueeFromRed);
        }

        public void LedLoopMarqueeFromBlue(CancellationToken token)
        {
            LedLoopMarqueeFromBlue(500, 500, token);
        }

        public void LedLoopMarqueeFromRed(int waitBetween,
                                          int waitMirror,
                                          CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedPlayStartWithRed,
                           LedPlayMarqueeFromRed,
                           LedPlayMarqueeFromBlue);
        }

        public void LedLoopMarqueeFromRed(CancellationToken token)
        {
            LedLoopMarqueeFromRed(500, 500, token);
        }
        /// <summary>
        /// The Marquee1, Marquee3 and Marquee5 loops start from LedAllOff because those halves
        /// begin and end with all LEDs off.
        /// </summary>
        public void LedLoopMarquee1FromBlue(int waitBetween,
                                            int waitMirror,
                                            CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedAllOff,
                           LedPlayMarquee1FromBlue,
                           LedPlayMarquee1FromRed);
        }

        public void LedLoopMarquee1FromBlue(CancellationToken token)
        {
            LedLoopMarquee1FromBlue(500, 500, token);
        }

        public void LedLoopMarquee1FromRed(int waitBetween,
                                           int waitMirror,
                                           CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedAllOff,
                           LedPlayMarquee1FromRed,
                           LedPlayMarquee1FromBlue);
        }

        public void LedLoopMarquee1FromRed(CancellationToken token)
        {
            LedLoopMarquee1FromRed(500, 500, token);
        }

        /// <summary>
        /// The Marquee2 and Marquee4 loops start from a single lit end LED, matching the state
        /// their halves expect.
        /// </summary>
        public void LedLoopMarquee2FromBlue(int waitBetween,
                                            int waitMirror,
                                            CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedPlayStartWithBlue,
                           LedPlayMarquee2FromBlue,
                           LedPlayMarquee2FromRed);
        }

        public void LedLoopMarquee2FromBlue(CancellationToken token)
        {
            LedLoopMarquee2FromBlue(500, 500, token);
        }

        public void LedLoopMarquee2FromRed(int waitBetween,
                                           int waitMirror,
                                           CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                          waitMirror,
                          token,
                          LedPlayStartWithRed,
                          LedPlayMarquee2FromRed,
                          LedPlayMarquee2FromBlue);
        }

        public void LedLoopMarquee2FromRed(CancellationToken token)
        {
            LedLoopMarquee2FromRed(500, 500, token);
        }

        public void LedLoopMarquee3FromBlue(int waitBetween,
                                            int waitMirror,
                                            CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedAllOff,
                           LedPlayMarquee3FromBlue,
                           LedPlayMarquee3FromRed);
        }

        public void LedLoopMarquee3FromBlue(CancellationToken token)
        {
            LedLoopMarquee3FromBlue(500, 500, token);
        }

        public void LedLoopMarquee3FromRed(int waitBetween,
                                           int waitMirror,
                                           CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedAllOff,
                           LedPlayMarquee3FromRed,
                           LedPlayMarquee3FromBlue);
        }

        public void LedLoopMarquee3FromRed(CancellationToken token)
        {
            LedLoopMarquee3FromRed(500, 500, token);
        }

        public void LedLoopMarquee4FromBlue(int waitBetween,
                                            int waitMirror,
                                            CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedPlayStartWithBlue,
                           LedPlayMarquee4FromBlue,
                           LedPlayMarquee4FromRed);
        }

        public void LedLoopMarquee4FromBlue(CancellationToken token)
        {
            LedLoopMarquee4FromBlue(500, 500, token);
        }

        public void LedLoopMarquee4FromRed(int waitBetween,
                                           int waitMirror,
                                           CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedPlayStartWithRed,
                           LedPlayMarquee4FromRed,
                           LedPlayMarquee4FromBlue);
        }

        public void LedLoopMarquee4FromRed(CancellationToken token)
        {
            LedLoopMarquee4FromRed(500, 500, token);
        }

        public void LedLoopMarquee5FromBlue(int waitBetween,
                                            int waitMirror,
                                            CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedAllOff,
                           LedPlayMarquee5FromBlue,
                           LedPlayMarquee5FromRed);
        }

        public void LedLoopMarquee5FromBlue(CancellationToken token)
        {
            LedLoopMarquee5FromBlue(500, 500, token);
        }

        public void LedLoopMarquee5FromRed(int waitBetween,
                                           int waitMirror,
                                           CancellationToken token)
        {
            LedLoopMarquee(waitBetween,
                           waitMirror,
                           token,
                           LedAllOff,
                           LedPlayMarquee5FromRed,
                           LedPlayMarquee5FromBlue);
        }

        public void LedLoopMarquee5FromRed(CancellationToken token)
        {
            LedLoopMarquee5FromRed(500, 500, token);
        }

        /// <summary>
        /// Sends three framed commands in order: start a beeper sequence, add one event, play it.
        /// Each one waits for and checks its own reply. The ints are cast to bytes without checks,
        /// so 300 becomes 44. A failure at any step closes the stream and returns false.
        /// </summary>
        public bool Beep(int volume, int pitch, int duration)
        {
            lock (this)
            {
                if (!InitDevice())
                    return false;

                try
                {
                    SendCommand(CMD_START_BEEPER_SEQUENCE, new byte[] { });
                    SendCommand(CMD_BEEPER_EVENT, new byte[] { (byte)volume, (byte)pitch, (byte)duration });
                    SendCommand(CMD_PLAY_BEEPER_SEQUENCE, new byte[] { });
                    return true;
                }
                catch (Exception)
                {
                    ResetDevice();
                    return false;
                }
            }
        }

        /// <summary>
        /// Default beep values passed straight to Beep; BeepCard below does the same with other
        /// values.
        /// </summary>
        public bool Beep()
        {
            return Beep(100, 8, 50);
        }

        public bool BeepCard()
        {
            return Beep(100, 10, 200);
        }

        /// <summary>
        /// Returns true at once when already in boot-loader mode. Otherwise it opens the device if
        /// needed and returns true only when indexed strings 7 and 9 both come back non-null; any
        /// exception closes the stream and gives false.
        /// </summary>
        public bool SwitchToBootloader()
        {
            if (IsBootLoader)
                return true;

            lock (this)
            {
                if (!InitDevice())
                    return false;

                try
                {
                    return Win32.HidD_GetIndexedString(mDevice.SafeFileHandle.DangerousGetHandle(), 7) != null
                        && Win32.HidD_GetIndexedString(mDevice.SafeFileHandle.DangerousGetHandle(), 9) != null;
                }
                catch (Exception)
                {
                    ResetDevice();
                    return false;
                }
            }
        }

        /// <summary>
        /// Only acts in boot-loader mode, and then sends a raw, unframed report with the reset code
        /// in byte 1, zero-padded to the report size. No reply is read, so true means only that the
        /// write finished within its timeout.
        /// </summary>
        public bool SwitchToNormal()
        {
            if (!IsBootLoader)
                return true;

            lock (this)
            {
                if (!InitDevice())
                    return false;

                try
                {
                    WriteDeviceDirect(new byte[] { 0, BOOTMODE_RESET_DEVICE, 0 });
                    return true;
                }
                catch (Exception)
                {
                    ResetDevice();
                    return false;
                }
            }
        }

        /// <summary>
        /// The file is opened with FileShare.ReadWrite so another process holding it open does not
        /// block the read; the stream is disposed once the stream overload returns.
        /// </summary>
        public bool ProgramConfig(string filename)
        {
            using (var strm = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return ProgramConfig(strm);
        }

        /// <summary>
        /// Parses Intel HEX text into a map from 32-bit address to data bytes. Returns null when a
        /// line lacks the leading colon, a checksum fails or any parse or Substring call throws; an
        /// empty line fails the colon test too. Parsing stops at the end-of-file record, and text
        /// without one returns what was gathered. A later record for the same address replaces the
        /// earlier one.
        /// </summary>
        private static Dictionary<uint, byte[]> ReadConfig(Stream strm)
        {
            var dict = new Dictionary<uint, byte[]>();
            try
            {
                // leaveOpen is true, so disposing the reader leaves the caller's stream open; a
                // byte-order mark, if present, overrides ASCII.
                using (var sr = new StreamReader(strm, Encoding.ASCII, true, 4096, true))
                {
                    uint upperAddress = 0;
                    while (!sr.EndOfStream)
                    {
                        var str = sr.ReadLine();
                        if (!str.StartsWith(":"))
                            return null;

                        str = str.Substring(1);
                        // Once the colon is removed, characters 0-1 hold the byte count, 2-5 the
                        // address, 6-7 the record type, then the data as count*2 characters and
                        // two checksum characters.
                        var length = int.Parse(str.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                        if (!ChecksumCheck(str, length))
                            return null;

                        var type = uint.Parse(str.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                        switch (type)
                        {
                            case HEX_FILE_EXTENDED_LINEAR_ADDRESS:
                                // Holds the upper 16 address bits; it applies to every data record
                                // after it until the next such record.
                                upperAddress = uint.Parse(str.Substring(8, length * 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                                break;

                            case HEX_FILE_EOF:
                                return dict;

                            case HEX_FILE_DATA:
                                // For example, an upper value of 0x0001 and a record offset of
                                // 0x2000 give the key 0x00012000.
                                uint address = (upperAddress << 16) + uint.Parse(str.Substring(2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                                // The data field is count*2 hex characters starting at character
                                // 8, turned into bytes by FromHexToBytes.
                                dict[address] = str.Substring(8, length * 2).FromHexToBytes();
                                break;
                        }
                    }

                    return dict;
                }
            }
            catch (Exception)
            {
                // Any exception while parsing is reported as null, the same as a malformed line.
                return null;
            }
        }

        /// <summary>
        /// Sums length+4 bytes (the count, two address bytes, the type and the data), takes the
        /// two's complement and compares its low byte with the record's checksum. For ":00000001FF"
        /// the sum is 1, ~1+1 is 0xFFFFFFFF, and its low byte 0xFF matches. A line too short for
        /// its count throws from Substring.
        /// </summary>
        private static bool ChecksumCheck(string data, int length)
        {
            uint result = 0;
            for (int i = 0; i < length + 4; i++)
            {
                result += uint.Parse(data.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            result = (~result) + 1;
            return (result & 0xFF) == uint.Parse(data.Substring(8 + (length * 2), 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The order matters: the whole frame is written before any reply is read. The checked
        /// payload is returned, and exceptions pass up to the public command, which closes the
        /// stream.
        /// </summary>
        private byte[] SendCommand(byte cmd, params byte[] data)
        {
            WriteDevice(CreateCommand(cmd, data));
            return CheckResultData(cmd, ReadDevice());
        }

        /// <summary>
        /// Rebuilds a reply from input reports. In each report, byte 1 is the payload count, byte 2
        /// is 0 when more reports follow, and the payload starts at byte 3. With 65-byte reports,
        /// each carries up to 62 bytes, so a 100-byte reply comes as 62 bytes with flag 0, then 38
        /// with flag 1.
        /// </summary>
        private byte[] ReadDevice()
        {
            using (var result = new MemoryStream())
            {
                var buffer = new byte[mReadBufferSize];
                var bufferLength = buffer.Length - 3;
                do
                {
                    int length = ReadDevice(buffer, 0, buffer.Length);
                    // Throws when a report is shorter than its three header bytes or its count
                    // asks for more bytes than were read.
                    if (length < 3 || (length - 3) < buffer[1])
                        throw new IOException("Expected more data");

                    result.Write(buffer, 3, (buffer[1] > bufferLength) ? bufferLength : buffer[1]);
                } while (buffer[2] == 0);
                return result.ToArray();
            }
        }

        /// <summary>
        /// Reads a single report and trims it to the bytes actually read, without parsing any
        /// header.
        /// </summary>
        private byte[] ReadDeviceDirect()
        {
            var buffer = new byte[mReadBufferSize];
            int length = ReadDevice(buffer, 0, buffer.Length);
            if (length < buffer.Length)
            {
                var newBuffer = new byte[length];
                Array.Copy(buffer, newBuffer, newBuffer.Length);
                buffer = newBuffer;
            }
            return buffer;
        }

        /// <summary>
        /// Waits up to three seconds for the read; on timeout it cancels the token and throws
        /// TimeoutException. A failed read comes out of Wait as an AggregateException.
        /// </summary>
        private int ReadDevice(byte[] buffer, int offset, int count)
        {
            using (var source = new CancellationTokenSource())
            {
                var task = mDevice.ReadAsync(buffer, offset, count, source.Token);
                if (!task.Wait(3000))
                {
                    source.Cancel();
                    throw new TimeoutException("Read operation timed out");
                }
                return task.Result;
            }
        }

        /// <summary>
        /// Builds one boot-loader program report: the packed header at offsets 0-6, then 0xFF
        /// padding, then count data bytes right-aligned at the end. With a 65-byte report and count
        /// 56, bytes 7-8 are 0xFF and the data fills 9-64. count must not exceed the report length
        /// minus 7, or the data lands over the header.
        /// </summary>
        private unsafe void WriteConfigDirect(uint address, byte[] data, int index, int count)
        {
            var buffer = new byte[mWriteBufferSize];
            fixed (byte* ptr = buffer)
            {
                var cmd = (READER_PROGRAM_DEVICE*)ptr;
                cmd->Command = BOOTMODE_PROGRAM_DEVICE;
                cmd->Address = address;
                cmd->BytesPerPacket = (byte)count;
            }
            // Fills the gap between the seven-byte header and the right-aligned data with 0xFF.
            for (int i = sizeof(READER_PROGRAM_DEVICE); i < buffer.Length - count; i++)
            {
                buffer[i] = 0xFF;
            }
            Array.Copy(data, index, buffer, buffer.Length - count, count);
            WriteDevice(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Copies the bytes to the start of a zeroed report-sized buffer; data longer than a report
        /// makes Array.Copy throw.
        /// </summary>
        private void WriteDeviceDirect(params byte[] data)
        {
            var buffer = new byte[mWriteBufferSize];
            Array.Copy(data, buffer, data.Length);
            WriteDevice(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Splits a frame over output reports using the same header as ReadDevice: byte 1 is the
        /// chunk length, byte 2 is 1 only on the last chunk, and the data starts at byte 3. With
        /// 65-byte reports, 100 bytes go as 62 with flag 0, then 38 with flag 1. Empty data sends
        /// nothing.
        /// </summary>
        private unsafe void WriteDevice(byte[] data)
        {
            var buffer = new byte[mWriteBufferSize];
            var bufferLength = buffer.Length - 3;
            for (int i = 0; i < data.Length;)
            {
                var length = data.Length - i;
                length = (length > bufferLength) ? bufferLength : length;
                fixed (byte* ptr = buffer)
                {
                    // Clearing each time keeps byte 0 at zero and stops a short final chunk from
                    // carrying bytes left over from the previous one.
                    Win32.ZeroMemory((IntPtr)ptr, (IntPtr)buffer.Length);
                }
                buffer[1] = (byte)length;
                if ((i + length) < data.Length)
                    buffer[2] = 0;
                else
                    buffer[2] = 1;

                Array.Copy(data, i, buffer, 3, length);
                WriteDevice(buffer, 0, buffer.Length);

                i += length;
            }
        }

        /// <summary>
        /// Same three-second limit as reads. Finishing only means the stream accepted the report;
        /// no reply is implied.
        /// </summary>
        private void WriteDevice(byte[] buffer, int offset, int count)
        {
            using (var source = new CancellationTokenSource())
            {
                var task = mDevice.WriteAsync(buffer, offset, count, source.Token);
                if (!task.Wait(3000))
                {
                    source.Cancel();
                    throw new TimeoutException("Write operation timed out");
                }
            }
        }

        /// <summary>
        /// Frame layout: four magic bytes, a length byte of 1 plus the payload length, the command,
        /// the payload, then a two-byte CRC with the high byte first. CMD_GET_CARDDATA with no
        /// payload gives 4+1+1+2 = 8 bytes and a length byte of 1. Null data counts as empty.
        /// </summary>
        private static byte[] CreateCommand(byte cmd, params byte[] data)
        {
            var buffer_length = 1 + (data?.Length ?? 0);
            using (var stream = new MemoryStream())
            {
                stream.WriteBytes(BitConverter.GetBytes(Extension.NetworkByteOrder(LORVARA_4200READER_MAGIC)));
                stream.WriteByte((byte)buffer_length);
                stream.WriteByte(cmd);
                if (buffer_length > 1)
                    stream.WriteBytes(data);
                // The CRC is computed by Cryptography.CRC16 with the given parameters over
                // everything written so far, magic through payload.
                var crc = Cryptography.CRC16(stream.ToArray(), 0x8408, 0xFFFF);
                stream.WriteByte((byte)((crc >> 8) & 0xff));
                stream.WriteByte((byte)(crc & 0xff));
                return stream.ToArray();
            }

        }

        /// <summary>
        /// Checks a reply against the frame layout CreateCommand builds and returns a copy of its
        /// payload; any mismatch throws, and the public command then closes the stream.
        /// </summary>
        private static byte[] CheckResultData(byte cmd, byte[] data)
        {
            // Eight bytes is the smallest frame: a six-byte header plus the two trailing bytes.
            if (data.Length < 8)
                throw new Exception("Expected more data");
            if (IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 0)) != unchecked((int)LORVARA_4200READER_MAGIC))
                throw new Exception("Invalid magic");
            // The reply must echo the command that was sent.
            if (data[5] != cmd)
                throw new Exception("Invalid command");

            // The length byte counts the command too. A length byte of 5 gives 4 payload bytes
            // copied from offset 6, and a length byte of 0 gives -1, which is rejected. The
            // payload must leave room for the two CRC bytes behind it.
            var length = data[4] - 1;
            if (length < 0 || length > (data.Length - 8))
                throw new Exception("Invalid header data");

            var result = new byte[length];
            Array.Copy(data, 6, result, 0, result.Length);

            return result;
        }

        /// <summary>
        /// Closing first makes the report sizes and identity strings be read again. Returns false
        /// and leaves the stream closed when the device is no longer present.
        /// </summary>
        public bool Reload()
        {
            // Locked as the commands are, so no command loses its handle halfway.
            lock (this)
            {
                ResetDevice();

                if (!IsPresent)
                    return false;

                return InitDevice();
            }
        }

        /// <summary>
        /// A null device gives null rather than a reader.
        /// </summary>
        public static UsbRfidReader FromDevice(HidDevice device)
            => (device != null) ? new UsbRfidReader(device) : null;

        public static UsbRfidReader FindReader(string enumerator)
            => FromDevice(Device.GetHidDevice(enumerator));

        /// <summary>
        /// Each reader opens its device in the constructor without reporting failure, so an entry
        /// may have no open handle; CanWrite or Reload shows whether it opened.
        /// </summary>
        public static UsbRfidReader[] FindReaders(string enumerator)
            => Device.GetHidDevices(enumerator)
                .Select(x => new UsbRfidReader(x))
                .ToArray();

        public static UsbRfidReader FindActiveReader(string enumerator)
            => FromDevice(Device.GetActiveHidDevice(enumerator));

        public static UsbRfidReader[] FindActiveReaders(string enumerator)
            => Device.GetActiveHidDevices(enumerator)
                .Select(x => new UsbRfidReader(x))
                .ToArray();
    }
}
