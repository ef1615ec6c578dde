/*
 * Supplies image bytes for a snapshot. It first tries to load a bitmap from the assembly's
 * resources and re-encode it as PNG. If that returns null or throws, it falls back to a fixed
 * inline byte array. Each read of the property repeats the resource lookup and builds a new array.
 */
using JalvoRio.PowerPointAdaptee;

internal static class Office365ImageData
{
    public static byte[] TransparentSnapshotPng
    {
        get
        {
            // Any exception from the resource lookup or encoding is swallowed, so reading this
            // property never fails for that reason and just moves on to the fallback.
            try
            {
                byte[] embeddedLogo = GetEmbeddedLogoBytes();
                if (embeddedLogo != null)
                {
                    return embeddedLogo;
                }
            }
            catch
            {
            }

            // A fresh array is allocated on every call, so a caller that changes its copy does not
            // affect later callers.
            return new byte[]
            {
                0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A,
                0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
                0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01,
                0x08, 0x06, 0x00, 0x00, 0x00, 0x1F, 0x15, 0xC4,
                0x89, 0x00, 0x00, 0x00, 0x0C, 0x49, 0x44, 0x41,
                0x54, 0x78, 0xDA, 0x63, 0x60, 0x00, 0x00, 0x00,
                0x02, 0x00, 0x01, 0x00, 0x01, 0x00, 0x06, 0x21,
                0x5F, 0x7C, 0x7E, 0x00, 0x00, 0x00, 0x00, 0x49,
                0x45, 0x4E, 0x44, 0x82, 0x60, 0x42, 0xAE
            };
        }
    }

    private static byte[] GetEmbeddedLogoBytes()
    {
        // The `as` cast yields null both when the resource is absent and when it is not a Bitmap,
        // and both cases are reported to the caller as null.
        var logoBitmap = JalvoRio.PowerPointAdaptee.Properties.Resources
            .ResourceManager.GetObject("artemis_placeholder_image", System.Globalization.CultureInfo.InvariantCulture) as System.Drawing.Bitmap;

        if (logoBitmap == null)
        {
            return null;
        }

        // The bitmap is disposed once it has been encoded, and the stream is released after its
        // contents are copied out by ToArray.
        using (logoBitmap)
        using (var memoryStream = new System.IO.MemoryStream())
        {
            // The image is always re-encoded as PNG, whatever format the resource was stored in.
            logoBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
            return memoryStream.ToArray();
        }
    }
}
