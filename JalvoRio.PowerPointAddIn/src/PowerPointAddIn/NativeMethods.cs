using System;
using System.Drawing;
using System.Runtime.InteropServices;
using JalvoRio.ErrorHandling;
using System.Text;

namespace JalvoRio.PowerPointAddIn
{
    /// <summary>
    /// Win32 and OLE interop declarations for pictures, installer queries, message filtering and
    /// screen metrics.
    /// </summary>
    class NativeMethods
    {
        //see:http://msdn.microsoft.com/library/default.asp?url=/library/en-us/gdi/bitmaps_6c29.asp
        public const short PICTURE_TYPE_BITMAP = 1;

        //see:http://msdn.microsoft.com/library/default.asp?url=/library/en-us/gdi/devcons_61qa.asp
        public enum DeviceCap
        {
            /// <summary>
            /// Device driver version
            /// </summary>
            DRIVERVERSION = 0,
            /// <summary>
            /// Device classification
            /// </summary>
            TECHNOLOGY = 2,
            /// <summary>
            /// Horizontal size in millimeters
            /// </summary>
            HORZSIZE = 4,
            /// <summary>
            /// Vertical size in millimeters
            /// </summary>
            VERTSIZE = 6,
            /// <summary>
            /// Horizontal width in pixels
            /// </summary>
            HORZRES = 8,
            /// <summary>
            /// Vertical height in pixels
            /// </summary>
            VERTRES = 10,
            /// <summary>
            /// Number of bits per pixel
            /// </summary>
            BITSPIXEL = 12,
            /// <summary>
            /// Number of planes
            /// </summary>
            PLANES = 14,
            /// <summary>
            /// Number of brushes the device has
            /// </summary>
            NUMBRUSHES = 16,
            /// <summary>
            /// Number of pens the device has
            /// </summary>
            NUMPENS = 18,
            /// <summary>
            /// Number of markers the device has
            /// </summary>
            NUMMARKERS = 20,
            /// <summary>
            /// Number of fonts the device has
            /// </summary>
            NUMFONTS = 22,
            /// <summary>
            /// Number of colors the device supports
            /// </summary>
            NUMCOLORS = 24,
            /// <summary>
            /// Size required for device descriptor
            /// </summary>
            PDEVICESIZE = 26,
            /// <summary>
            /// Curve capabilities
            /// </summary>
            CURVECAPS = 28,
            /// <summary>
            /// Line capabilities
            /// </summary>
            LINECAPS = 30,
            /// <summary>
            /// Polygonal capabilities
            /// </summary>
            POLYGONALCAPS = 32,
            /// <summary>
            /// Text capabilities
            /// </summary>
            TEXTCAPS = 34,
            /// <summary>
            /// Clipping capabilities
            /// </summary>
            CLIPCAPS = 36,
            /// <summary>
            /// Bitblt capabilities
            /// </summary>
            RASTERCAPS = 38,
            /// <summary>
            /// Length of the X leg
            /// </summary>
            ASPECTX = 40,
            /// <summary>
            /// Length of the Y leg
            /// </summary>
            ASPECTY = 42,
            /// <summary>
            /// Length of the hypotenuse
            /// </summary>
            ASPECTXY = 44,
            /// <summary>
            /// Shading and Blending caps
            /// </summary>
            SHADEBLENDCAPS = 45,

            /// <summary>
            /// Logical pixels/inch in X
            /// </summary>
            LOGPIXELSX = 88,
            /// <summary>
            /// Logical pixels/inch in Y
            /// </summary>
            LOGPIXELSY = 90,

            /// <summary>
            /// Number of entries in physical palette
            /// </summary>
            SIZEPALETTE = 104,
            /// <summary>
            /// Number of reserved entries in palette
            /// </summary>
            NUMRESERVED = 106,
            /// <summary>
            /// Actual color resolution
            /// </summary>
            COLORRES = 108,



            // Printing related DeviceCaps. These replace the appropriate Escapes

            /// <summary>
            /// Physical Width in device units
            /// </summary>
            PHYSICALWIDTH = 110,
            /// <summary>
            /// Physical Height in device units
            /// </summary>
            PHYSICALHEIGHT = 111,
            /// <summary>
            /// Physical Printable Area x margin
            /// </summary>
            PHYSICALOFFSETX = 112,
            /// <summary>
            /// Physical Printable Area y margin
            /// </summary>
            PHYSICALOFFSETY = 113,
            /// <summary>
            /// Scaling factor x
            /// </summary>
            SCALINGFACTORX = 114,
            /// <summary>
            /// Scaling factor y
            /// </summary>
            SCALINGFACTORY = 115,

            /// <summary>
            /// Current vertical refresh rate of the display device (for displays only) in Hz
            /// </summary>
            VREFRESH = 116,
            /// <summary>
            /// Vertical height of entire desktop in pixels
            /// </summary>
            DESKTOPVERTRES = 117,
            /// <summary>
            /// Horizontal width of entire desktop in pixels
            /// </summary>
            DESKTOPHORZRES = 118,
            /// <summary>
            /// Preferred blt alignment
            /// </summary>
            BLTALIGNMENT = 119
        }

        /// <summary>
        /// With fOwn true, the created picture takes ownership of the bitmap handle in the
        /// descriptor and frees it when released.
        /// </summary>
        [DllImport("oleaut32.dll", EntryPoint = "OleCreatePictureIndirect", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int OleCreatePictureIndirect([In] PictDescBitmap pictdesc, ref Guid iid, bool fOwn,
            [Out, MarshalAs(UnmanagedType.Interface)]out Object ppVoid);

        /// <summary>
        /// Field order and sizes must match the native PICTDESC layout for a bitmap; reordering the
        /// fields breaks the marshalled struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class PictDescBitmap
        {
            /// <summary>
            /// If GetHbitmap fails, hBitmap stays zero and the error is only logged.
            /// </summary>
            internal PictDescBitmap(Bitmap bitmap)
            {
                try
                {
                    hBitmap = bitmap.GetHbitmap();
                }
                catch (Exception e)
                {
                    ErrorHandler.Instance.LogError(e);
                }
            }

            /// <summary>
            /// Native code reads this size to recognise the struct, so it must be the marshalled
            /// size of the whole class.
            /// </summary>
            internal int cbSizeOfStruct = Marshal.SizeOf(typeof(PictDescBitmap));
            internal int pictureType = PICTURE_TYPE_BITMAP;
            internal IntPtr hBitmap = IntPtr.Zero;
            internal IntPtr hPalette = IntPtr.Zero;
            /// <summary>
            /// Pads the struct to the size of the union member that native code expects.
            /// </summary>
            internal int unused = 0;
        }

        /// <summary>
        /// len goes in as the buffer capacity in characters and comes back as the value length.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiGetProductInfo(string product, string property,
                [Out] StringBuilder valueBuf, ref int len);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int MsiEnumProducts(int iProductIndex, System.Text.StringBuilder lpProductBuf);

        /// <summary>
        /// Passing null as the new filter removes the current filter; a zero return means success.
        /// </summary>
        [DllImport("Ole32.dll")]  
        public static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);

        [DllImport("user32.dll")]
        public static extern Boolean ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
    }
}
