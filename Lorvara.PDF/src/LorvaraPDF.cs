using System;
using System.Runtime.InteropServices;

namespace Lorvara.PDF {
    public class LorvaraPDF : IDisposable {
        /// <summary>
        /// Both builds export the same entry-point names under the same file name and differ only
        /// by folder. A DllImport names one fixed path, which is why every entry point below is
        /// declared twice, once against each constant.
        /// </summary>
        private const string DPL32 = @".\Talvetor.PDF32\DPL.dll";
        /// <summary>
        /// The runtime resolves a DllImport when that method is first called. Only the declaration
        /// chosen by the IntPtr.Size test is ever bound, so a 64-bit process never loads the 32-bit
        /// file, and the reverse.
        /// </summary>
        private const string DPL64 = @".\Talvetor.PDF64\DPL.dll";

        public LorvaraPDF() {
            // Each LorvaraPDF object gets its own native instance, and every instance method
            // passes this ID along. The selection-based calls (SelectDocument, SelectPage,
            // SelectFont, SelectImage) take no other handle, so what is selected is kept per
            // instance. This is the first call into the native library. If the file for the
            // current bitness is missing it throws DllNotFoundException; if the file has the wrong
            // bitness it throws BadImageFormatException. The returned ID is stored without a
            // check, and 0 is what Dispose treats as nothing to release.
            InstanceID = CreateLibrary();
        }

        /// <summary>
        /// Covers objects that are never disposed, and runs on the finalizer thread. If the
        /// constructor threw, the runtime still finalizes the object. InstanceID is then still 0,
        /// so no release is attempted.
        /// </summary>
        ~LorvaraPDF() {
            Dispose(false);
        }

        #region Member Declarations

        /// <summary>
        /// 0 both before the constructor assigns a value and after Dispose. The setter is private,
        /// so only the constructor and Dispose(bool) change it.
        /// </summary>
        public int InstanceID { get; private set; }

        /// <summary>
        /// Keyset locations for SetSignProcessKeyset and for the store-based SignFile overload. The
        /// values 1 and 2 match crUserkeyset and crMachineKeyset in SetSignProcessKeyset's
        /// parameter description.
        /// </summary>
        public const int CRYPT_USER_KEYSET = 0x1;
        public const int CRYPT_MACHINE_KEYSET = 0x2;

        #endregion

        #region Public API

        /// <summary>
        /// Releases first, then tells the GC that the finalizer need not run.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            // Comes after the release, so if Dispose(true) throws before InstanceID is cleared,
            // the finalizer still runs later and retries the release.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The StdCall setting matters only for the 32-bit library. On x64 there is a single
        /// calling convention, and the setting is ignored.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLAddImageFromString", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLAddImageFromString32(int InstanceID, IntPtr Source, int Options);

        [DllImport(DPL64, EntryPoint = "DPLAddImageFromString", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLAddImageFromString64(int InstanceID, IntPtr Source, int Options);

        /// <summary>
        /// DPLAddImageFromString adds an image from the Source to the library.
        ///          Currently Supported image file formats are JPEG and TIFF
        /// </summary>
        /// <param name="Source">Pointer to the image to add to the library</param>
        /// <param name="Options">Options currently not used</param>
        /// <returns>The ImageID</returns>
        public static int AddImageFromString(int InstanceID, IntPtr Source, int Options) {
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one. Every wrapper in this
            // class uses the same test, so any size other than 4 goes to the 64-bit library. The
            // static overloads take the instance ID explicitly, so an ID from CreateLibrary can be
            // used without a LorvaraPDF object.
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLAddImageFromString32(InstanceID, Source, Options));
            return (LorvaraPDF.DPLAddImageFromString64(InstanceID, Source, Options));
        }

        /// <summary>
        /// DPLAddImageFromString adds an image from the Source to the library.
        ///          Currently Supported image file formats are JPEG and TIFF
        /// </summary>
        /// <param name="Source">Pointer to the image to add to the library</param>
        /// <param name="Options">Options currently not used</param>
        /// <returns>The ImageID</returns>
        public int AddImageFromString(IntPtr Source, int Options) {
            // Same call bound to this object's instance. Source must point to memory that stays
            // valid until the call returns.
            return AddImageFromString(InstanceID, Source, Options);
        }

        /// <inheritdoc cref="AddImageFromString(System.IntPtr,System.Int32)"/>
        public int AddImageFromString(byte[] Source, int Options) {
            // The native buffer is sized to exactly Source.Length bytes. It lives only until the
            // using block ends, right after the image is added. A null Source throws
            // NullReferenceException here at Source.Length, before AddToBuffer's own null check is
            // reached.
            using (SafeBufferHandle InputBuffer = this.CreateSafeBuffer(Source.Length)) {
                // The copy must finish before the buffer pointer is handed to the image call. The
                // two steps cannot be reordered.
                AddToBuffer(InputBuffer, Source);
                // DangerousGetHandle does not take a reference on the handle. The pointer stays
                // valid only because the enclosing using block keeps the wrapper undisposed until
                // this call returns.
                return this.AddImageFromString(InputBuffer.DangerousGetHandle(), Options);
            }
        }

        /// <inheritdoc cref="AddImageFromString(System.Byte[],System.Int32)"/>
        public int AddImageFromBytes(byte[] Source, int Options) {
            // Same operation as AddImageFromString(byte[]). The name states that the input is a
            // managed byte array rather than a native pointer.
            return AddImageFromString(Source, Options);
        }


        [DllImport(DPL32, EntryPoint = "DPLAddToBuffer", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLAddToBuffer32(int InstanceID, IntPtr Buffer, IntPtr Source, int SourceLength);

        [DllImport(DPL64, EntryPoint = "DPLAddToBuffer", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLAddToBuffer64(int InstanceID, IntPtr Buffer, IntPtr Source, int SourceLength);

        /// <summary>
        /// DPLAddToBuffer adds data from SourceData to an existing buffer in memory.
        /// </summary>
        /// <param name="Buffer">reference to a previously created buffer</param>
        /// <param name="Source">The source data</param>
        /// <param name="SourceLength">The length of the source data in bytes</param>
        /// <returns>total number of bytes copied to the buffer</returns>
        public static int AddToBuffer(int InstanceID, IntPtr Buffer, IntPtr Source, int SourceLength) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLAddToBuffer32(InstanceID, Buffer, Source, SourceLength));
            return (LorvaraPDF.DPLAddToBuffer64(InstanceID, Buffer, Source, SourceLength));
        }

        /// <summary>
        /// DPLAddToBuffer adds data from SourceData to an existing buffer in memory.
        /// </summary>
        /// <param name="Buffer">reference to a previously created buffer</param>
        /// <param name="Source">The source data</param>
        /// <returns>total number of bytes copied to the buffer</returns>
        public unsafe int AddToBuffer(SafeBufferHandle Buffer, byte[] Source) {
            // Without this check, fixed would accept a null array and the failure would surface as
            // a NullReferenceException from Source.Length. This way the caller gets
            // ArgumentNullException naming the parameter.
            if (Source == null) {
                throw new ArgumentNullException("Source");
            }

            // fixed pins the array so the GC cannot move it while the native side copies through
            // p. The pointer must not be kept beyond the block. For an empty array, fixed yields a
            // null pointer, so the native call gets IntPtr.Zero with a length of 0.
            fixed (byte* p = Source)
            {
                // The result is the native count of bytes copied. For a full copy it would equal
                // Source.Length.
                return this.AddToBuffer(Buffer, (IntPtr) p, Source.Length);
            }
        }

        /// <inheritdoc cref="AddToBuffer(SafeBufferHandle,byte[])"/>
        public unsafe int AddToBuffer(SafeBufferHandle Buffer, byte[] Source, int Offset, int Length) {
            // Same null rule as the whole-array overload. It is checked first because the range
            // checks below read Source.Length.
            if (Source == null) {
                throw new ArgumentNullException("Source");
            }

            // Offset is validated before Length because the Length bound below is derived from it.
            if (Offset < 0 || Offset > Source.Length) {
                throw new IndexOutOfRangeException("Offset out of range.");
            }

            // Written as Source.Length - Offset rather than Offset + Length, so large values
            // cannot overflow int. For example, 2,000,000,000 + 500,000,000 would wrap negative
            // and pass a naive check. After the Offset check the subtraction is never negative.
            // For a 10-byte array with Offset 4, Length may be 0 to 6.
            if (Length < 0 || Length > Source.Length - Offset) {
                throw new ArgumentOutOfRangeException("Length out of range.");
            }

            // The whole array is pinned and the copy starts Offset bytes in. With Offset 4 and
            // Length 3, bytes 4, 5 and 6 are copied; Offset may be Source.Length when Length is 0.
            fixed (byte* p = Source)
            {
                return this.AddToBuffer(Buffer, (IntPtr) (p + Offset), Length);
            }
        }

        /// <inheritdoc cref="AddToBuffer(System.IntPtr,System.IntPtr,System.Int32)"/>
        public int AddToBuffer(SafeBufferHandle Buffer, IntPtr Source, int SourceLength) {
            // The SafeBufferHandle has to stay undisposed for the length of this call, since the
            // raw pointer passed on carries no reference of its own.
            return this.AddToBuffer(Buffer.DangerousGetHandle(), Source, SourceLength);
        }

        /// <inheritdoc cref="AddToBuffer(System.Int32,System.IntPtr,System.IntPtr,System.Int32)"/>
        public int AddToBuffer(IntPtr Buffer, IntPtr Source, int SourceLength) {
            // Named arguments keep Buffer and Source from being swapped. Both are IntPtr, so the
            // compiler would not catch the mix-up by type.
            return (AddToBuffer(
                InstanceID: InstanceID,
                Buffer: Buffer,
                Source: Source,
                SourceLength: SourceLength));
        }


        /// <summary>
        /// Embed is passed as an int: 1 embeds the font in the PDF, 0 does not. In PDF/A mode,
        /// SetPDFAMode's notes ask for 1. The font name travels as UTF-16, so a face name such as
        /// "Courier New" is sent as typed.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLAddTrueTypeFont", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLAddTrueTypeFont32(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string FontName, int Embed);

        [DllImport(DPL64, EntryPoint = "DPLAddTrueTypeFont", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLAddTrueTypeFont64(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string FontName, int Embed);

        /// <summary>
        /// DPLAddTrueTypeFont adds a font object from the Source to the library.
        /// 				Currently only TrueType fonts are supported.
        /// </summary>
        /// <param name="FontName">The facename of the truetype font, example "Courier New"</param>
        /// <param name="Embed">1 to embed font inside the PDF, 0 to not embed.</param>
        /// <returns>The FontID</returns>
        public static int AddTrueTypeFont(int InstanceID, string FontName, int Embed) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLAddTrueTypeFont32(InstanceID, FontName, Embed));
            return (LorvaraPDF.DPLAddTrueTypeFont64(InstanceID, FontName, Embed));
        }

        /// <summary>
        /// DPLAddTrueTypeFont adds a font object from the Source to the library.
        /// 				Currently only TrueType fonts are supported.
        /// </summary>
        /// <param name="FontName">The facename of the truetype font, example "Courier New"</param>
        /// <param name="Embed">1 to embed font inside the PDF, 0 to not embed.</param>
        /// <returns>The FontID</returns>
        public int AddTrueTypeFont(string FontName, int Embed) {
            return AddTrueTypeFont(InstanceID, FontName, Embed);
        }


        /// <summary>
        /// The length reported is kept per instance and is replaced by the next call that yields an
        /// Ansi result. Read it immediately after the call it belongs to, as SaveToBytes does.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLAnsiStringResultLength", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLAnsiStringResultLength32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLAnsiStringResultLength", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLAnsiStringResultLength64(int InstanceID);

        /// <summary>
        /// DPLAnsiStringResultLength returns the length of the last AnsiString result returned by one
        /// of the DPLLibrary function calls.
        /// </summary>
        /// <returns>The length of the last returned Ansi string</returns>
        public static int AnsiStringResultLength(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLAnsiStringResultLength32(InstanceID));
            return (LorvaraPDF.DPLAnsiStringResultLength64(InstanceID));
        }

        /// <summary>
        /// DPLAnsiStringResultLength returns the length of the last AnsiString result returned by one
        /// of the DPLLibrary function calls.
        /// </summary>
        /// <returns>The length of the last returned Ansi string</returns>
        public int AnsiStringResultLength() {
            return AnsiStringResultLength(InstanceID);
        }


        /// <summary>
        /// Page 0 means the current page, and other values are page numbers counted from 1. The
        /// CaptureID returned is what DrawCapturedPage takes, and that call draws into whichever
        /// document is selected when it runs.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLCapturePage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLCapturePage32(int InstanceID, int Page);

        [DllImport(DPL64, EntryPoint = "DPLCapturePage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLCapturePage64(int InstanceID, int Page);


        ///<summary>DPLCapturePage function to capture the current page in the selected or specified document.</summary>
        /// <param name = "Page"> Page Number of page to render, if 0 render current page.</param>
        /// <returns>Capture id of captured page.</returns>
        public static int CapturePage(int InstanceID, int Page) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLCapturePage32(InstanceID, Page));
            return (LorvaraPDF.DPLCapturePage64(InstanceID, Page));
        }

        ///<summary>DPLCapturePage function to capture the current page in the selected or specified document.</summary>
        /// <param name = "Page"> Page Number of page to render, if 0 render current page.</param>
        /// <returns>Capture id of captured page.</returns>
        public int CapturePage(int Page) {
            return CapturePage(InstanceID, Page);
        }


        /// <summary>
        /// The width depends on the font, size and scaling selected on this instance at the time of
        /// the call. Measuring after changing any of them can give a different number for the same
        /// CharCode.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLCharWidth", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLCharWidth32(int InstanceID, int CharCode);

        [DllImport(DPL64, EntryPoint = "DPLCharWidth", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLCharWidth64(int InstanceID, int CharCode);

        /// <summary>
        /// Function to Determines the length of the specified character code, in the selected document and page.
        /// </summary>
        /// <param name="CharCode">Character CharCode to Measure.</param>
        /// <returns>The width of the character code.</returns>
        public static int CharWidth(int InstanceID, int CharCode) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLCharWidth32(InstanceID, CharCode));
            return (LorvaraPDF.DPLCharWidth64(InstanceID, CharCode));
        }

        /// <summary>
        /// Function to Determines the length of the specified character code, in the selected document and page.
        /// </summary>
        /// <param name="CharCode">Character CharCode to Measure.</param>
        /// <returns>The width of the character code.</returns>
        public int CharWidth(int CharCode) {
            return CharWidth(InstanceID, CharCode);
        }


        /// <summary>
        /// Returns a raw pointer that only the static ReleaseBuffer frees, and it must be released
        /// with the same instance ID. The instance methods in this class never use the raw form
        /// themselves; they go through CreateSafeBuffer.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLCreateBuffer", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr DPLCreateBuffer32(int InstanceID, int BufferLength);

        [DllImport(DPL64, EntryPoint = "DPLCreateBuffer", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr DPLCreateBuffer64(int InstanceID, int BufferLength);

        /// <summary>
        /// DPLCreateBuffer create a buffer with (initial) length BufferLength.
        /// The returned buffer pointer is required for many functions.
        /// When done with the buffer it must be released calling DPLReleaseBuffer.
        /// </summary>
        /// <returns>Pointer to the allocated buffer.</returns>
        public static IntPtr CreateBuffer(int InstanceID, int BufferLength) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLCreateBuffer32(InstanceID, BufferLength));
            return (LorvaraPDF.DPLCreateBuffer64(InstanceID, BufferLength));
        }

        /// <summary>
        /// DPLCreateBuffer create a buffer with (initial) length BufferLength.
        /// The returned buffer pointer is required for many functions.
        /// When done with the buffer it must be released calling DPLReleaseBuffer.
        /// </summary>
        /// <returns>Pointer to the allocated buffer.</returns>
        public IntPtr CreateBuffer(int BufferLength) {
            // The caller owns the returned pointer and must pass it to ReleaseBuffer. Prefer
            // CreateSafeBuffer when the buffer's lifetime fits a using block.
            return CreateBuffer(InstanceID, BufferLength);
        }

        /// <summary>
        /// DPLCreateBuffer create a buffer with (initial) length BufferLength.
        /// The returned buffer pointer is required for many functions.
        /// When done with the buffer it must be released calling DPLReleaseBuffer.
        /// </summary>
        /// <returns>Pointer to the allocated buffer.</returns>
        public SafeBufferHandle CreateSafeBuffer(int BufferLength) {
            // The wrapper receives this object and the raw pointer. Every caller in this class
            // holds it in a using block, so the native buffer is given back even when the call
            // that uses it throws.
            return new SafeBufferHandle(this, this.CreateBuffer(BufferLength), true);
        }


        /// <summary>
        /// The static form hands the instance's lifetime to the caller. Nothing in this class
        /// finalizes an ID obtained this way, so it must be paired with ReleaseLibrary.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLCreateLibrary", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLCreateLibrary32();

        [DllImport(DPL64, EntryPoint = "DPLCreateLibrary", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLCreateLibrary64();

        /// <summary>
        /// DPLCreateLibrary create a new instance of the library
        /// </summary>
        public static int CreateLibrary() {
            // Takes no instance ID, so the same IntPtr.Size test is the only thing that decides
            // which library creates the instance.
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLCreateLibrary32());
            return (LorvaraPDF.DPLCreateLibrary64());
        }


        /// <summary>
        /// CaptureID must come from CapturePage on the same instance. Left, Top, Width and Height
        /// are in the document's current units, so SetMeasurementUnits changes what these numbers
        /// mean.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLDrawCapturedPage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLDrawCapturedPage32(int InstanceID, int CaptureID, double Left, double Top, double Width, double Height);

        [DllImport(DPL64, EntryPoint = "DPLDrawCapturedPage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLDrawCapturedPage64(int InstanceID, int CaptureID, double Left, double Top, double Width, double Height);


        /// <summary>
        /// DPLDrawCapturedPage function to draw a previously captured page in the selected document at the specified position.
        /// </summary>
        /// <param name = "CaptureID">ID of captured page.</param>
        /// <param name = "Left">Horizontal position of the left border of the page.</param>
        /// <param name = "Top">Vertical position of the frame border of the page (units as used in the document).</param>
        /// <param name = "Width">Horizontal size of page to fill (units as used in the document).</param>
        /// <param name = "Height">Vertical size of page to fill (units as used in the document).</param>
        /// <returns>1 if successful, 0 otherwise.</returns>
        public static int DrawCapturedPage(int InstanceID, int CaptureID, double Left, double Top, double Width, double Height) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLDrawCapturedPage32(InstanceID, CaptureID, Left, Top, Width, Height));
            return (LorvaraPDF.DPLDrawCapturedPage64(InstanceID, CaptureID, Left, Top, Width, Height));
        }

        /// <summary>
        /// DPLDrawCapturedPage function to draw a previously captured page in the selected document at the specified position.
        /// </summary>
        /// <param name = "CaptureID">ID of captured page.</param>
        /// <param name = "Left">Horizontal position of the left border of the page.</param>
        /// <param name = "Top">Vertical position of the frame border of the page (units as used in the document).</param>
        /// <param name = "Width">Horizontal size of page to fill (units as used in the document).</param>
        /// <param name = "Height">Vertical size of page to fill (units as used in the document).</param>
        /// <returns>1 if successful, 0 otherwise.</returns>
        public int DrawCapturedPage(int CaptureID, double Left, double Top, double Width, double Height) {
            return DrawCapturedPage(InstanceID, CaptureID, Left, Top, Width, Height);
        }


        /// <summary>
        /// Acts on the image and page selected on this instance. Pass 0 for Width and Height to
        /// keep the image's own resolution. For a 600-pixel-wide image stored at 300 DPI, that is 2
        /// inches, or 144 points.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLDrawImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLDrawImage32(int InstanceID, double Left, double Top, double Width, double Height);

        [DllImport(DPL64, EntryPoint = "DPLDrawImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLDrawImage64(int InstanceID, double Left, double Top, double Width, double Height);
        /// <summary>
        /// DPLDrawImage draws the currently selected image into the currently selected page
        ///    and document. A new page and/or document may be created by this function if
        ///    a document and page don't exist.  The image is drawn with its own resolution.
        ///    Using the DPLFitImage function with HorizontalAlignment = 0 and VerticalAlignment = 0,
        ///    while setting the origin to opBottomLeft makes drawing an image
        ///    with the correct resolution the default situation.
        /// </summary>
        /// <param name="Left">Left in Current Unit of Measurement</param>
        /// <param name="Top">Top in Current Unit of Measurement</param>
        /// <param name="Width">the number of Width to draw the image.  Use DPLImageWidth
        /// 	    to determine the image's true Width.  To draw the image without scaling
        /// 		the image's normal resolution pass a zero as this parameter.</param>
        /// <param name="Height">the number of Height to draw the image.  Use DPLImageHeight
        /// 	    to determine the image's true Height.  To draw the image without scaling
        /// 		the image's normal resolution pass a zero as this parameter.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int DrawImage(int InstanceID, double Left, double Top, double Width, double Height) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLDrawImage32(InstanceID, Left, Top, Width, Height));
            return (LorvaraPDF.DPLDrawImage64(InstanceID, Left, Top, Width, Height));
        }

        /// <summary>
        /// DPLDrawImage draws the currently selected image into the currently selected page
        ///    and document. A new page and/or document may be created by this function if
        ///    a document and page don't exist.  The image is drawn with its own resolution.
        ///    Using the DPLFitImage function with HorizontalAlignment = 0 and VerticalAlignment = 0,
        ///    while setting the origin to opBottomLeft makes drawing an image
        ///    with the correct resolution the default situation.
        /// </summary>
        /// <param name="Left">Left in Current Unit of Measurement</param>
        /// <param name="Top">Top in Current Unit of Measurement</param>
        /// <param name="Width">the number of Width to draw the image.  Use DPLImageWidth
        /// 	    to determine the image's true Width.  To draw the image without scaling
        /// 		the image's normal resolution pass a zero as this parameter.</param>
        /// <param name="Height">the number of Height to draw the image.  Use DPLImageHeight
        /// 	    to determine the image's true Height.  To draw the image without scaling
        /// 		the image's normal resolution pass a zero as this parameter.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int DrawImage(double Left, double Top, double Width, double Height) {
            return DrawImage(InstanceID, Left, Top, Width, Height);
        }


        /// <summary>
        /// The second coordinate here is Bottom, whereas DrawImage and FitImage take Top. Moving a
        /// call between these methods means converting that coordinate, not just renaming it.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLDrawRotatedImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLDrawRotatedImage32(int InstanceID, double Left, double Bottom, double Width, double Height, double Angle);

        [DllImport(DPL64, EntryPoint = "DPLDrawRotatedImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLDrawRotatedImage64(int InstanceID, double Left, double Bottom, double Width, double Height, double Angle);
        /// <summary>
        /// DPLDrawRotatedImage draws the currently selected image into the currently selected
        ///    page and document. The image is drawn with its current resolution and can be rotated.
        ///    A new page and/or document may be created by this function if a document and
        ///    page don't exist.  Use of the DPLFitImage function is not required.
        /// </summary>
        /// <param name="Left">Position of Left border of image in Current Unit of Measurement</param>
        /// <param name="Bottom">Position of Bottom border of image in current page</param>
        /// <param name="Width">the number of Width to draw the image.  Use DPLImageWidth
        /// 	    to determine the image's true Width. To draw the image without scaling
        /// 		the image's normal resolution pass a zero as this parameter.</param>
        /// <param name="Height">the number of Height to draw the image.  Use DPLImageHeight
        /// 	    to determine the image's true Height.  To draw the image without scaling
        /// 		the image's normal resolution pass a zero as this parameter.</param>
        /// <param name="Angle">the image's new orientation in degrees</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int DrawRotatedImage(int InstanceID, double Left, double Bottom, double Width, double Height, double Angle) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLDrawRotatedImage32(InstanceID, Left, Bottom, Width, Height, Angle));
            return (LorvaraPDF.DPLDrawRotatedImage64(InstanceID, Left, Bottom, Width, Height, Angle));
        }

        /// <summary>
        /// DPLDrawRotatedImage draws the currently selected image into the currently selected
        ///    page and document. The image is drawn with its current resolution and can be rotated.
        ///    A new page and/or document may be created by this function if a document and
        ///    page don't exist.  Use of the DPLFitImage function is not required.
        /// </summary>
        /// <param name="Left">Position of Left border of image in Current Unit of Measurement</param>
        /// <param name="Bottom">Position of Bottom border of image in current page</param>
        /// <param name="Width">the number of Width to draw the image.  Use DPLImageWidth
        /// 	    to determine the image's true Width. To draw the image without scaling
        /// 		the image's normal resolution pass a zero as this parameter.</param>
        /// <param name="Height">the number of Height to draw the image.  Use DPLImageHeight
        /// 	    to determine the image's true Height.  To draw the image without scaling
        /// 		the image's normal resolution pass a zero as this parameter.</param>
        /// <param name="Angle">the image's new orientation in degrees</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int DrawRotatedImage(double Left, double Bottom, double Width, double Height, double Angle) {
            return DrawRotatedImage(InstanceID, Left, Bottom, Width, Height, Angle);
        }


        /// <summary>
        /// Text is marshalled as a null-terminated UTF-16 string, so characters outside Latin-1
        /// pass through intact. A null Text becomes a null pointer.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLDrawRotatedText", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLDrawRotatedText32(int InstanceID, double XPos, double YPos, double Angle, [MarshalAs(UnmanagedType.LPWStr)] string Text);

        [DllImport(DPL64, EntryPoint = "DPLDrawRotatedText", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLDrawRotatedText64(int InstanceID, double XPos, double YPos, double Angle, [MarshalAs(UnmanagedType.LPWStr)] string Text);
        /// <summary>
        /// DPLDrawRotatedText function to Draws a string inside the PDF document page at the specified position, rotation and
        ///             horizontal text scaling
        /// </summary>
        /// <param name="XPos">Horizontal position (in units as used by the document)).</param>
        /// <param name="YPos">Vertical position (in units as used by the document).</param>
        /// <param name="Angle">Angle</param>
        /// <param name="Text">Text string to draw (in Unicode)</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int DrawRotatedText(int InstanceID, double XPos, double YPos, double Angle, string Text) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLDrawRotatedText32(InstanceID, XPos, YPos, Angle, Text));
            return (LorvaraPDF.DPLDrawRotatedText64(InstanceID, XPos, YPos, Angle, Text));
        }

        /// <summary>
        /// DPLDrawRotatedText function to Draws a string inside the PDF document page at the specified position, rotation and
        ///             horizontal text scaling
        /// </summary>
        /// <param name="XPos">Horizontal position (in units as used by the document)).</param>
        /// <param name="YPos">Vertical position (in units as used by the document).</param>
        /// <param name="Angle">Angle</param>
        /// <param name="Text">Text string to draw (in Unicode)</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int DrawRotatedText(double XPos, double YPos, double Angle, string Text) {
            return DrawRotatedText(InstanceID, XPos, YPos, Angle, Text);
        }


        /// <summary>
        /// Position, font, size, colour, alignment, mode and scaling all come from the state set
        /// earlier on this instance, not from parameters. Set them before this call.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLDrawText", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLDrawText32(int InstanceID, double XPos, double YPos, [MarshalAs(UnmanagedType.LPWStr)] string Text);

        [DllImport(DPL64, EntryPoint = "DPLDrawText", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLDrawText64(int InstanceID, double XPos, double YPos, [MarshalAs(UnmanagedType.LPWStr)] string Text);

        /// <summary>
        /// DPLDrawText function to Draws a string inside the PDF document page at the specified position and user transform and
        /// horizontal text scaling
        /// </summary>
        /// <param name="XPos">Horizontal position (in units as used by the document)).</param>
        /// <param name="YPos">Vertical position (in units as used by the document).</param>
        /// <param name="Text">Text string to draw (in Unicode)</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int DrawText(int InstanceID, double XPos, double YPos, string Text) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLDrawText32(InstanceID, XPos, YPos, Text));
            return (LorvaraPDF.DPLDrawText64(InstanceID, XPos, YPos, Text));
        }

        /// <summary>
        /// DPLDrawText function to Draws a string inside the PDF document page at the specified position and user transform and
        /// horizontal text scaling
        /// </summary>
        /// <param name="XPos">Horizontal position (in units as used by the document)).</param>
        /// <param name="YPos">Vertical position (in units as used by the document).</param>
        /// <param name="Text">Text string to draw (in Unicode)</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int DrawText(double XPos, double YPos, string Text) {
            return DrawText(InstanceID, XPos, YPos, Text);
        }


        /// <summary>
        /// SignProcessID must come from NewSignProcessFromFile on the same instance. Releasing the
        /// process is a separate step through ReleaseSignProcess, which the SignFile overload does
        /// in its finally block.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLEndSignProcessToFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLEndSignProcessToFile32(int InstanceID, int SignProcessID, [MarshalAs(UnmanagedType.LPWStr)] string OutputFile);

        [DllImport(DPL64, EntryPoint = "DPLEndSignProcessToFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLEndSignProcessToFile64(int InstanceID, int SignProcessID, [MarshalAs(UnmanagedType.LPWStr)] string OutputFile);

        /// <summary>
        /// DPLEndSignProcessToFile completes signing the current document file and saves the result to a new file using the specified sign process ID.
        /// </summary>
        /// <param name="SignProcessID">a number returned by DPLNewSignProcessFromFile.</param>
        /// <param name="OutputFile">the filename of the output file with the digital signature.</param>
        /// <returns>0 = failure or 1 = success.</returns>
        /// <example> In Visual Basic:
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long.
        ///     ' DPLSignFile redirected to VB function call:
        ///     Private Declare Function DPLEndSignProcessToFile Lib "dpl32" (ByVal InstanceId As Long, ByVal SignProcessID As Long, ByVal OutputFile As String) As Long
        ///     ' start the sign process
        ///     ddlLib = DPLNewSignProcessFromFile(ddlLib, "c:\demo.pdf", "")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, "c:\demo_signed.pdf")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox "File Saved", vbExclamation, "Success!"
        ///   </code>
        /// <para> in Visual Basic 2005/2008 :</para>
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long
        ///     Public Declare Function DPLEndSignProcessToFile Lib "dpl32" (ByVal InstanceId As Long, ByVal SignProcessID As Long, <MarshalAs(UnmanagedType.LPWStr)> ByVal OutputFile As String) As Long
        ///     ' start the sign process
        ///     ddlLib = DPLNewSignProcessFromFile(ddlLib, "c:\demo.pdf", "")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, "c:\demo_signed.pdf")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox("File Saved", MsgBoxStyle.Information, "Success!")
        ///   </code>
        /// </example>
        public static int EndSignProcessToFile(int InstanceID, int SignProcessID, string OutputFile) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLEndSignProcessToFile32(InstanceID, SignProcessID, OutputFile));
            return (LorvaraPDF.DPLEndSignProcessToFile64(InstanceID, SignProcessID, OutputFile));
        }

        /// <summary>
        /// DPLEndSignProcessToFile completes signing the current document file and saves the result to a new file using the specified sign process ID.
        /// </summary>
        /// <param name="SignProcessID">a number returned by DPLNewSignProcessFromFile.</param>
        /// <param name="OutputFile">the filename of the output file with the digital signature.</param>
        /// <returns>0 = failure or 1 = success.</returns>
        /// <example> In Visual Basic:
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long.
        ///     ' DPLSignFile redirected to VB function call:
        ///     Private Declare Function DPLEndSignProcessToFile Lib "dpl32" (ByVal InstanceId As Long, ByVal SignProcessID As Long, ByVal OutputFile As String) As Long
        ///     ' start the sign process
        ///     ddlLib = DPLNewSignProcessFromFile(ddlLib, "c:\demo.pdf", "")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, "c:\demo_signed.pdf")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox "File Saved", vbExclamation, "Success!"
        ///   </code>
        /// <para> in Visual Basic 2005/2008 :</para>
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long
        ///     Public Declare Function DPLEndSignProcessToFile Lib "dpl32" (ByVal InstanceId As Long, ByVal SignProcessID As Long, <MarshalAs(UnmanagedType.LPWStr)> ByVal OutputFile As String) As Long
        ///     ' start the sign process
        ///     ddlLib = DPLNewSignProcessFromFile(ddlLib, "c:\demo.pdf", "")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, "c:\demo_signed.pdf")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox("File Saved", MsgBoxStyle.Information, "Success!")
        ///   </code>
        /// </example>
        public int EndSignProcessToFile(int SignProcessID, string OutputFile) {
            return EndSignProcessToFile(InstanceID, SignProcessID, OutputFile);
        }


        /// <summary>
        /// The result is a document ID, not a page count. For example, StartPage 3 with PageCount 2
        /// gives a new document holding two pages starting at page 3. Pages are numbered from 1, as
        /// SelectPage shows.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLExtractPages", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLExtractPages32(int InstanceID, int StartPage, int PageCount);

        [DllImport(DPL64, EntryPoint = "DPLExtractPages", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLExtractPages64(int InstanceID, int StartPage, int PageCount);

        /// <summary>
        /// DPLExtractPages Create a new document with a subset of the pages in the currently selected document.
        /// </summary>
        /// <param name="StartPage">The start page from the source file</param>
        /// <param name="PageCount">The amount of pages to extract from the source file</param>
        /// <returns>New document ID.</returns>
        public static int ExtractPages(int InstanceID, int StartPage, int PageCount) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLExtractPages32(InstanceID, StartPage, PageCount));
            return (LorvaraPDF.DPLExtractPages64(InstanceID, StartPage, PageCount));
        }

        /// <summary>
        /// DPLExtractPages Create a new document with a subset of the pages in the currently selected document.
        /// </summary>
        /// <param name="StartPage">The start page from the source file</param>
        /// <param name="PageCount">The amount of pages to extract from the source file</param>
        /// <returns>New document ID.</returns>
        public int ExtractPages(int StartPage, int PageCount) {
            return ExtractPages(InstanceID, StartPage, PageCount);
        }


        /// <summary>
        /// The alignment codes differ from SetTextAlign: here 1 is center and 2 is the far edge. As
        /// an example of centering, a 100-unit-wide image in a 200-unit area with HAlign 1 leaves
        /// 50 units on each side. Width and Height are in the current measurement units.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLFitImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLFitImage32(int InstanceID, double Left, double Top, double Width, double Height, int HAlign, int VAlign, int Rotate);

        [DllImport(DPL64, EntryPoint = "DPLFitImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLFitImage64(int InstanceID, double Left, double Top, double Width, double Height, int HAlign, int VAlign, int Rotate);
        /// <summary>
        /// DPLFitImage aligns the position of the image inside the given ana. The alignment consists
        ///    of two natures: vertical and horizontal.  In each one, the image can be aligned to
        ///    one of three positions:  left or top (both positions are represented by an integer value of 0),
        ///    right or bottom, and in the center (both represented by 1). The function
        ///    automatically calculates the width & height positions of the image within that area.   You can
        ///    also set the image's rotation including 90, 180 and 270 as valid values for 2 particular
        ///    ocassions:  condition 1 is when you have a landscape image that you wish to draw on a portrait
        ///    oriented page. Condition 2 is when you have a portrait image that you wish to draw on a
        ///    landscape oriented page.  You can also change that image's dpi and units of measure using the
        ///    SetMeasurementUnits and SetImageResolution respectively.  By default the library uses
        ///    MM_POINTS for Measurement Units and the image's normal resolution.
        /// </summary>
        /// <param name="Left">distance in Current Unit of Measurement to the bottom Left corner of the image
        ///    (must equal at least 0 or function will fail)</param>
        /// <param name="Top">distance in Current Unit of Measurement to the Top edge of the image</param>
        /// <param name="Width">available space in Current Unit of Measurement.  If the image is wider than Width,
        ///  the image will be resized.</param>
        /// <param name="Height">available space in Current Unit of Measurement.  If the image is taller than
        ///  Height, the image will be resized.</param>
        /// <param name="HAlign">horizontal alignment.  0 for left, 1 for center and 2 for right.</param>
        /// <param name="VAlign">vertical alignment.  0 for Top, 1 for center and 2 for bottom.</param>
        /// <param name="Rotate">sets the images orientation in degrees.  Valid settings must be between 0 and 360.
        /// 	When the condition is met that 90 and 270 need to be used, then 360 is used by the function
        /// 	to localize the Center pivot, and 90 and 270 are used to set the image to landscape
        /// 	or portrait accordingly.</param>
        /// <returns></returns>
        public static int FitImage(int InstanceID, double Left, double Top, double Width, double Height, int HAlign, int VAlign, int Rotate) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLFitImage32(InstanceID, Left, Top, Width, Height, HAlign, VAlign, Rotate));
            return (LorvaraPDF.DPLFitImage64(InstanceID, Left, Top, Width, Height, HAlign, VAlign, Rotate));
        }

        /// <summary>
        /// DPLFitImage aligns the position of the image inside the given ana. The alignment consists
        ///    of two natures: vertical and horizontal.  In each one, the image can be aligned to
        ///    one of three positions:  left or top (both positions are represented by an integer value of 0),
        ///    right or bottom, and in the center (both represented by 1). The function
        ///    automatically calculates the width & height positions of the image within that area.   You can
        ///    also set the image's rotation including 90, 180 and 270 as valid values for 2 particular
        ///    ocassions:  condition 1 is when you have a landscape image that you wish to draw on a portrait
        ///    oriented page. Condition 2 is when you have a portrait image that you wish to draw on a
        ///    landscape oriented page.  You can also change that image's dpi and units of measure using the
        ///    SetMeasurementUnits and SetImageResolution respectively.  By default the library uses
        ///    MM_POINTS for Measurement Units and the image's normal resolution.
        /// </summary>
        /// <param name="Left">distance in Current Unit of Measurement to the bottom Left corner of the image
        ///    (must equal at least 0 or function will fail)</param>
        /// <param name="Top">distance in Current Unit of Measurement to the Top edge of the image</param>
        /// <param name="Width">available space in Current Unit of Measurement.  If the image is wider than Width,
        ///  the image will be resized.</param>
        /// <param name="Height">available space in Current Unit of Measurement.  If the image is taller than
        ///  Height, the image will be resized.</param>
        /// <param name="HAlign">horizontal alignment.  0 for left, 1 for center and 2 for right.</param>
        /// <param name="VAlign">vertical alignment.  0 for Top, 1 for center and 2 for bottom.</param>
        /// <param name="Rotate">sets the images orientation in degrees.  Valid settings must be between 0 and 360.
        /// 	When the condition is met that 90 and 270 need to be used, then 360 is used by the function
        /// 	to localize the Center pivot, and 90 and 270 are used to set the image to landscape
        /// 	or portrait accordingly.</param>
        /// <returns></returns>
        public int FitImage(double Left, double Top, double Width, double Height, int HAlign, int VAlign, int Rotate) {
            return FitImage(InstanceID, Left, Top, Width, Height, HAlign, VAlign, Rotate);
        }


        /// <summary>
        /// The count bounds GetFontID: valid indexes run from 0 to FontCount() - 1, so a document
        /// with 3 fonts accepts 0, 1 and 2.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLFontCount", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLFontCount32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLFontCount", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLFontCount64(int InstanceID);

        /// <summary>
        /// DPLFontCount function to return the number of fonts in the currently selected document.
        /// </summary>
        /// <returns>Number of fonts in the current document</returns>
        public static int FontCount(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLFontCount32(InstanceID));
            return (LorvaraPDF.DPLFontCount64(InstanceID));
        }

        /// <summary>
        /// DPLFontCount function to return the number of fonts in the currently selected document.
        /// </summary>
        /// <returns>Number of fonts in the current document</returns>
        public int FontCount() {
            return FontCount(InstanceID);
        }


        /// <summary>
        /// For a string return marked LPWStr, the interop marshaller copies the UTF-16 text into a
        /// managed string and then frees the native pointer with CoTaskMemFree. On error the result
        /// may be null or empty, so callers should test both.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLFontName", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        private static extern string DPLFontName32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLFontName", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.LPWStr)]
        private static extern string DPLFontName64(int InstanceID);
        /// <summary>
        /// DPLFontName function to return the name of the currently selected font in the
        /// 	currently selected document.
        /// </summary>
        /// <returns>Returns nil/string of 0-length on an error.</returns>
        public static string FontName(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLFontName32(InstanceID));
            return (LorvaraPDF.DPLFontName64(InstanceID));
        }

        /// <summary>
        /// DPLFontName function to return the name of the currently selected font in the
        /// 	currently selected document.
        /// </summary>
        /// <returns>Returns nil/string of 0-length on an error.</returns>
        public string FontName() {
            return FontName(InstanceID);
        }


        /// <summary>
        /// Index is 0-based, unlike page numbers, which start at 1. The returned FontID is what
        /// SelectFont expects.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLGetFontID", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLGetFontID32(int InstanceID, int Index);

        [DllImport(DPL64, EntryPoint = "DPLGetFontID", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLGetFontID64(int InstanceID, int Index);

        /// <summary>
        /// DPLGetFontID function to return the unique FontID of the font at Index in the selected document
        /// </summary>
        /// <param name="Index">Index of a valid font (0 to DPLFontCount - 1).</param>
        /// <returns>Font ID.</returns>
        public static int GetFontID(int InstanceID, int Index) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetFontID32(InstanceID, Index));
            return (LorvaraPDF.DPLGetFontID64(InstanceID, Index));
        }

        /// <summary>
        /// DPLGetFontID function to return the unique FontID of the font at Index in the selected document
        /// </summary>
        /// <param name="Index">Index of a valid font (0 to DPLFontCount - 1).</param>
        /// <returns>Font ID.</returns>
        public int GetFontID(int Index) {
            return GetFontID(InstanceID, Index);
        }


        /// <summary>
        /// Index is 0-based, in the same way as GetFontID. The returned ImageID is what SelectImage
        /// expects.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLGetImageID", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLGetImageID32(int InstanceID, int Index);

        [DllImport(DPL64, EntryPoint = "DPLGetImageID", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLGetImageID64(int InstanceID, int Index);

        /// <summary>
        /// DPLGetImageID function to return the unique ImageID of the image at Index.
        /// </summary>
        /// <param name="Index">Index of a valid image (0 to DPLImageCount - 1).</param>
        /// <returns>Image ID</returns>
        public static int GetImageID(int InstanceID, int Index) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetImageID32(InstanceID, Index));
            return (LorvaraPDF.DPLGetImageID64(InstanceID, Index));
        }

        /// <summary>
        /// DPLGetImageID function to return the unique ImageID of the image at Index.
        /// </summary>
        /// <param name="Index">Index of a valid image (0 to DPLImageCount - 1).</param>
        /// <returns>Image ID</returns>
        public int GetImageID(int Index) {
            return GetImageID(InstanceID, Index);
        }


        /// <summary>
        /// Marshalled as a BSTR, which carries its own length. The '\0' characters separating font
        /// names therefore survive into the managed string, and it can be split on '\0'. The
        /// marshaller frees the BSTR after copying.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLGetInstalledFontsByCharset", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string DPLGetInstalledFontsByCharset32(int InstanceID, int CharsetIndex, int Options);

        [DllImport(DPL64, EntryPoint = "DPLGetInstalledFontsByCharset", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string DPLGetInstalledFontsByCharset64(int InstanceID, int CharsetIndex, int Options);

        /// <summary>
        /// DPLGetInstalledFontsByCharset returns a list of installed fonts for the specified charset (subset of Unicode).
        /// </summary>
        /// <param name="CharsetIndex">The ID of the charset.</param>
        /// <param name="Options">Currently not used.</param>
        /// <returns>A UTF-8 encoded string in which the Unicode Font Names are separated by a Char #0.</returns>
        public static string GetInstalledFontsByCharset(int InstanceID, int CharsetIndex, int Options) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetInstalledFontsByCharset32(InstanceID, CharsetIndex, Options));
            return (LorvaraPDF.DPLGetInstalledFontsByCharset64(InstanceID, CharsetIndex, Options));
        }

        /// <summary>
        /// DPLGetInstalledFontsByCharset returns a list of installed fonts for the specified charset (subset of Unicode).
        /// </summary>
        /// <param name="CharsetIndex">The ID of the charset.</param>
        /// <param name="Options">Currently not used.</param>
        /// <returns>A UTF-8 encoded string in which the Unicode Font Names are separated by a Char #0.</returns>
        public string GetInstalledFontsByCharset(int CharsetIndex, int Options) {
            return GetInstalledFontsByCharset(InstanceID, CharsetIndex, Options);
        }


        /// <summary>
        /// Reports the state of the process at the moment of the call, so read it after
        /// EndSignProcessToFile and before ReleaseSignProcess.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLGetSignProcessResult", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLGetSignProcessResult32(int InstanceID, int SignProcessID);

        [DllImport(DPL64, EntryPoint = "DPLGetSignProcessResult", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLGetSignProcessResult64(int InstanceID, int SignProcessID);

        /// <summary>
        /// DPLGetSignProcessResult returns the current result of the signature sign process when called.
        /// </summary>
        /// <param name="SignProcessID">a number returned by DPLNewSignProcessFromFile.</param>
        /// <returns>0 = failure or 1 = success.</returns>
        public static int GetSignProcessResult(int InstanceID, int SignProcessID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetSignProcessResult32(InstanceID, SignProcessID));
            return (LorvaraPDF.DPLGetSignProcessResult64(InstanceID, SignProcessID));
        }

        /// <summary>
        /// DPLGetSignProcessResult returns the current result of the signature sign process when called.
        /// </summary>
        /// <param name="SignProcessID">a number returned by DPLNewSignProcessFromFile.</param>
        /// <returns>0 = failure or 1 = success.</returns>
        public int GetSignProcessResult(int SignProcessID) {
            return GetSignProcessResult(InstanceID, SignProcessID);
        }


        /// <summary>
        /// BSTR return as with GetInstalledFontsByCharset. The marshaller copies the path into a
        /// managed string and frees the native BSTR.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLGetTempPath", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string DPLGetTempPath32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLGetTempPath", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        private static extern string DPLGetTempPath64(int InstanceID);
        /// <summary>
        /// DPLGetTempPath return the full path to the library temporary directory.
        /// </summary>
        /// <returns>full path to the temporary directory.</returns>
        public static string GetTempPath(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetTempPath32(InstanceID));
            return (LorvaraPDF.DPLGetTempPath64(InstanceID));
        }

        /// <summary>
        /// DPLGetTempPath return the full path to the library temporary directory.
        /// </summary>
        /// <returns>full path to the temporary directory.</returns>
        public string GetTempPath() {
            return GetTempPath(InstanceID);
        }


        /// <summary>
        /// Ascent, descent, height, size and width all depend on the font, size and scaling
        /// currently selected on this instance. Values measured before a change to any of these are
        /// stale afterwards.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLGetTextAscent", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextAscent32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLGetTextAscent", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextAscent64(int InstanceID);

        /// <summary>
        /// DPLGetTextAscent function to return the Ascent of the currently selected font, size and scaling
        /// </summary>
        /// <returns>The Ascent of the string of the currently selected font, size and scaling</returns>
        public static double GetTextAscent(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetTextAscent32(InstanceID));
            return (LorvaraPDF.DPLGetTextAscent64(InstanceID));
        }

        /// <summary>
        /// DPLGetTextAscent function to return the Ascent of the currently selected font, size and scaling
        /// </summary>
        /// <returns>The Ascent of the string of the currently selected font, size and scaling</returns>
        public double GetTextAscent() {
            return GetTextAscent(InstanceID);
        }


        /// <summary>
        /// Edge selects which bound is returned. The result is a position in current units, not a
        /// size.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLGetTextBound", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextBound32(int InstanceID, int Edge);

        [DllImport(DPL64, EntryPoint = "DPLGetTextBound", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextBound64(int InstanceID, int Edge);

        /// <summary>
        /// DPLGetTextBound returns the left, top, right and bottom text edges.<para />
        /// 		This will return the edge of the text given the passed Measurement Unit, horizontal scaling, text size
        /// 		 and the selected font.
        /// </summary>
        /// <param name="Edge">Edge: ( teRight or teBottom ).</param>
        /// <returns>Returns the right or bottom (as requested) position of the Text string drawn to the PDF page.</returns>
        public static double GetTextBound(int InstanceID, int Edge) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetTextBound32(InstanceID, Edge));
            return (LorvaraPDF.DPLGetTextBound64(InstanceID, Edge));
        }

        /// <summary>
        /// DPLGetTextBound returns the left, top, right and bottom text edges.<para />
        /// 		This will return the edge of the text given the passed Measurement Unit, horizontal scaling, text size
        /// 		 and the selected font.
        /// </summary>
        /// <param name="Edge">Edge: ( teRight or teBottom ).</param>
        /// <returns>Returns the right or bottom (as requested) position of the Text string drawn to the PDF page.</returns>
        public double GetTextBound(int Edge) {
            return GetTextBound(InstanceID, Edge);
        }


        /// <summary>
        /// Read together with GetTextAscent when stacking lines. Both change with the selected font
        /// and size.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLGetTextDescent", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextDescent32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLGetTextDescent", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextDescent64(int InstanceID);

        /// <summary>
        /// DPLGetTextDescent function to return the Descent of the currently selected font, size and scaling
        /// </summary>
        /// <returns>The Descent of the string of the currently selected font, size and scaling</returns>
        public static double GetTextDescent(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetTextDescent32(InstanceID));
            return (LorvaraPDF.DPLGetTextDescent64(InstanceID));
        }

        /// <summary>
        /// DPLGetTextDescent function to return the Descent of the currently selected font, size and scaling
        /// </summary>
        /// <returns>The Descent of the string of the currently selected font, size and scaling</returns>
        public double GetTextDescent() {
            return GetTextDescent(InstanceID);
        }


        [DllImport(DPL32, EntryPoint = "DPLGetTextHeight", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextHeight32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLGetTextHeight", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextHeight64(int InstanceID);

        /// <summary>
        /// DPLGetTextHeight function to return the height of the currently selected font, size and scaling
        /// </summary>
        /// <returns>The height in curernt units of measure of the currently selected font, size and scaling</returns>
        public static double GetTextHeight(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetTextHeight32(InstanceID));
            return (LorvaraPDF.DPLGetTextHeight64(InstanceID));
        }

        /// <summary>
        /// DPLGetTextHeight function to return the height of the currently selected font, size and scaling
        /// </summary>
        /// <returns>The height in curernt units of measure of the currently selected font, size and scaling</returns>
        public double GetTextHeight() {
            return GetTextHeight(InstanceID);
        }


        [DllImport(DPL32, EntryPoint = "DPLGetTextSize", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextSize32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLGetTextSize", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextSize64(int InstanceID);

        /// <summary>
        /// DPLGetTextSize Returns the current text size in current units of measure.
        /// </summary>
        /// <returns>The current size.</returns>
        public static double GetTextSize(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetTextSize32(InstanceID));
            return (LorvaraPDF.DPLGetTextSize64(InstanceID));
        }

        /// <summary>
        /// DPLGetTextSize Returns the current text size in current units of measure.
        /// </summary>
        /// <returns>The current size.</returns>
        public double GetTextSize() {
            return GetTextSize(InstanceID);
        }


        /// <summary>
        /// Measures without drawing, using the current font, size and horizontal scaling. The
        /// result is in current units.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLGetTextWidth", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextWidth32(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string Text);

        [DllImport(DPL64, EntryPoint = "DPLGetTextWidth", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLGetTextWidth64(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string Text);

        /// <summary>
        /// DPLGetTextWidth returns the width along the x-axis of the text string passed to the procedure given
        ///             the Measurement Unit, horizontal scaling, text size and the selected font.
        /// </summary>
        /// <param name="Text">Text to measure.</param>
        /// <returns>The width of the Text given the current library text settings.</returns>
        public static double GetTextWidth(int InstanceID, string Text) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLGetTextWidth32(InstanceID, Text));
            return (LorvaraPDF.DPLGetTextWidth64(InstanceID, Text));
        }

        /// <summary>
        /// DPLGetTextWidth returns the width along the x-axis of the text string passed to the procedure given
        ///             the Measurement Unit, horizontal scaling, text size and the selected font.
        /// </summary>
        /// <param name="Text">Text to measure.</param>
        /// <returns>The width of the Text given the current library text settings.</returns>
        public double GetTextWidth(string Text) {
            return GetTextWidth(InstanceID, Text);
        }


        /// <summary>
        /// Returns an int, not the double used for page sizes. The value ignores any scaling
        /// applied when the image is drawn.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLImageHeight", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLImageHeight32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLImageHeight", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLImageHeight64(int InstanceID);

        /// <summary>
        /// DPLImageHeight function to return the height in points of the currently selected image.
        ///          This does not take into account renderings to a device.
        /// </summary>
        /// <returns>Returns the page's height</returns>
        public static int ImageHeight(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLImageHeight32(InstanceID));
            return (LorvaraPDF.DPLImageHeight64(InstanceID));
        }

        /// <summary>
        /// DPLImageHeight function to return the height in points of the currently selected image.
        ///          This does not take into account renderings to a device.
        /// </summary>
        /// <returns>Returns the page's height</returns>
        public int ImageHeight() {
            return ImageHeight(InstanceID);
        }


        [DllImport(DPL32, EntryPoint = "DPLImageWidth", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLImageWidth32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLImageWidth", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLImageWidth64(int InstanceID);

        /// <summary>
        /// DPLImageWidth function to return the width in points of the currently selected image.
        ///          This does not take into account renderings to a device.
        /// </summary>
        /// <returns>Returns the page's width</returns>
        public static int ImageWidth(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLImageWidth32(InstanceID));
            return (LorvaraPDF.DPLImageWidth64(InstanceID));
        }

        /// <summary>
        /// DPLImageWidth function to return the width in points of the currently selected image.
        ///          This does not take into account renderings to a device.
        /// </summary>
        /// <returns>Returns the page's width</returns>
        public int ImageWidth() {
            return ImageWidth(InstanceID);
        }


        /// <summary>
        /// Password may be null; LPWStr marshals null as a null pointer. The returned document ID
        /// is needed later for SelectDocument and RemoveDocument.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLLoadFromFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLLoadFromFile32(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string FileName, [MarshalAs(UnmanagedType.LPWStr)] string Password);

        [DllImport(DPL64, EntryPoint = "DPLLoadFromFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLLoadFromFile64(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string FileName, [MarshalAs(UnmanagedType.LPWStr)] string Password);
        /// <summary>
        /// DPLLoadFromFile’Loads a PDF from file
        /// </summary>
        /// <param name="FileName">FileName is a valid string containing the name of a PDF file that will be loaded into
        /// 	the library</param>
        /// <param name="Password">Password is a valid string that contains a user or owner password. Password can be nil if no
        /// 	open password is needed.</param>
        /// <returns>A new DocumentID</returns>
        public static int LoadFromFile(int InstanceID, string FileName, string Password) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLLoadFromFile32(InstanceID, FileName, Password));
            return (LorvaraPDF.DPLLoadFromFile64(InstanceID, FileName, Password));
        }

        /// <summary>
        /// DPLLoadFromFile’Loads a PDF from file
        /// </summary>
        /// <param name="FileName">FileName is a valid string containing the name of a PDF file that will be loaded into
        /// 	the library</param>
        /// <param name="Password">Password is a valid string that contains a user or owner password. Password can be nil if no
        /// 	open password is needed.</param>
        /// <returns>A new DocumentID</returns>
        public int LoadFromFile(string FileName, string Password) {
            return LoadFromFile(InstanceID, FileName, Password);
        }


        /// <summary>
        /// Source has no length parameter, so it must point to a complete PDF. The byte[] overload
        /// satisfies this by passing a buffer built with CreateBuffer and AddToBuffer.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLLoadFromString", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLLoadFromString32(int InstanceID, IntPtr Source, [MarshalAs(UnmanagedType.LPWStr)] string Password);

        [DllImport(DPL64, EntryPoint = "DPLLoadFromString", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLLoadFromString64(int InstanceID, IntPtr Source, [MarshalAs(UnmanagedType.LPWStr)] string Password);

        /// <summary>
        /// DPLLoadFromString Loads a PDF from a full memory block. The memory block must contain the
        /// 	entire PDF document.
        /// </summary>
        /// <param name="Source">Source is a memory block that contains the PDF document to load.</param>
        /// <param name="Password">Password is a valid string that contains a user or owner password. Password can be nil if no
        /// 	open password is needed.</param>
        /// <returns>A new DocumentID</returns>
        public static int LoadFromString(int InstanceID, IntPtr Source, string Password) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLLoadFromString32(InstanceID, Source, Password));
            return (LorvaraPDF.DPLLoadFromString64(InstanceID, Source, Password));
        }

        /// <summary>
        /// DPLLoadFromString Loads a PDF from a full memory block. The memory block must contain the
        /// 	entire PDF document.
        /// </summary>
        /// <param name="Source">Source is a memory block that contains the PDF document to load.</param>
        /// <param name="Password">Password is a valid string that contains a user or owner password. Password can be nil if no
        /// 	open password is needed.</param>
        /// <returns>A new DocumentID</returns>
        public int LoadFromString(IntPtr Source, string Password) {
            return LoadFromString(InstanceID, Source, Password);
        }

        /// <summary>
        /// Loads a PDF held in a managed array by first copying it into a native library buffer.
        /// The pointer-taking overload has no length parameter, so the data goes through a buffer
        /// from CreateBuffer rather than a pinned array.
        /// </summary>
        public int LoadFromString(byte[] Data, string Password) {
            // Checked before any native buffer is created, so a null array allocates nothing on
            // the native side.
            if (Data == null) {
                throw new ArgumentNullException("Data");
            }

            // The buffer is sized to the whole array, because LoadFromString needs the entire
            // document in one block. For a 250,000-byte file, 250,000 bytes are requested.
            using (SafeBufferHandle handle = this.CreateSafeBuffer(Data.Length)) {
                // The copy must complete before the buffer is handed to LoadFromString.
                AddToBuffer(handle, Data);
                // The document ID is evaluated before the using block disposes the buffer. The
                // buffer is only guaranteed for the duration of the load call.
                return this.LoadFromString(handle.DangerousGetHandle(), Password);
            }
        }

        public int LoadFromBytes(byte[] Data) {
            // A null password is marshalled as a null pointer, which is how a file with no open
            // password is loaded.
            return LoadFromBytes(Data, null);
        }
        public int LoadFromBytes(byte[] Data, string Password) {
            // Same path as LoadFromString(byte[]). The name only states that the input is a
            // managed array.
            return LoadFromString(Data, Password);
        }

        /// <summary>
        /// The new document's ID is returned. Use SelectDocument to return to it after working on
        /// another document.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLNewDocument", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLNewDocument32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLNewDocument", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLNewDocument64(int InstanceID);

        /// <summary>
        /// DPLNewDocument creates a new empty document
        /// </summary>
        /// <returns>Returns the unique DocumentID.</returns>
        public static int NewDocument(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLNewDocument32(InstanceID));
            return (LorvaraPDF.DPLNewDocument64(InstanceID));
        }

        /// <summary>
        /// DPLNewDocument creates a new empty document
        /// </summary>
        /// <returns>Returns the unique DocumentID.</returns>
        public int NewDocument() {
            return NewDocument(InstanceID);
        }


        /// <summary>
        /// Adds a single page. NewPages returns the number of the last page it inserted, or 0 when
        /// it inserted none.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLNewPage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLNewPage32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLNewPage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLNewPage64(int InstanceID);

        /// <summary>
        /// DPLNewPage insert a new page into the currently selected document.
        /// </summary>
        /// <returns>A new PageNumber for the specified document.</returns>
        public static int NewPage(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLNewPage32(InstanceID));
            return (LorvaraPDF.DPLNewPage64(InstanceID));
        }

        /// <summary>
        /// DPLNewPage insert a new page into the currently selected document.
        /// </summary>
        /// <returns>A new PageNumber for the specified document.</returns>
        public int NewPage() {
            return NewPage(InstanceID);
        }


        [DllImport(DPL32, EntryPoint = "DPLNewPages", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLNewPages32(int InstanceID, int PageCount);

        [DllImport(DPL64, EntryPoint = "DPLNewPages", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLNewPages64(int InstanceID, int PageCount);

        /// <summary>
        /// DPLNewPages create new pages. The Documentid must be created before creating a page even on an empty file.
        /// DPLNewPages<para />
        /// 		LibraryID<para />
        /// 		Pages         Number of blank pages to insert.
        /// </summary>
        /// <param name="PageCount">Number of blank pages to insert.</param>
        /// <returns>Returns the ending page number or 0 if zero pages created.</returns>
        public static int NewPages(int InstanceID, int PageCount) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLNewPages32(InstanceID, PageCount));
            return (LorvaraPDF.DPLNewPages64(InstanceID, PageCount));
        }

        /// <summary>
        /// DPLNewPages create new pages. The Documentid must be created before creating a page even on an empty file.
        /// DPLNewPages<para />
        /// 		LibraryID<para />
        /// 		Pages         Number of blank pages to insert.
        /// </summary>
        /// <param name="PageCount">Number of blank pages to insert.</param>
        /// <returns>Returns the ending page number or 0 if zero pages created.</returns>
        public int NewPages(int PageCount) {
            return NewPages(InstanceID, PageCount);
        }


        /// <summary>
        /// Every ID returned here should eventually be passed to ReleaseSignProcess on the same
        /// instance. A return of 0 is what the SignFile overload treats as failure.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLNewSignProcessFromFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLNewSignProcessFromFile32(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string InputFile, [MarshalAs(UnmanagedType.LPWStr)] string Password);

        [DllImport(DPL64, EntryPoint = "DPLNewSignProcessFromFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLNewSignProcessFromFile64(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string InputFile, [MarshalAs(UnmanagedType.LPWStr)] string Password);

        /// <summary>
        /// DPLNewSignProcessFromFile creates a new sign process using the specified input file and returns the corresponding sign process ID.
        /// </summary>
        /// <param name="InputFile">the filename of the input file to sign.</param>
        /// <param name="Password">The input password can be set here.</param>
        /// <returns>a number representing a newly created sign process.</returns>
        /// <example> In Visual Basic:
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long.
        ///     ' DPLSignFile redirected to VB function call:
        ///     Private Declare Function DPLNewSignProcessFromFile Lib "dpl32" (ByVal InstanceId As Long, ByVal InputFile As String, ByVal Password As String) As Long
        ///     ' start the sign process
        ///     ddlLib = DPLNewSignProcessFromFile(ddlLib, "c:\demo.pdf", "")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, "c:\demo_signed.pdf")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox "File Saved", vbExclamation, "Success!"
        ///   </code>
        /// <para> in Visual Basic 2005/2008 :</para>
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long
        ///     Public Declare Function DPLNewSignProcessFromFile Lib "dpl32" (ByVal InstanceId As Long, <MarshalAs(UnmanagedType.LPWStr)> ByVal InputFile As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal Password As String) As Long
        ///     ' start the sign process
        ///     ddlLib = DPLNewSignProcessFromFile(ddlLib, "c:\demo.pdf", "")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, "c:\demo_signed.pdf")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox("File Saved", MsgBoxStyle.Information, "Success!")
        ///   </code>
        /// </example>
        public static int NewSignProcessFromFile(int InstanceID, string InputFile, string Password) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLNewSignProcessFromFile32(InstanceID, InputFile, Password));
            return (LorvaraPDF.DPLNewSignProcessFromFile64(InstanceID, InputFile, Password));
        }

        /// <summary>
        /// DPLNewSignProcessFromFile creates a new sign process using the specified input file and returns the corresponding sign process ID.
        /// </summary>
        /// <param name="InputFile">the filename of the input file to sign.</param>
        /// <param name="Password">The input password can be set here.</param>
        /// <returns>a number representing a newly created sign process.</returns>
        /// <example> In Visual Basic:
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long.
        ///     ' DPLSignFile redirected to VB function call:
        ///     Private Declare Function DPLNewSignProcessFromFile Lib "dpl32" (ByVal InstanceId As Long, ByVal InputFile As String, ByVal Password As String) As Long
        ///     ' start the sign process
        ///     ddlLib = DPLNewSignProcessFromFile(ddlLib, "c:\demo.pdf", "")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, "c:\demo_signed.pdf")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox "File Saved", vbExclamation, "Success!"
        ///   </code>
        /// <para> in Visual Basic 2005/2008 :</para>
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long
        ///     Public Declare Function DPLNewSignProcessFromFile Lib "dpl32" (ByVal InstanceId As Long, <MarshalAs(UnmanagedType.LPWStr)> ByVal InputFile As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal Password As String) As Long
        ///     ' start the sign process
        ///     ddlLib = DPLNewSignProcessFromFile(ddlLib, "c:\demo.pdf", "")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, "c:\demo_signed.pdf")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox("File Saved", MsgBoxStyle.Information, "Success!")
        ///   </code>
        /// </example>
        public int NewSignProcessFromFile(string InputFile, string Password) {
            return NewSignProcessFromFile(InstanceID, InputFile, Password);
        }


        /// <summary>
        /// Acts on the current page of the selected document. NormalizeOptions is accepted but
        /// carries no meaning yet, so 0 is the value to pass.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLNormalizePage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLNormalizePage32(int InstanceID, int NormalizeOptions);

        [DllImport(DPL64, EntryPoint = "DPLNormalizePage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLNormalizePage64(int InstanceID, int NormalizeOptions);

        /// <summary>
        /// DPLNormalizePage normalizes the current page of the currently selected PDF file to 1.0 unit.
        /// </summary>
        /// <param name="NormalizeOptions">Currently not used.</param>
        /// <returns>1 = success, 0 = failure</returns>
        public static int NormalizePage(int InstanceID, int NormalizeOptions) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLNormalizePage32(InstanceID, NormalizeOptions));
            return (LorvaraPDF.DPLNormalizePage64(InstanceID, NormalizeOptions));
        }

        /// <summary>
        /// DPLNormalizePage normalizes the current page of the currently selected PDF file to 1.0 unit.
        /// </summary>
        /// <param name="NormalizeOptions">Currently not used.</param>
        /// <returns>1 = success, 0 = failure</returns>
        public int NormalizePage(int NormalizeOptions) {
            return NormalizePage(InstanceID, NormalizeOptions);
        }


        /// <summary>
        /// Counts pages of the selected document. Valid page numbers for SelectPage and CapturePage
        /// run from 1 up to this count.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLPageCount", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLPageCount32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLPageCount", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLPageCount64(int InstanceID);

        /// <summary>
        /// DPLPageCount function to return the number of pages in the specified document ID
        /// </summary>
        /// <returns>returns the number of pages each document has.</returns>
        public static int PageCount(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLPageCount32(InstanceID));
            return (LorvaraPDF.DPLPageCount64(InstanceID));
        }

        /// <summary>
        /// DPLPageCount function to return the number of pages in the specified document ID
        /// </summary>
        /// <returns>returns the number of pages each document has.</returns>
        public int PageCount() {
            return PageCount(InstanceID);
        }


        /// <summary>
        /// Points are 1/72 inch, so a US Letter page reports 612 wide and 792 high, which is 8.5 by
        /// 11 inches. The result does not follow SetMeasurementUnits.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLPageHeight", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLPageHeight32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLPageHeight", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLPageHeight64(int InstanceID);
        /// <summary>
        /// DPLPageHeight function to return the height in points of the currently selected page of
        ///          the currently selected document.  This does not take into account renderings to
        ///          a device.  The height is 1/72th's of an inch in the PDF format.
        /// </summary>
        /// <returns>Returns the page's height</returns>
        public static double PageHeight(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLPageHeight32(InstanceID));
            return (LorvaraPDF.DPLPageHeight64(InstanceID));
        }

        /// <summary>
        /// DPLPageHeight function to return the height in points of the currently selected page of
        ///          the currently selected document.  This does not take into account renderings to
        ///          a device.  The height is 1/72th's of an inch in the PDF format.
        /// </summary>
        /// <returns>Returns the page's height</returns>
        public double PageHeight() {
            return PageHeight(InstanceID);
        }


        /// <summary>
        /// Reports degrees, while RotatePage takes 90-degree steps. A reading of 180 corresponds to
        /// 2 steps.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLPageRotation", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLPageRotation32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLPageRotation", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLPageRotation64(int InstanceID);

        /// <summary>
        /// DPLPageRotation function to return the current rotation in degrees of the currently selected page of
        ///          the currently selected document.  This does not take into account renderings to
        ///          a device.
        /// </summary>
        /// <returns>Returns the page's rotation degree.</returns>
        public static int PageRotation(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLPageRotation32(InstanceID));
            return (LorvaraPDF.DPLPageRotation64(InstanceID));
        }

        /// <summary>
        /// DPLPageRotation function to return the current rotation in degrees of the currently selected page of
        ///          the currently selected document.  This does not take into account renderings to
        ///          a device.
        /// </summary>
        /// <returns>Returns the page's rotation degree.</returns>
        public int PageRotation() {
            return PageRotation(InstanceID);
        }


        /// <summary>
        /// Points, as with PageHeight. An A4 page is about 595 by 842.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLPageWidth", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLPageWidth32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLPageWidth", CallingConvention = CallingConvention.StdCall)]
        private static extern double DPLPageWidth64(int InstanceID);
        /// <summary>
        /// DPLPageWidth function to return the width in points of the currently selected page of
        ///          the currently selected document.  This does not take into account renderings to
        ///          a device.  The width is 1/72th's of an inch in the PDF format.
        /// </summary>
        /// <returns>Returns the page's width</returns>
        public static double PageWidth(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLPageWidth32(InstanceID));
            return (LorvaraPDF.DPLPageWidth64(InstanceID));
        }

        /// <summary>
        /// DPLPageWidth function to return the width in points of the currently selected page of
        ///          the currently selected document.  This does not take into account renderings to
        ///          a device.  The width is 1/72th's of an inch in the PDF format.
        /// </summary>
        /// <returns>Returns the page's width</returns>
        public double PageWidth() {
            return PageWidth(InstanceID);
        }


        /// <summary>
        /// Only a static form exists. Instance code releases buffers by disposing the
        /// SafeBufferHandle from CreateSafeBuffer.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLReleaseBuffer", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLReleaseBuffer32(int InstanceID, IntPtr Buffer);

        [DllImport(DPL64, EntryPoint = "DPLReleaseBuffer", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLReleaseBuffer64(int InstanceID, IntPtr Buffer);

        /// <summary>
        /// DPLReleaseBuffer release the buffer and all associated memory with this buffer.
        /// </summary>
        /// <returns></returns>
        public static int ReleaseBuffer(int InstanceID, IntPtr Buffer) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLReleaseBuffer32(InstanceID, Buffer));
            return (LorvaraPDF.DPLReleaseBuffer64(InstanceID, Buffer));
        }


        /// <summary>
        /// Only a static form exists. Do not call it with the InstanceID of a live LorvaraPDF
        /// object: that object's Dispose would later release the same ID again.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLReleaseLibrary", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLReleaseLibrary32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLReleaseLibrary", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLReleaseLibrary64(int InstanceID);

        /// <summary>
        /// DPLReleaseLibrary release resources from the library instance.
        /// </summary>
        /// <returns>1 if success 0 on error.</returns>
        public static int ReleaseLibrary(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLReleaseLibrary32(InstanceID));
            return (LorvaraPDF.DPLReleaseLibrary64(InstanceID));
        }


        /// <summary>
        /// Pairs with NewSignProcessFromFile. Read GetSignProcessResult before this call, since the
        /// ID is no longer meaningful after release.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLReleaseSignProcess", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLReleaseSignProcess32(int InstanceID, int SignProcessID);

        [DllImport(DPL64, EntryPoint = "DPLReleaseSignProcess", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLReleaseSignProcess64(int InstanceID, int SignProcessID);

        /// <summary>
        /// DPLReleaseSignProcess releases a sign process that has the corresponding sign process ID.
        /// </summary>
        /// <param name="SignProcessID">a number returned by DPLNewSignProcessFromFile.</param>
        /// <returns>0 = failure or 1 = success.</returns>
        public static int ReleaseSignProcess(int InstanceID, int SignProcessID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLReleaseSignProcess32(InstanceID, SignProcessID));
            return (LorvaraPDF.DPLReleaseSignProcess64(InstanceID, SignProcessID));
        }

        /// <summary>
        /// DPLReleaseSignProcess releases a sign process that has the corresponding sign process ID.
        /// </summary>
        /// <param name="SignProcessID">a number returned by DPLNewSignProcessFromFile.</param>
        /// <returns>0 = failure or 1 = success.</returns>
        public int ReleaseSignProcess(int SignProcessID) {
            return ReleaseSignProcess(InstanceID, SignProcessID);
        }


        /// <summary>
        /// Use the ID from LoadFromFile, LoadFromString, NewDocument or ExtractPages. After
        /// removal, select another document before drawing.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLRemoveDocument", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLRemoveDocument32(int InstanceID, int DocumentID);

        [DllImport(DPL64, EntryPoint = "DPLRemoveDocument", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLRemoveDocument64(int InstanceID, int DocumentID);

        /// <summary>
        /// DPLRemoveDocument function that removes the specified document from memory.
        /// </summary>
        /// <param name="DocumentID">Document ID</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int RemoveDocument(int InstanceID, int DocumentID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLRemoveDocument32(InstanceID, DocumentID));
            return (LorvaraPDF.DPLRemoveDocument64(InstanceID, DocumentID));
        }

        /// <summary>
        /// DPLRemoveDocument function that removes the specified document from memory.
        /// </summary>
        /// <param name="DocumentID">Document ID</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int RemoveDocument(int DocumentID) {
            return RemoveDocument(InstanceID, DocumentID);
        }


        /// <summary>
        /// DPI fixes the pixel size on the device. A 612-point-wide page at 150 DPI covers 612 / 72
        /// × 150 = 1275 device pixels. The DC handle stays owned by the caller, and Page 0 means
        /// the current page.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLRenderPageToDC", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLRenderPageToDC32(int InstanceID, double DPI, int Page, IntPtr DC);

        [DllImport(DPL64, EntryPoint = "DPLRenderPageToDC", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLRenderPageToDC64(int InstanceID, double DPI, int Page, IntPtr DC);

        /// <summary>
        /// DPLRenderPageToDC renders the given Page into the provided Device Context (DC).<para />
        ///         Courier font rendering may produce undesired results.  It is
        ///        recommended that you use AddTrueTypeFont with embedded=0 to draw the text object.
        /// 		Use DPLGetInstalledFonts to retrieve a list of available installed fonts to embed from
        ///        the windows host.<para />
        /// 		DPLRenderPageToDC Powerful function that allows the programmer to
        ///        render the selected page in a document into the device context (into a Windows 2000
        ///        printer object for example)  To render all pages requires a simple loop.
        /// </summary>
        /// <param name="DPI">The amount of DPI to send to the Windows Device Context.</param>
        /// <param name="Page">The number of the page to send to the DC, pass 0 for current page.</param>
        /// <param name="DC">The pointer to the Windows DC (e.g. Printer reference.)</param>
        /// <returns>0 = error, 1 = success.</returns>
        public static int RenderPageToDC(int InstanceID, double DPI, int Page, IntPtr DC) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLRenderPageToDC32(InstanceID, DPI, Page, DC));
            return (LorvaraPDF.DPLRenderPageToDC64(InstanceID, DPI, Page, DC));
        }

        /// <summary>
        /// DPLRenderPageToDC renders the given Page into the provided Device Context (DC).<para />
        ///         Courier font rendering may produce undesired results.  It is
        ///        recommended that you use AddTrueTypeFont with embedded=0 to draw the text object.
        /// 		Use DPLGetInstalledFonts to retrieve a list of available installed fonts to embed from
        ///        the windows host.<para />
        /// 		DPLRenderPageToDC Powerful function that allows the programmer to
        ///        render the selected page in a document into the device context (into a Windows 2000
        ///        printer object for example)  To render all pages requires a simple loop.
        /// </summary>
        /// <param name="DPI">The amount of DPI to send to the Windows Device Context.</param>
        /// <param name="Page">The number of the page to send to the DC, pass 0 for current page.</param>
        /// <param name="DC">The pointer to the Windows DC (e.g. Printer reference.)</param>
        /// <returns>0 = error, 1 = success.</returns>
        public int RenderPageToDC(double DPI, int Page, IntPtr DC) {
            return RenderPageToDC(InstanceID, DPI, Page, DC);
        }


        /// <summary>
        /// PageRotation counts 90-degree steps. A value of 1 corresponds to 90 degrees and 3 to
        /// 270, while PageRotation() reports degrees.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLRotatePage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLRotatePage32(int InstanceID, int PageRotation);

        [DllImport(DPL64, EntryPoint = "DPLRotatePage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLRotatePage64(int InstanceID, int PageRotation);

        /// <summary>
        /// DPLRotatePage rotates the current page by the specified number of 90 degree steps.
        /// </summary>
        /// <param name="PageRotation">Page rotation in 90º steps.</param>
        /// <returns>1 = success, 0 = failure</returns>
        public static int RotatePage(int InstanceID, int PageRotation) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLRotatePage32(InstanceID, PageRotation));
            return (LorvaraPDF.DPLRotatePage64(InstanceID, PageRotation));
        }

        /// <summary>
        /// DPLRotatePage rotates the current page by the specified number of 90 degree steps.
        /// </summary>
        /// <param name="PageRotation">Page rotation in 90º steps.</param>
        /// <returns>1 = success, 0 = failure</returns>
        public int RotatePage(int PageRotation) {
            return RotatePage(InstanceID, PageRotation);
        }


        /// <summary>
        /// Saves whichever document is selected, not necessarily the last one loaded or created.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSaveToFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSaveToFile32(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string FileName);

        [DllImport(DPL64, EntryPoint = "DPLSaveToFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSaveToFile64(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string FileName);

        /// <summary>
        /// DPLSaveToFile saves the currently selected document to the specified file name.
        /// </summary>
        /// <param name="FileName">Path to save file. Save to disk, e.g. C:\MyFile.pdf.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SaveToFile(int InstanceID, string FileName) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSaveToFile32(InstanceID, FileName));
            return (LorvaraPDF.DPLSaveToFile64(InstanceID, FileName));
        }

        /// <summary>
        /// DPLSaveToFile saves the currently selected document to the specified file name.
        /// </summary>
        /// <param name="FileName">Path to save file. Save to disk, e.g. C:\MyFile.pdf.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SaveToFile(string FileName) {
            return SaveToFile(InstanceID, FileName);
        }


        /// <summary>
        /// Declared as IntPtr rather than string because the content is binary and its length comes
        /// from AnsiStringResultLength. SaveToBytes relies on this pairing.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSaveToString", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr DPLSaveToString32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLSaveToString", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr DPLSaveToString64(int InstanceID);


        /// <summary>
        /// DPLSaveToString saves the currently selected document to memory.<para />
        ///		This function will return the contents of the PDF
        /// 	 document that is currently selected.  To determine how many bytes the PDF document
        /// 	 is, call DPLAnsiStringResult() to determine its length.
        /// </summary>
        /// <returns>Returns a ^Char to the memory allocated for, and filled with the contents of, the currently selected PDF document or NULL if there is an error.</returns>
        public static IntPtr SaveToString(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSaveToString32(InstanceID));
            return (LorvaraPDF.DPLSaveToString64(InstanceID));
        }

        /// <summary>
        /// DPLSaveToString saves the currently selected document to memory.<para />
        ///		This function will return the contents of the PDF
        /// 	 document that is currently selected.  To determine how many bytes the PDF document
        /// 	 is, call DPLAnsiStringResult() to determine its length.
        /// </summary>
        /// <returns>Returns a ^Char to the memory allocated for, and filled with the contents of, the currently selected PDF document or NULL if there is an error.</returns>
        public IntPtr SaveToString() {
            return SaveToString(InstanceID);
        }


        /// <summary>
        /// Copies the document that SaveToString has just produced into a managed array. The size
        /// comes from AnsiStringResultLength, which reports the length of the last Ansi result on
        /// this instance. So the two calls must stay adjacent and in this order. Swapping them, or
        /// putting any other library call between them, would size the array from a different
        /// result.
        /// </summary>
        public byte[] SaveToBytes() {
            // The pointer is read as a block of bytes, not as a terminated string. PDF data can
            // contain zero bytes, so only the length reported next marks where the document ends.
            var unmanaged = this.SaveToString();
            // A failed save gives no pointer, and then no bytes.
            if (unmanaged == IntPtr.Zero)
                return null;
            // The array takes exactly the reported length, so a 48,000-byte document gives a
            // 48,000-element array. A reported length of 0 gives an empty array, and the copy
            // below then moves nothing.
            var bytes = new byte[this.AnsiStringResultLength()];
            // Marshal.Copy reads bytes.Length bytes starting at the native pointer. The pointer
            // must therefore address at least the length reported by the call above; with no
            // bytes, a null pointer is not read.
            if (bytes.Length > 0)
                Marshal.Copy(unmanaged, bytes, 0, bytes.Length);

            return bytes;
        }

        /// <summary>
        /// Sets the target for every later call on this instance that works on "the selected
        /// document".
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSelectDocument", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectDocument32(int InstanceID, int DocumentID);

        [DllImport(DPL64, EntryPoint = "DPLSelectDocument", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectDocument64(int InstanceID, int DocumentID);

        /// <summary>
        /// DPLSelectDocument function to Select the choosen document in memory.<para />
        ///        This function allows all library operations to occur within the specified document.
        /// </summary>
        /// <param name="DocumentID">Document ID to Select.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SelectDocument(int InstanceID, int DocumentID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSelectDocument32(InstanceID, DocumentID));
            return (LorvaraPDF.DPLSelectDocument64(InstanceID, DocumentID));
        }

        /// <summary>
        /// DPLSelectDocument function to Select the choosen document in memory.<para />
        ///        This function allows all library operations to occur within the specified document.
        /// </summary>
        /// <param name="DocumentID">Document ID to Select.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SelectDocument(int DocumentID) {
            return SelectDocument(InstanceID, DocumentID);
        }


        /// <summary>
        /// 0 means no document is available. Valid document IDs are nonzero.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSelectedDocument", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectedDocument32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLSelectedDocument", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectedDocument64(int InstanceID);

        /// <summary>
        /// DPLSelectedDocument function to retrieve the currently selected document from memory.
        /// </summary>
        /// <returns>Returns the DocumentID that is currently selected. Returns 0 if no document is available.</returns>
        public static int SelectedDocument(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSelectedDocument32(InstanceID));
            return (LorvaraPDF.DPLSelectedDocument64(InstanceID));
        }

        /// <summary>
        /// DPLSelectedDocument function to retrieve the currently selected document from memory.
        /// </summary>
        /// <returns>Returns the DocumentID that is currently selected. Returns 0 if no document is available.</returns>
        public int SelectedDocument() {
            return SelectedDocument(InstanceID);
        }


        /// <summary>
        /// 0 means no font is selected. Draw and measure calls depend on a nonzero result here.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSelectedFont", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectedFont32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLSelectedFont", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectedFont64(int InstanceID);

        /// <summary>
        /// DPLSelectedFont function to return the currently selected Font identifier
        /// </summary>
        /// <returns>The ImageID of currently selected font. 0 if no font is selected.</returns>
        public static int SelectedFont(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSelectedFont32(InstanceID));
            return (LorvaraPDF.DPLSelectedFont64(InstanceID));
        }

        /// <summary>
        /// DPLSelectedFont function to return the currently selected Font identifier
        /// </summary>
        /// <returns>The ImageID of currently selected font. 0 if no font is selected.</returns>
        public int SelectedFont() {
            return SelectedFont(InstanceID);
        }


        /// <summary>
        /// 0 means no image is selected. DrawImage, DrawRotatedImage and FitImage act on this
        /// selection.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSelectedImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectedImage32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLSelectedImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectedImage64(int InstanceID);

        /// <summary>
        /// DPLSelectedImage function to return the currently selected Image identifier
        /// </summary>
        /// <returns>The ImageID of currently selected image. 0 if no image is selected.</returns>
        public static int SelectedImage(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSelectedImage32(InstanceID));
            return (LorvaraPDF.DPLSelectedImage64(InstanceID));
        }

        /// <summary>
        /// DPLSelectedImage function to return the currently selected Image identifier
        /// </summary>
        /// <returns>The ImageID of currently selected image. 0 if no image is selected.</returns>
        public int SelectedImage() {
            return SelectedImage(InstanceID);
        }


        /// <summary>
        /// Page numbers start at 1. 0 means no page is selected or the document has no pages.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSelectedPage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectedPage32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLSelectedPage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectedPage64(int InstanceID);

        /// <summary>
        /// DPLSelectedPage function to return the page number of the currently selected page in the
        /// 	currently selected document.
        /// </summary>
        /// <returns>Returns a valid page number from 1 to DPLPageCount - 1.  Returns 0 on an
        /// 	error, meaning that a page hasn't been selected yet or the document doesn't have pages.</returns>
        public static int SelectedPage(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSelectedPage32(InstanceID));
            return (LorvaraPDF.DPLSelectedPage64(InstanceID));
        }

        /// <summary>
        /// DPLSelectedPage function to return the page number of the currently selected page in the
        /// 	currently selected document.
        /// </summary>
        /// <returns>Returns a valid page number from 1 to DPLPageCount - 1.  Returns 0 on an
        /// 	error, meaning that a page hasn't been selected yet or the document doesn't have pages.</returns>
        public int SelectedPage() {
            return SelectedPage(InstanceID);
        }


        /// <summary>
        /// FontID comes from AddTrueTypeFont or GetFontID. Text calls after this use the selected
        /// font.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSelectFont", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectFont32(int InstanceID, int FontID);

        [DllImport(DPL64, EntryPoint = "DPLSelectFont", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectFont64(int InstanceID, int FontID);

        /// <summary>
        /// DPLSelectFont function to select the specified font by ID
        /// </summary>
        /// <param name="FontID">ID of font to select.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SelectFont(int InstanceID, int FontID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSelectFont32(InstanceID, FontID));
            return (LorvaraPDF.DPLSelectFont64(InstanceID, FontID));
        }

        /// <summary>
        /// DPLSelectFont function to select the specified font by ID
        /// </summary>
        /// <param name="FontID">ID of font to select.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SelectFont(int FontID) {
            return SelectFont(InstanceID, FontID);
        }


        /// <summary>
        /// ImageID comes from AddImageFromString or GetImageID.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSelectImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectImage32(int InstanceID, int ImageID);

        [DllImport(DPL64, EntryPoint = "DPLSelectImage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectImage64(int InstanceID, int ImageID);

        /// <summary>
        /// DPLSelectImage Function to Select the specified image by ID
        /// </summary>
        /// <param name="ImageID">Image ID to Select</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SelectImage(int InstanceID, int ImageID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSelectImage32(InstanceID, ImageID));
            return (LorvaraPDF.DPLSelectImage64(InstanceID, ImageID));
        }

        /// <summary>
        /// DPLSelectImage Function to Select the specified image by ID
        /// </summary>
        /// <param name="ImageID">Image ID to Select</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SelectImage(int ImageID) {
            return SelectImage(InstanceID, ImageID);
        }


        /// <summary>
        /// Page numbers start at 1, as with SelectedPage and CapturePage. Index-based calls such as
        /// GetFontID start at 0.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSelectPage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectPage32(int InstanceID, int PageNumber);

        [DllImport(DPL64, EntryPoint = "DPLSelectPage", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSelectPage64(int InstanceID, int PageNumber);


        /// <summary>
        /// DPLSelectPage function to select a new page of the currently selected document.  This operation
        /// 	will select the new page and make editing on that page possible.
        /// </summary>
        /// <param name="PageNumber">A valid integer that represents the page number to select in the current document.
        /// 	PageNumber will be from 1 to DPLPageCount - 1, inclusive.  It is not 0-based.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SelectPage(int InstanceID, int PageNumber) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSelectPage32(InstanceID, PageNumber));
            return (LorvaraPDF.DPLSelectPage64(InstanceID, PageNumber));
        }

        /// <summary>
        /// DPLSelectPage function to select a new page of the currently selected document.  This operation
        /// 	will select the new page and make editing on that page possible.
        /// </summary>
        /// <param name="PageNumber">A valid integer that represents the page number to select in the current document.
        /// 	PageNumber will be from 1 to DPLPageCount - 1, inclusive.  It is not 0-based.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SelectPage(int PageNumber) {
            return SelectPage(InstanceID, PageNumber);
        }


        /// <summary>
        /// Units selects dots per inch or per centimeter. The resolution decides an image's drawn
        /// size when no size is given. For example, 600 pixels at 300 DPI is 2 inches, or 144
        /// points; at 150 DPI the same image is 4 inches.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetImageResolution", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetImageResolution32(int InstanceID, int Horizontal, int Vertical, int Units);

        [DllImport(DPL64, EntryPoint = "DPLSetImageResolution", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetImageResolution64(int InstanceID, int Horizontal, int Vertical, int Units);

        /// <summary>
        /// DPLSetImageResolution adjusts the selected image resolution just for drawing to one page.  Use this
        ///    routine when you need DPLFitImage to be extremely accurate.  The resolution must
        ///    be in one of: DPI (dots per inch) or DPC (dots per centimeter), and are denoted by ruInch or ruCentimeter.<para />
        ///    Note:  DPLSetImageResolution will not change the image resolution if the image previously had a resolution
        ///    on it.<para />
        ///    Note:  The resolution must be equal to or higher than the current physical DPI or quality will be lost.  For
        ///    example if you have an image with a resolution of 72 DPI and you wish to reduce that to 50 DPI, you will have
        ///    lost some quality.  You will only see the degradation if the image has an extreme amount of detail (flat images work best).
        /// </summary>
        /// <param name="Horizontal">Horizontal resolution.</param>
        /// <param name="Vertical">Vertical resolution.</param>
        /// <param name="Units">The resolution unit.</param>
        /// <returns></returns>
        public static int SetImageResolution(int InstanceID, int Horizontal, int Vertical, int Units) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetImageResolution32(InstanceID, Horizontal, Vertical, Units));
            return (LorvaraPDF.DPLSetImageResolution64(InstanceID, Horizontal, Vertical, Units));
        }

        /// <summary>
        /// DPLSetImageResolution adjusts the selected image resolution just for drawing to one page.  Use this
        ///    routine when you need DPLFitImage to be extremely accurate.  The resolution must
        ///    be in one of: DPI (dots per inch) or DPC (dots per centimeter), and are denoted by ruInch or ruCentimeter.<para />
        ///    Note:  DPLSetImageResolution will not change the image resolution if the image previously had a resolution
        ///    on it.<para />
        ///    Note:  The resolution must be equal to or higher than the current physical DPI or quality will be lost.  For
        ///    example if you have an image with a resolution of 72 DPI and you wish to reduce that to 50 DPI, you will have
        ///    lost some quality.  You will only see the degradation if the image has an extreme amount of detail (flat images work best).
        /// </summary>
        /// <param name="Horizontal">Horizontal resolution.</param>
        /// <param name="Vertical">Vertical resolution.</param>
        /// <param name="Units">The resolution unit.</param>
        /// <returns></returns>
        public int SetImageResolution(int Horizontal, int Vertical, int Units) {
            return SetImageResolution(InstanceID, Horizontal, Vertical, Units);
        }


        /// <summary>
        /// Key is an integer code. NewValue travels as UTF-16.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetInformation", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetInformation32(int InstanceID, int Key, [MarshalAs(UnmanagedType.LPWStr)] string NewValue);

        [DllImport(DPL64, EntryPoint = "DPLSetInformation", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetInformation64(int InstanceID, int Key, [MarshalAs(UnmanagedType.LPWStr)] string NewValue);

        /// <summary>
        /// DPLSetInformation function to set an information key in the document catalog for library.
        /// 				A few virtual keys are present:<para />
        /// 				id_Creator:     returns lib version and build.<para />
        /// 				id_Producer:    returns lib version and build.<para />
        /// 				id_Version:     returns lib version and build.<para />
        /// 				id_Regkey:      returns library registration key or nil for none.
        /// </summary>
        /// <param name="Key">Key value, e.g. id_Title.  C++ should pass a 0</param>
        /// <param name="NewValue">Value of the key as a Unicode string.</param>
        /// <returns>1 if the Key was settable.</returns>
        public static int SetInformation(int InstanceID, int Key, string NewValue) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetInformation32(InstanceID, Key, NewValue));
            return (LorvaraPDF.DPLSetInformation64(InstanceID, Key, NewValue));
        }

        /// <summary>
        /// DPLSetInformation function to set an information key in the document catalog for library.
        /// 				A few virtual keys are present:<para />
        /// 				id_Creator:     returns lib version and build.<para />
        /// 				id_Producer:    returns lib version and build.<para />
        /// 				id_Version:     returns lib version and build.<para />
        /// 				id_Regkey:      returns library registration key or nil for none.
        /// </summary>
        /// <param name="Key">Key value, e.g. id_Title.  C++ should pass a 0</param>
        /// <param name="NewValue">Value of the key as a Unicode string.</param>
        /// <returns>1 if the Key was settable.</returns>
        public int SetInformation(int Key, string NewValue) {
            return SetInformation(InstanceID, Key, NewValue);
        }


        /// <summary>
        /// Valid range is 1 to 100. Out-of-range values return 0 and leave the previous quality in
        /// place.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetJPEGQuality", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetJPEGQuality32(int InstanceID, int Quality);

        [DllImport(DPL64, EntryPoint = "DPLSetJPEGQuality", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetJPEGQuality64(int InstanceID, int Quality);

        /// <summary>
        /// DPLSetJPEGQuality function to set the default JPEG quality factor used when the library performs JPEG compressions
        /// </summary>
        /// <param name="Quality">	Quality factor %, Valid values for Quality are 1 to 100 inclusive<para />
        /// 	Other values will revert to the last valid Quality</param>
        /// <returns>Returns 0 for invalid Quality otherwise 1</returns>
        public static int SetJPEGQuality(int InstanceID, int Quality) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetJPEGQuality32(InstanceID, Quality));
            return (LorvaraPDF.DPLSetJPEGQuality64(InstanceID, Quality));
        }

        /// <summary>
        /// DPLSetJPEGQuality function to set the default JPEG quality factor used when the library performs JPEG compressions
        /// </summary>
        /// <param name="Quality">	Quality factor %, Valid values for Quality are 1 to 100 inclusive<para />
        /// 	Other values will revert to the last valid Quality</param>
        /// <returns>Returns 0 for invalid Quality otherwise 1</returns>
        public int SetJPEGQuality(int Quality) {
            return SetJPEGQuality(InstanceID, Quality);
        }


        /// <summary>
        /// CharPair must be exactly two characters. Adjustment is in thousandths, so -50 pulls the
        /// pair together by 50/1000 and +50 spreads it by the same amount.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetKerning", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetKerning32(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string CharPair, int Adjustment);

        [DllImport(DPL64, EntryPoint = "DPLSetKerning", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetKerning64(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string CharPair, int Adjustment);

        /// <summary>
        /// DPLSetKerning sets the kernings for a particular font.  Use only with CJK fonts as western fonts
        /// 		already have proper kerning set.
        /// </summary>
        /// <param name="CharPair">the 2 character string of the character pair combination to kern.</param>
        /// <param name="Adjustment">the amount in units of 0.001 to adjust the kerning.  negative
        /// 	adjustment brings characters closer together</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SetKerning(int InstanceID, string CharPair, int Adjustment) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetKerning32(InstanceID, CharPair, Adjustment));
            return (LorvaraPDF.DPLSetKerning64(InstanceID, CharPair, Adjustment));
        }

        /// <summary>
        /// DPLSetKerning sets the kernings for a particular font.  Use only with CJK fonts as western fonts
        /// 		already have proper kerning set.
        /// </summary>
        /// <param name="CharPair">the 2 character string of the character pair combination to kern.</param>
        /// <param name="Adjustment">the amount in units of 0.001 to adjust the kerning.  negative
        /// 	adjustment brings characters closer together</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SetKerning(string CharPair, int Adjustment) {
            return SetKerning(InstanceID, CharPair, Adjustment);
        }


        /// <summary>
        /// Affects the positions and sizes passed to the draw calls. PageWidth, PageHeight and
        /// SetPageDimensions stay in points.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetMeasurementUnits", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetMeasurementUnits32(int InstanceID, int MeasurementUnits);

        [DllImport(DPL64, EntryPoint = "DPLSetMeasurementUnits", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetMeasurementUnits64(int InstanceID, int MeasurementUnits);

        /// <summary> 
        /// DPLSetMeasurementUnits function to set the Measurment Unit in the library.
        /// </summary>
        /// <param name="MeasurementUnits">Valid values are:
        ///			inch
        ///			millimeter
        ///			centimeter
        /// 			file </param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SetMeasurementUnits(int InstanceID, int MeasurementUnits) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetMeasurementUnits32(InstanceID, MeasurementUnits));
            return (LorvaraPDF.DPLSetMeasurementUnits64(InstanceID, MeasurementUnits));
        }

        /// <summary> 
        /// DPLSetMeasurementUnits function to set the Measurment Unit in the library.
        /// </summary>
        /// <param name="MeasurementUnits">Valid values are:
        ///			inch
        ///			millimeter
        ///			centimeter
        /// 			file </param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SetMeasurementUnits(int MeasurementUnits) {
            return SetMeasurementUnits(InstanceID, MeasurementUnits);
        }


        /// <summary>
        /// The origin changes how every later coordinate is read. A Top of 0 is the upper edge with
        /// a top origin and the lower edge with a bottom origin.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetOrigin", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetOrigin32(int InstanceID, int Origin);

        [DllImport(DPL64, EntryPoint = "DPLSetOrigin", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetOrigin64(int InstanceID, int Origin);

        /// <summary>
        /// DPLSetOrigin function to set the global pen origin of the library
        /// 			Be aware that not all screen types support all origins.  This function makes an effort
        /// 			to ensure that the origin is supported in all cases.
        /// </summary>
        /// <param name="Origin">Valid values are:<para />
        /// o => The Pen Origin is at the bottom left corner</para>
        /// o => Pen Origin is at the top left corner</para>
        /// o => The Pen Origin is at the bottom right corner</para>
        /// o => Pen Origin is at the top right corner</para></param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SetOrigin(int InstanceID, int Origin) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetOrigin32(InstanceID, Origin));
            return (LorvaraPDF.DPLSetOrigin64(InstanceID, Origin));
        }

        /// <summary>
        /// DPLSetOrigin function to set the global pen origin of the library
        /// 			Be aware that not all screen types support all origins.  This function makes an effort
        /// 			to ensure that the origin is supported in all cases.
        /// </summary>
        /// <param name="Origin">Valid values are:<para />
        /// o => The Pen Origin is at the bottom left corner</para>
        /// o => Pen Origin is at the top left corner</para>
        /// o => The Pen Origin is at the bottom right corner</para>
        /// o => Pen Origin is at the top right corner</para></param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SetOrigin(int Origin) {
            return SetOrigin(InstanceID, Origin);
        }


        /// <summary>
        /// Always in points, whatever SetMeasurementUnits says. A4 is about 595.3 by 841.9, from
        /// 210 mm and 297 mm times 72 / 25.4.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetPageDimensions", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetPageDimensions32(int InstanceID, double NewPageWidth, double NewPageHeight);

        [DllImport(DPL64, EntryPoint = "DPLSetPageDimensions", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetPageDimensions64(int InstanceID, double NewPageWidth, double NewPageHeight);

        /// <summary>
        /// DPLSetPageDimensions function to set a custom width and height of the selected page in the
        /// 	selected document.  The units of measure are in points which are 1/72th's of an inch
        /// 	(PDF uses points for the default unit of measure).
        /// </summary>
        /// <param name="NewPageWidth">Any valid positive double.</param>
        /// <param name="NewPageHeight">Any valid positive double.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SetPageDimensions(int InstanceID, double NewPageWidth, double NewPageHeight) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetPageDimensions32(InstanceID, NewPageWidth, NewPageHeight));
            return (LorvaraPDF.DPLSetPageDimensions64(InstanceID, NewPageWidth, NewPageHeight));
        }

        /// <summary>
        /// DPLSetPageDimensions function to set a custom width and height of the selected page in the
        /// 	selected document.  The units of measure are in points which are 1/72th's of an inch
        /// 	(PDF uses points for the default unit of measure).
        /// </summary>
        /// <param name="NewPageWidth">Any valid positive double.</param>
        /// <param name="NewPageHeight">Any valid positive double.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SetPageDimensions(double NewPageWidth, double NewPageHeight) {
            return SetPageDimensions(InstanceID, NewPageWidth, NewPageHeight);
        }


        /// <summary>
        /// Accepts 0 to 4.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetPageLayout", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetPageLayout32(int InstanceID, int NewPageLayout);

        [DllImport(DPL64, EntryPoint = "DPLSetPageLayout", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetPageLayout64(int InstanceID, int NewPageLayout);

        /// <summary>
        /// DPLSetPageLayout function to change the viewable layout of a document.
        /// 			Applied this setting in the root document selected only.
        /// </summary>
        /// <param name="NewPageLayout">New layout to set, valid values are:<para />
        /// 	o  lDefault = 0<para />
        ///		o  lSinglePage = 1<para />
        ///		o  lOneColumn =2<para />
        ///		o  lTwoPageLeft = 3<para />
        ///		o  lTwoPageRight = 4</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SetPageLayout(int InstanceID, int NewPageLayout) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetPageLayout32(InstanceID, NewPageLayout));
            return (LorvaraPDF.DPLSetPageLayout64(InstanceID, NewPageLayout));
        }

        /// <summary>
        /// DPLSetPageLayout function to change the viewable layout of a document.
        /// 			Applied this setting in the root document selected only.
        /// </summary>
        /// <param name="NewPageLayout">New layout to set, valid values are:<para />
        /// 	o  lDefault = 0<para />
        ///		o  lSinglePage = 1<para />
        ///		o  lOneColumn =2<para />
        ///		o  lTwoPageLeft = 3<para />
        ///		o  lTwoPageRight = 4</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SetPageLayout(int NewPageLayout) {
            return SetPageLayout(InstanceID, NewPageLayout);
        }


        /// <summary>
        /// Accepts 0 to 3.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetPageMode", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetPageMode32(int InstanceID, int NewPageMode);

        [DllImport(DPL64, EntryPoint = "DPLSetPageMode", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetPageMode64(int InstanceID, int NewPageMode);

        /// <summary>
        ///	DPLSetPageMode function to change the initial displaymode of a document.
        /// 	Applied this setting in the root document selected only.
        /// </summary>
        /// <param name="NewPageMode">New mode to set, valid values are:<para />
        ///		o  pmNone = 0<para />
        ///		o  pmAttachments = 1<para />
        ///		o  pmThumbnails = 2<para />
        ///		o  pmFullScreen = 3</param>
        public static int SetPageMode(int InstanceID, int NewPageMode) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetPageMode32(InstanceID, NewPageMode));
            return (LorvaraPDF.DPLSetPageMode64(InstanceID, NewPageMode));
        }

        /// <summary>
        ///	DPLSetPageMode function to change the initial displaymode of a document.
        /// 	Applied this setting in the root document selected only.
        /// </summary>
        /// <param name="NewPageMode">New mode to set, valid values are:<para />
        ///		o  pmNone = 0<para />
        ///		o  pmAttachments = 1<para />
        ///		o  pmThumbnails = 2<para />
        ///		o  pmFullScreen = 3</param>
        public int SetPageMode(int NewPageMode) {
            return SetPageMode(InstanceID, NewPageMode);
        }


        /// <summary>
        /// Takes a paper name instead of numbers. SetPageDimensions covers sizes without a name.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetPageSize", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetPageSize32(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string PaperName);

        [DllImport(DPL64, EntryPoint = "DPLSetPageSize", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetPageSize64(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string PaperName);

        /// <summary>
        /// DPLSetPageSize function to set the size of the selected page in the
        /// 	selected document to a paper size, The new size is located on top of the stack,
        /// 	if the old size was pushed on the stack it can be returned to by calling DPLRollPageSizeStack.
        /// </summary>
        /// <param name="PaperName">Unicode string name of the PageSize to set, eg. 'A4' .<para />
        /// Valid Values are:<para />
        /// Letter, Legal, Tabloid, LedgerA0 through A6, B4_JIS, B5_JIS, C, D, EInversion6x9, Monarch10_Envelope, C5_Enve1ope, Executive,
        /// Folio, Quarto, Statement, Size10x14, Num9_Envelope, Nun12_Envelope, Num14_Envelope, CSE coverpage.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SetPageSize(int InstanceID, string PaperName) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetPageSize32(InstanceID, PaperName));
            return (LorvaraPDF.DPLSetPageSize64(InstanceID, PaperName));
        }

        /// <summary>
        /// DPLSetPageSize function to set the size of the selected page in the
        /// 	selected document to a paper size, The new size is located on top of the stack,
        /// 	if the old size was pushed on the stack it can be returned to by calling DPLRollPageSizeStack.
        /// </summary>
        /// <param name="PaperName">Unicode string name of the PageSize to set, eg. 'A4' .<para />
        /// Valid Values are:<para />
        /// Letter, Legal, Tabloid, LedgerA0 through A6, B4_JIS, B5_JIS, C, D, EInversion6x9, Monarch10_Envelope, C5_Enve1ope, Executive,
        /// Folio, Quarto, Statement, Size10x14, Num9_Envelope, Nun12_Envelope, Num14_Envelope, CSE coverpage.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SetPageSize(string PaperName) {
            return SetPageSize(InstanceID, PaperName);
        }


        /// <summary>
        /// Only objects added while a conformance mode is active are affected. Turn the mode on
        /// before adding fonts and images.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetPDFAMode", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetPDFAMode32(int InstanceID, int NewMode);

        [DllImport(DPL64, EntryPoint = "DPLSetPDFAMode", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetPDFAMode64(int InstanceID, int NewMode);

        /// <summary>
        /// DPLSetPDFAMode function to set PDF A/EPDF compliance on selected set of pages.
        /// 			General considerations<para />
        /// 			Pages that are created are already assumed to be PDFA compliance,<para />
        /// 			  the only instruction about you need to worry about is<para />
        /// 			  1. prevent duplicate or similar fonts from being registered.<para />
        /// 			  2. use Embedded flag = 1 for true type fonts .<para />
        /// 			  3. these are also needed otherwise library may produce said error.<para />
        /// 			Since there are many details in the PDF/A the library will not enforce compliance.<para />
        /// 			All objects in the library do not regard the main modes.<para />
        /// 			PDFA mode can be activated and  deactivated at anytime.<para />
        /// 			PDFA mode will guarantee that PDF/A or EPDF compliance of objects added when activated.continuous<para />
        /// 			Check DPLGetPDFA result to verify that there are no warnings if conformancemode is important to you.
        /// </summary>
        /// <param name="NewMode">new conformance mode
        /// 			0 to disable conformance checks
        /// 			1 Enable PDFA Level 2 conformance checks
        /// 			2 Enable Encapsulated PDF (EPDF) conformance checks</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SetPDFAMode(int InstanceID, int NewMode) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetPDFAMode32(InstanceID, NewMode));
            return (LorvaraPDF.DPLSetPDFAMode64(InstanceID, NewMode));
        }

        /// <summary>
        /// DPLSetPDFAMode function to set PDF A/EPDF compliance on selected set of pages.
        /// 			General considerations<para />
        /// 			Pages that are created are already assumed to be PDFA compliance,<para />
        /// 			  the only instruction about you need to worry about is<para />
        /// 			  1. prevent duplicate or similar fonts from being registered.<para />
        /// 			  2. use Embedded flag = 1 for true type fonts .<para />
        /// 			  3. these are also needed otherwise library may produce said error.<para />
        /// 			Since there are many details in the PDF/A the library will not enforce compliance.<para />
        /// 			All objects in the library do not regard the main modes.<para />
        /// 			PDFA mode can be activated and  deactivated at anytime.<para />
        /// 			PDFA mode will guarantee that PDF/A or EPDF compliance of objects added when activated.continuous<para />
        /// 			Check DPLGetPDFA result to verify that there are no warnings if conformancemode is important to you.
        /// </summary>
        /// <param name="NewMode">new conformance mode
        /// 			0 to disable conformance checks
        /// 			1 Enable PDFA Level 2 conformance checks
        /// 			2 Enable Encapsulated PDF (EPDF) conformance checks</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SetPDFAMode(int NewMode) {
            return SetPDFAMode(InstanceID, NewMode);
        }


        /// <summary>
        /// May be called more than once on the same process to add signatures. CertHash passes
        /// through as UTF-16.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetSignProcessCertFromStore", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetSignProcessCertFromStore32(int InstanceID, int SignProcessID, [MarshalAs(UnmanagedType.LPWStr)] string CertHash, int Options);

        [DllImport(DPL64, EntryPoint = "DPLSetSignProcessCertFromStore", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetSignProcessCertFromStore64(int InstanceID, int SignProcessID, [MarshalAs(UnmanagedType.LPWStr)] string CertHash, int Options);

        /// <summary>
        /// DPLSetSignProcessCert This can be called continuously if the signature
        /// will be a multiple signature from the certificates store.
        /// If the signature is time-stamped then there must be a connection to the internet and the url of a
        /// TSA is assigned to the certificate.
        /// </summary>
        /// <param name="SignProcessID">SignProcessID of a valid sign process.</param>
        /// <param name="CertHash">CertHash of the certificate.</param>
        /// <param name="Options">options</param>
        /// <returns>Returns 1 if successful, 0 otherwise.</returns>
        public static int SetSignProcessCertFromStore(int InstanceID, int SignProcessID, string CertHash, int Options) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetSignProcessCertFromStore32(InstanceID, SignProcessID, CertHash, Options));
            return (LorvaraPDF.DPLSetSignProcessCertFromStore64(InstanceID, SignProcessID, CertHash, Options));
        }

        /// <summary>
        /// DPLSetSignProcessCert This can be called continuously if the signature
        /// will be a multiple signature from the certificates store.
        /// If the signature is time-stamped then there must be a connection to the internet and the url of a
        /// TSA is assigned to the certificate.
        /// </summary>
        /// <param name="SignProcessID">SignProcessID of a valid sign process.</param>
        /// <param name="CertHash">CertHash of the certificate.</param>
        /// <param name="Options">options</param>
        /// <returns>Returns 1 if successful, 0 otherwise.</returns>
        public int SetSignProcessCertFromStore(int SignProcessID, string CertHash, int Options) {
            return SetSignProcessCertFromStore(InstanceID, SignProcessID, CertHash, Options);
        }


        /// <summary>
        /// The field must exist in the input file and be unsigned.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetSignProcessField", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetSignProcessField32(int InstanceID, int SignProcessID, [MarshalAs(UnmanagedType.LPWStr)] string SignatureFieldName);

        [DllImport(DPL64, EntryPoint = "DPLSetSignProcessField", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetSignProcessField64(int InstanceID, int SignProcessID, [MarshalAs(UnmanagedType.LPWStr)] string SignatureFieldName);

        /// <summary>
        /// DPLSetSignProcessField allows you to set the Signature field name for the currently opened PDF document. This must be an unsigned signature field.
        /// </summary>
        /// <param name="SignProcessID">a number returned by DPLNewSignProcessFromFile.</param>
        /// <param name="SignatureFieldName">the name of the signature field.</param>
        /// <returns>0 = failure or 1 = success.</returns>
        /// <example> In Visual Basic:
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long.
        ///     ' DPLSignFile redirected to VB function call:
        ///     Private Declare Function DPLSetSignProcessField Lib "dpl32" (ByVal InstanceId As Long, ByVal SignProcessID As Long, ByVal SignatureFieldName As String) As Long
        ///     ' start the sign process
        ///     ddlLib = DPLNewSignProcessAsSaveAs(ddlLib, "c:\demo.pdf", "demo_signed.pdf", "")
        ///     ' set the DDL keyset used
        ///     Call DPLSetSignProcessKeyset(ddlLib, ddlLib, 1)
        ///     ' set the certificate from the certificate store to use
        ///     Call DPLSetSignProcessCertFromStore(ddlLib, ddlLib, "0213435BB806FD8796B693A853E1EE38738EE49B")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, 0)
        ///     ' obtain result using DPLGetSignProcessResult
        ///   </code>
        /// <para> in Visual Basic 2005/2008 :</para>
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long
        ///     Public Declare Function DPLSetSignProcessField Lib "dpl32" (ByVal InstanceId As Long, ByVal SignProcessID As Long, <MarshalAs(UnmanagedType.LPWStr)> ByVal SignatureFieldName As String) As Long
        ///         ' start the sign process
        ///     ddlLib = DPLNewSignProcessAsSaveAs(ddlLib, "c:\demo.pdf", "demo_signed.pdf", "")
        ///     ' set the DDL keyset used
        ///     Call DPLSetSignProcessKeyset(ddlLib, ddlLib, 1)
        ///     ' set the certificate from the certificate store to use
        ///     Call DPLSetSignProcessCertFromStore(ddlLib, ddlLib, "0213435BB806FD8796B693A853E1EE38738EE49B")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, 0)
        ///     ' obtain result using DPLGetSignProcessResult
        ///   </code>
        /// </example>
        public static int SetSignProcessField(int InstanceID, int SignProcessID, string SignatureFieldName) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetSignProcessField32(InstanceID, SignProcessID, SignatureFieldName));
            return (LorvaraPDF.DPLSetSignProcessField64(InstanceID, SignProcessID, SignatureFieldName));
        }

        /// <summary>
        /// DPLSetSignProcessField allows you to set the Signature field name for the currently opened PDF document. This must be an unsigned signature field.
        /// </summary>
        /// <param name="SignProcessID">a number returned by DPLNewSignProcessFromFile.</param>
        /// <param name="SignatureFieldName">the name of the signature field.</param>
        /// <returns>0 = failure or 1 = success.</returns>
        /// <example> In Visual Basic:
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long.
        ///     ' DPLSignFile redirected to VB function call:
        ///     Private Declare Function DPLSetSignProcessField Lib "dpl32" (ByVal InstanceId As Long, ByVal SignProcessID As Long, ByVal SignatureFieldName As String) As Long
        ///     ' start the sign process
        ///     ddlLib = DPLNewSignProcessAsSaveAs(ddlLib, "c:\demo.pdf", "demo_signed.pdf", "")
        ///     ' set the DDL keyset used
        ///     Call DPLSetSignProcessKeyset(ddlLib, ddlLib, 1)
        ///     ' set the certificate from the certificate store to use
        ///     Call DPLSetSignProcessCertFromStore(ddlLib, ddlLib, "0213435BB806FD8796B693A853E1EE38738EE49B")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, 0)
        ///     ' obtain result using DPLGetSignProcessResult
        ///   </code>
        /// <para> in Visual Basic 2005/2008 :</para>
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long
        ///     Public Declare Function DPLSetSignProcessField Lib "dpl32" (ByVal InstanceId As Long, ByVal SignProcessID As Long, <MarshalAs(UnmanagedType.LPWStr)> ByVal SignatureFieldName As String) As Long
        ///         ' start the sign process
        ///     ddlLib = DPLNewSignProcessAsSaveAs(ddlLib, "c:\demo.pdf", "demo_signed.pdf", "")
        ///     ' set the DDL keyset used
        ///     Call DPLSetSignProcessKeyset(ddlLib, ddlLib, 1)
        ///     ' set the certificate from the certificate store to use
        ///     Call DPLSetSignProcessCertFromStore(ddlLib, ddlLib, "0213435BB806FD8796B693A853E1EE38738EE49B")
        ///     ' set the name of the signature field to fill
        ///     Call DPLSetSignProcessField(ddlLib, ddlLib, "Signature1")
        ///     ' end the process and save it to a file, save the return value of our call in ddlret
        ///     ddlret = DPLEndSignProcessToFile(ddlLib, 0)
        ///     ' obtain result using DPLGetSignProcessResult
        ///   </code>
        /// </example>
        public int SetSignProcessField(int SignProcessID, string SignatureFieldName) {
            return SetSignProcessField(InstanceID, SignProcessID, SignatureFieldName);
        }


        /// <summary>
        /// KeysetID takes CRYPT_USER_KEYSET or CRYPT_MACHINE_KEYSET from this class. The SignFile
        /// overload sets it before choosing the certificate.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetSignProcessKeyset", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetSignProcessKeyset32(int InstanceID, int SignProcessID, int KeysetID);

        [DllImport(DPL64, EntryPoint = "DPLSetSignProcessKeyset", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetSignProcessKeyset64(int InstanceID, int SignProcessID, int KeysetID);

        /// <summary>
        /// DPLSetSignProcessKeyset function to set the keyset of the current running sign process.
        /// </summary>
        /// <param name="SignProcessID">SignProcessID of a valid sign process.</param>
        /// <param name="KeysetID">KeysetID can be crUserkeyset = 1, crMachineKeyset = 2 (other locations can be specified)</param>
        /// <returns></returns>
        public static int SetSignProcessKeyset(int InstanceID, int SignProcessID, int KeysetID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetSignProcessKeyset32(InstanceID, SignProcessID, KeysetID));
            return (LorvaraPDF.DPLSetSignProcessKeyset64(InstanceID, SignProcessID, KeysetID));
        }

        /// <summary>
        /// DPLSetSignProcessKeyset function to set the keyset of the current running sign process.
        /// </summary>
        /// <param name="SignProcessID">SignProcessID of a valid sign process.</param>
        /// <param name="KeysetID">KeysetID can be crUserkeyset = 1, crMachineKeyset = 2 (other locations can be specified)</param>
        /// <returns></returns>
        public int SetSignProcessKeyset(int SignProcessID, int KeysetID) {
            return SetSignProcessKeyset(InstanceID, SignProcessID, KeysetID);
        }


        /// <summary>
        /// Codes differ from FitImage: here 1 is right and 2 is center.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetTextAlign", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTextAlign32(int InstanceID, int TextAlign);

        [DllImport(DPL64, EntryPoint = "DPLSetTextAlign", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTextAlign64(int InstanceID, int TextAlign);

        /// <summary>
        /// DPLSetTextAlign function to change the text alignment (left justified, right justified or centered)
        /// of the text.
        /// </summary>
        /// <param name="TextAlign">Value used to set the alignment:<para />
        ///	o  taLeft = 0<para />
        ///		o  taRight = 1<para />
        ///		o  taCenter = 2</param>
        /// <returns></returns>
        public static int SetTextAlign(int InstanceID, int TextAlign) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetTextAlign32(InstanceID, TextAlign));
            return (LorvaraPDF.DPLSetTextAlign64(InstanceID, TextAlign));
        }

        /// <summary>
        /// DPLSetTextAlign function to change the text alignment (left justified, right justified or centered)
        /// of the text.
        /// </summary>
        /// <param name="TextAlign">Value used to set the alignment:<para />
        ///	o  taLeft = 0<para />
        ///		o  taRight = 1<para />
        ///		o  taCenter = 2</param>
        /// <returns></returns>
        public int SetTextAlign(int TextAlign) {
            return SetTextAlign(InstanceID, TextAlign);
        }


        /// <summary>
        /// Components run from 0 to 1, not 0 to 255. An 8-bit value of 128 becomes 128 / 255 ≈
        /// 0.502.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetTextColor", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTextColor32(int InstanceID, double Red, double Green, double Blue);

        [DllImport(DPL64, EntryPoint = "DPLSetTextColor", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTextColor64(int InstanceID, double Red, double Green, double Blue);

        /// <summary>
        /// DPLSetTextColor function to set the color of the text. Values will be from 0 to 1, inclusive.
        /// </summary>
        /// <param name="Red">0 (low intensity) touching 1 (maxim intensity) for red (red, green, blue)</param>
        /// <param name="Green">0 (low intensity) touching 1 (maxim intensity) for green (red, green, blue)</param>
        /// <param name="Blue">0 (low intensity) touching 1 (maxim intensity) for blue (red, green, blue)</param>
        /// <returns></returns>
        public static int SetTextColor(int InstanceID, double Red, double Green, double Blue) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetTextColor32(InstanceID, Red, Green, Blue));
            return (LorvaraPDF.DPLSetTextColor64(InstanceID, Red, Green, Blue));
        }

        /// <summary>
        /// DPLSetTextColor function to set the color of the text. Values will be from 0 to 1, inclusive.
        /// </summary>
        /// <param name="Red">0 (low intensity) touching 1 (maxim intensity) for red (red, green, blue)</param>
        /// <param name="Green">0 (low intensity) touching 1 (maxim intensity) for green (red, green, blue)</param>
        /// <param name="Blue">0 (low intensity) touching 1 (maxim intensity) for blue (red, green, blue)</param>
        /// <returns></returns>
        public int SetTextColor(double Red, double Green, double Blue) {
            return SetTextColor(InstanceID, Red, Green, Blue);
        }


        /// <summary>
        /// Accepts 0, 1 or 2.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetTextMode", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTextMode32(int InstanceID, int TextMode);

        [DllImport(DPL64, EntryPoint = "DPLSetTextMode", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTextMode64(int InstanceID, int TextMode);

        /// <summary>
        /// DPLSetTextMode function to change the text mode (fill, outline or fill/outline)
        /// of the text<para />
        /// 	Note:  tmOutline, and tmFillAndOutline editing modes can change thickness of text
        /// 		by drawing around the actual strokes of the text, increasted text in True Type
        /// 		fonts may be more skeletal than the DPLDrawText routine.
        /// </summary>
        /// <param name="TextMode">Value used to set the text mode<para />
        /// <pre>
        /// tmFill = 0,<para />
        /// tmOutline = 1,<para />
        /// tmFillAndOutline = 2</pre></param>
        /// <returns></returns>
        public static int SetTextMode(int InstanceID, int TextMode) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetTextMode32(InstanceID, TextMode));
            return (LorvaraPDF.DPLSetTextMode64(InstanceID, TextMode));
        }

        /// <summary>
        /// DPLSetTextMode function to change the text mode (fill, outline or fill/outline)
        /// of the text<para />
        /// 	Note:  tmOutline, and tmFillAndOutline editing modes can change thickness of text
        /// 		by drawing around the actual strokes of the text, increasted text in True Type
        /// 		fonts may be more skeletal than the DPLDrawText routine.
        /// </summary>
        /// <param name="TextMode">Value used to set the text mode<para />
        /// <pre>
        /// tmFill = 0,<para />
        /// tmOutline = 1,<para />
        /// tmFillAndOutline = 2</pre></param>
        /// <returns></returns>
        public int SetTextMode(int TextMode) {
            return SetTextMode(InstanceID, TextMode);
        }


        /// <summary>
        /// 100 leaves widths unchanged, 50 halves them and 200 doubles them. Height is not
        /// affected.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetTextScaling", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTextScaling32(int InstanceID, double ScalePercentage);

        [DllImport(DPL64, EntryPoint = "DPLSetTextScaling", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTextScaling64(int InstanceID, double ScalePercentage);

        /// <summary>
        /// DPLSetTextScaling function to change the scaling of the x-axis of the font when drawn to the PDF document.
        /// It does not change the x/y height aspect ratio.<para />
        /// Scaling is to 100%<para />
        /// 	Note:  Use 3%10% for narrowest and 10p for WIDEst scaling.
        /// </summary>
        /// <param name="ScalePercentage">Scaling in % to compress = everything less than 100% to stretch = more than 100%.</param>
        /// <returns></returns>
        public static int SetTextScaling(int InstanceID, double ScalePercentage) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetTextScaling32(InstanceID, ScalePercentage));
            return (LorvaraPDF.DPLSetTextScaling64(InstanceID, ScalePercentage));
        }

        /// <summary>
        /// DPLSetTextScaling function to change the scaling of the x-axis of the font when drawn to the PDF document.
        /// It does not change the x/y height aspect ratio.<para />
        /// Scaling is to 100%<para />
        /// 	Note:  Use 3%10% for narrowest and 10p for WIDEst scaling.
        /// </summary>
        /// <param name="ScalePercentage">Scaling in % to compress = everything less than 100% to stretch = more than 100%.</param>
        /// <returns></returns>
        public int SetTextScaling(double ScalePercentage) {
            return SetTextScaling(InstanceID, ScalePercentage);
        }


        /// <summary>
        /// Text size feeds every metric call. GetTextSize reports it back in current units.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetTextSize", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTextSize32(int InstanceID, double TextSize);

        [DllImport(DPL64, EntryPoint = "DPLSetTextSize", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTextSize64(int InstanceID, double TextSize);

        /// <summary>
        /// Function to change the text size (as in point size).
        /// </summary>
        /// <param name="TextSize">	desired point size</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SetTextSize(int InstanceID, double TextSize) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetTextSize32(InstanceID, TextSize));
            return (LorvaraPDF.DPLSetTextSize64(InstanceID, TextSize));
        }

        /// <summary>
        /// Function to change the text size (as in point size).
        /// </summary>
        /// <param name="TextSize">	desired point size</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SetTextSize(double TextSize) {
            return SetTextSize(InstanceID, TextSize);
        }


        /// <summary>
        /// 0 is fully transparent and 100 fully opaque. The setting applies to text, images and
        /// lines drawn afterwards on this instance.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSetTransparency", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTransparency32(int InstanceID, int Transparency);

        [DllImport(DPL64, EntryPoint = "DPLSetTransparency", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSetTransparency64(int InstanceID, int Transparency);

        /// <summary>
        /// Function to set the transparency of the objects created with a object in this instance.
        /// 	This affects TEXT, IMAGES and LINES that are created with a type object from this instance.
        /// </summary>
        /// <param name="Transparency">0 = transparent, 100 = Solid/100% visible.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public static int SetTransparency(int InstanceID, int Transparency) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSetTransparency32(InstanceID, Transparency));
            return (LorvaraPDF.DPLSetTransparency64(InstanceID, Transparency));
        }

        /// <summary>
        /// Function to set the transparency of the objects created with a object in this instance.
        /// 	This affects TEXT, IMAGES and LINES that are created with a type object from this instance.
        /// </summary>
        /// <param name="Transparency">0 = transparent, 100 = Solid/100% visible.</param>
        /// <returns>Returns 1 if successful, 0 otherwise</returns>
        public int SetTransparency(int Transparency) {
            return SetTransparency(InstanceID, Transparency);
        }


        /// <summary>
        /// Ten string parameters follow the instance ID. A null for any of them is passed as a null
        /// pointer.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLSignFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSignFile32(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string InputFileName, [MarshalAs(UnmanagedType.LPWStr)] string OpenPassword, [MarshalAs(UnmanagedType.LPWStr)] string SignatureFieldName, [MarshalAs(UnmanagedType.LPWStr)] string OutputFileName, [MarshalAs(UnmanagedType.LPWStr)] string PFXFileName, [MarshalAs(UnmanagedType.LPWStr)] string PFXPassword, [MarshalAs(UnmanagedType.LPWStr)] string Reason, [MarshalAs(UnmanagedType.LPWStr)] string Location, [MarshalAs(UnmanagedType.LPWStr)] string ContactInfo);

        [DllImport(DPL64, EntryPoint = "DPLSignFile", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLSignFile64(int InstanceID, [MarshalAs(UnmanagedType.LPWStr)] string InputFileName, [MarshalAs(UnmanagedType.LPWStr)] string OpenPassword, [MarshalAs(UnmanagedType.LPWStr)] string SignatureFieldName, [MarshalAs(UnmanagedType.LPWStr)] string OutputFileName, [MarshalAs(UnmanagedType.LPWStr)] string PFXFileName, [MarshalAs(UnmanagedType.LPWStr)] string PFXPassword, [MarshalAs(UnmanagedType.LPWStr)] string Reason, [MarshalAs(UnmanagedType.LPWStr)] string Location, [MarshalAs(UnmanagedType.LPWStr)] string ContactInfo);


        /// <summary>
        /// DPLSignFile signs the input file and saves the result to a new file.
        /// </summary>
        /// <param name="InputFileName">the filename of the input file to sign or input buffer to sign (must already exist).</param>
        /// <param name="OpenPassword">the user open password</param>
        /// <param name="SignatureFieldName">the name of the signature field (or input if using DPLSignFile).</param>
        /// <param name="OutputFileName">the filename of the output file with the digital signature, or the buffer containing the output.</param>
        /// <param name="PFXFileName">The input CertHash can be set here (or certificate blob if using DPLSignFile).</param>
        /// <param name="PFXPassword">The pfx file (filename or buffer) can be set here (or certificate password if using DPLSignFile).</param>
        /// <param name="Reason">the reason for signing the document.</param>
        /// <param name="Location">the location the document was signed.</param>
        /// <param name="ContactInfo">the signer's email address.</param>
        /// <returns>0 = failure or 1 = success.</returns>
        /// <example> In Visual Basic:
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long.
        ///     ' DPLSignFile redirected to VB function call:
        ///     Private Declare Function DPLSignFile Lib "dpl32" (ByVal InstanceId As Long, ByVal InputFileName As String, ByVal OpenPassword As String, ByVal SignatureFieldName As String, ByVal OutputFileName As String, ByVal CertHash As String, ByVal PFXPassword As String, ByVal Reason As String, ByVal Location As String, ByVal ContactInfo As String) As Long
        ///     ' sign a file to certificate obtained from the certificate store (loaded to computer)
        ///     ddlret = DPLSignFile(ddlLib, "c:\input.pdf", "", "Signature1", "c:\output.pdf", "0213435BB806FD8796B693A853E1EE38738EE49B", "", "", "", "")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox "File Saved", vbExclamation, "Success!"
        ///     ' sign a file using a certificate file obtained from a hardware key
        ///     ddlret = DPLSignFile(ddlLib, "c:\input.pdf", "", "Signature1", "c:\output.pdf", "c:\certificate.pfx", "", "", "", "")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox "File Saved", vbExclamation, "Success!"
        ///   </code>
        /// <para> in Visual Basic 2005/2008 :</para>
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long
        ///     Public Declare Function DPLSignFile Lib "dpl32" (ByVal InstanceId As Long, <MarshalAs(UnmanagedType.LPWStr)> ByVal InputFileName As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal OpenPassword As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal SignatureFieldName As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal OutputFileName As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal CertHash As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal PFXPassword As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal Reason As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal Location As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal ContactInfo As String) As Long
        ///     ' sign a file to certificate obtained from the certificate store (loaded to computer)
        ///     ddlret = DPLSignFile(ddlLib, "c:\input.pdf", "", "Signature1", "c:\output.pdf", "0213435BB806FD8796B693A853E1EE38738EE49B", "", "", "", "")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox("File Saved", MsgBoxStyle.Information, "Success!")
        ///     ' sign a file using a certificate file obtained from a hardware key
        ///     ddlret = DPLSignFile(ddlLib, "c:\input.pdf", "", "Signature1", "c:\output.pdf", "c:\certificate.pfx", "", "", "", "")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox("File Saved", MsgBoxStyle.Information, "Success!")
        ///   </code>
        /// </example>
        public static int SignFile(int InstanceID, string InputFileName, string OpenPassword, string SignatureFieldName, string OutputFileName, string PFXFileName, string PFXPassword, string Reason, string Location, string ContactInfo) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLSignFile32(InstanceID, InputFileName, OpenPassword, SignatureFieldName, OutputFileName, PFXFileName, PFXPassword, Reason, Location, ContactInfo));
            return (LorvaraPDF.DPLSignFile64(InstanceID, InputFileName, OpenPassword, SignatureFieldName, OutputFileName, PFXFileName, PFXPassword, Reason, Location, ContactInfo));
        }


        /// <summary>
        /// DPLSignFile signs the input file and saves the result to a new file.
        /// </summary>
        /// <param name="InputFileName">the filename of the input file to sign or input buffer to sign (must already exist).</param>
        /// <param name="OpenPassword">the user open password</param>
        /// <param name="SignatureFieldName">the name of the signature field (or input if using DPLSignFile).</param>
        /// <param name="OutputFileName">the filename of the output file with the digital signature, or the buffer containing the output.</param>
        /// <param name="PFXFileName">The pfx file (filename or buffer) can be set here (or certificate password if using DPLSignFile).</param>
        /// <param name="PFXPassword">The pfx file (filename or buffer) can be set here (or certificate password if using DPLSignFile).</param>
        /// <param name="Reason">the reason for signing the document.</param>
        /// <param name="Location">the location the document was signed.</param>
        /// <param name="ContactInfo">the signer's email address.</param>
        /// <returns>0 = failure or 1 = success.</returns>
        /// <example> In Visual Basic:
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long.
        ///     ' DPLSignFile redirected to VB function call:
        ///     Private Declare Function DPLSignFile Lib "dpl32" (ByVal InstanceId As Long, ByVal InputFileName As String, ByVal OpenPassword As String, ByVal SignatureFieldName As String, ByVal OutputFileName As String, ByVal CertHash As String, ByVal PFXPassword As String, ByVal Reason As String, ByVal Location As String, ByVal ContactInfo As String) As Long
        ///     ' sign a file to certificate obtained from the certificate store (loaded to computer)
        ///     ddlret = DPLSignFile(ddlLib, "c:\input.pdf", "", "Signature1", "c:\output.pdf", "", "0213435BB806FD8796B693A853E1EE38738EE49B", "", "", "", "")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox "File Saved", vbExclamation, "Success!"
        ///     ' sign a file using a certificate file obtained from a hardware key
        ///     ddlret = DPLSignFile(ddlLib, "c:\input.pdf", "", "Signature1", "c:\output.pdf", "c:\certificate.pfx", "", "", "", "")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox "File Saved", vbExclamation, "Success!"
        ///   </code>
        /// <para> in Visual Basic 2005/2008 :</para>
        ///   <code>
        ///     ' for example: dim ddlLib As Long and dim ddllret As Long
        ///     Public Declare Function DPLSignFile Lib "dpl32" (ByVal InstanceId As Long, <MarshalAs(UnmanagedType.LPWStr)> ByVal InputFileName As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal OpenPassword As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal SignatureFieldName As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal OutputFileName As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal CertHash As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal PFXPassword As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal Reason As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal Location As String, <MarshalAs(UnmanagedType.LPWStr)> ByVal ContactInfo As String) As Long
        ///     ' sign a file to certificate obtained from the certificate store (loaded to computer)
        ///     ddlret = DPLSignFile(ddlLib, "c:\input.pdf", "", "Signature1", "c:\output.pdf", "", "0213435BB806FD8796B693A853E1EE38738EE49B", "", "", "", "")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox("File Saved", MsgBoxStyle.Information, "Success!")
        ///     ' sign a file using a certificate file obtained from a hardware key
        ///     ddlret = DPLSignFile(ddlLib, "c:\input.pdf", "", "Signature1", "c:\output.pdf", "c:\certificate.pfx", "", "", "", "")
        ///     ' test if ddlret returns 1 eg successfull
        ///     If ddlret = 1 Then MsgBox("File Saved", MsgBoxStyle.Information, "Success!")
        ///   </code>
        /// </example>
        public int SignFile(string InputFileName, string OpenPassword, string SignatureFieldName, string OutputFileName, string PFXFileName, string PFXPassword, string Reason, string Location, string ContactInfo) {
            return SignFile(InstanceID, InputFileName, OpenPassword, SignatureFieldName, OutputFileName, PFXFileName, PFXPassword, Reason, Location, ContactInfo);
        }



        /// <summary>
        /// Signs a file with a certificate taken from the store by its hash, using the step-by-step
        /// sign process rather than DPLSignFile. The steps follow the order in the example under
        /// SetSignProcessField: create the process, set the keyset, set the certificate, set the
        /// field, end to file, then read the result. The trailing int parameter keeps this overload
        /// apart from the nine-string SignFile. Left at its default, the keyset is
        /// CRYPT_USER_KEYSET (1).
        /// </summary>
        public int SignFile(string InputFileName, string OpenPassword, string SignatureFieldName, string OutputFileName, string CertHash, int KeysetID = CRYPT_USER_KEYSET) {
            // A sign process ID of 0 is taken as "no process created", and this method then
            // reports 0 to its caller.
            var signProcessId = this.NewSignProcessFromFile(InputFileName, OpenPassword);
            // Returning here, before the try block, means ReleaseSignProcess is never called with
            // 0, because there is no process to release.
            if (signProcessId == 0) {
                return 0;
            }

            try {
                // The 1/0 results of the setup calls are not inspected one by one. The caller sees
                // only the final value from GetSignProcessResult.
                this.SetSignProcessKeyset(signProcessId, KeysetID);
                // Options is passed as 0. CertHash is handed on unchanged as a UTF-16 string.
                this.SetSignProcessCertFromStore(signProcessId, CertHash, 0);
                // The named field has to be an unsigned signature field in the input file.
                this.SetSignProcessField(signProcessId, SignatureFieldName);

                // The 1/0 returned by EndSignProcessToFile is not used. The value given to the
                // caller is read separately below, from the same process.
                this.EndSignProcessToFile(signProcessId, OutputFileName);

                // The return expression is evaluated before the finally block runs. The result is
                // therefore read while the sign process still exists, and only then is the process
                // released.
                return this.GetSignProcessResult(signProcessId);
            }
            finally {
                // Runs on every way out of the try block, including when a native call throws.
                // Each process created by this method is released exactly once.
                this.ReleaseSignProcess(signProcessId);
            }
        }


        /// <summary>
        /// Counts the last string result. It is kept separately from AnsiStringResultLength and,
        /// like it, must be read right after the call it belongs to.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLStringResultLength", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLStringResultLength32(int InstanceID);

        [DllImport(DPL64, EntryPoint = "DPLStringResultLength", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLStringResultLength64(int InstanceID);

        /// <summary>
        /// DPLStringResultLength returns the length of the last string result returned by one
        /// of the DPLLibrary function calls.
        /// </summary>
        /// <returns>The length of the last returned Unicode string</returns>
        public static int StringResultLength(int InstanceID) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLStringResultLength32(InstanceID));
            return (LorvaraPDF.DPLStringResultLength64(InstanceID));
        }

        /// <summary>
        /// DPLStringResultLength returns the length of the last string result returned by one
        /// of the DPLLibrary function calls.
        /// </summary>
        /// <returns>The length of the last returned Unicode string</returns>
        public int StringResultLength() {
            return StringResultLength(InstanceID);
        }


        /// <summary>
        /// Kern is 0 to disable and 1 to enable. SetKerning pairs take effect only while kerning is
        /// on.
        /// </summary>
        [DllImport(DPL32, EntryPoint = "DPLUseKerning", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLUseKerning32(int InstanceID, int Kern);

        [DllImport(DPL64, EntryPoint = "DPLUseKerning", CallingConvention = CallingConvention.StdCall)]
        private static extern int DPLUseKerning64(int InstanceID, int Kern);

        /// <summary>
        /// DPLUseKerning function to determine if the library will kern characters
        /// 				or not.  Kerning requires consideration of each letter set.
        /// </summary>
        /// <param name="Kern">0 if kerning is disabled, 1 if enabled.</param>
        /// <returns>1 if this kerning type is valid for the font type</returns>
        public static int UseKerning(int InstanceID, int Kern) {
            if (IntPtr.Size == 4) return (LorvaraPDF.DPLUseKerning32(InstanceID, Kern));
            return (LorvaraPDF.DPLUseKerning64(InstanceID, Kern));
        }

        /// <summary>
        /// DPLUseKerning function to determine if the library will kern characters
        /// 				or not.  Kerning requires consideration of each letter set.
        /// </summary>
        /// <param name="Kern">0 if kerning is disabled, 1 if enabled.</param>
        /// <returns>1 if this kerning type is valid for the font type</returns>
        public int UseKerning(int Kern) {
            return UseKerning(InstanceID, Kern);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// The disposing flag is not consulted. The only resource held is the native instance named
        /// by InstanceID, and it has to be released the same way from Dispose and from the
        /// finalizer.
        /// </summary>
        private void Dispose(bool disposing) {
            // InstanceID is 0 in two cases: after this method has released the instance, and when
            // the constructor never assigned it because CreateLibrary threw. In both cases there
            // is nothing to release, so a second Dispose, or the finalizer after Dispose, does
            // nothing.
            if (InstanceID != 0) {
                ReleaseLibrary(InstanceID);
                // Clearing the field makes the release happen at most once per object. Instance
                // methods called after this pass 0 as the instance ID to the native library.
                InstanceID = 0;
            }
        }

        #endregion
    }
}
