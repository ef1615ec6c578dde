/*
 * Converts between GDI+ bitmaps and OLE IPictureDisp objects, the picture type that ribbon image
 * callbacks return. Both directions go through GDI bitmap handles, described on the way out by
 * NativeMethods.PictDescBitmap.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using stdole;
using JalvoRio.ErrorHandling;


namespace JalvoRio.PowerPointAddIn
{
    class OleConverter
    {
        /// <summary>
        /// Passes fOwn true, so the created picture owns the HBITMAP taken from GetHbitmap. Null
        /// input, a non-S_OK result or an exception all give null.
        /// </summary>
        public static IPictureDisp ImageToPictureDisp(Bitmap image)
        {
            if (image == null)
                return null;
            try
            {
                const int S_OK = 0;
                NativeMethods.PictDescBitmap pictdesc = new NativeMethods.PictDescBitmap(image);
                //create IPictureDisp object
                Object iPictDisp = null;
                Guid IID_IDispatch = typeof(IPictureDisp).GUID;
                if (NativeMethods.OleCreatePictureIndirect(pictdesc, ref IID_IDispatch, true, out iPictDisp) != S_OK)
                    return null;
                return (IPictureDisp)iPictDisp;
            }
            catch (Exception e)
            {
                ErrorHandler.Instance.LogError(e);
            }
            return null;
        }

        /// <summary>
        /// Converts only bitmap-type pictures, using their handle and palette; other types and null
        /// input give null.
        /// </summary>
        public static Image PictureDispToImage(IPictureDisp pictureDisp)
        {
            Image iImage = null;
            if (pictureDisp != null && pictureDisp.Type == NativeMethods.PICTURE_TYPE_BITMAP)
            {
                IntPtr hpal = new IntPtr(pictureDisp.hPal);
                iImage = Bitmap.FromHbitmap(new IntPtr(pictureDisp.Handle), hpal);
            }

            return iImage;
        }
    }
}
