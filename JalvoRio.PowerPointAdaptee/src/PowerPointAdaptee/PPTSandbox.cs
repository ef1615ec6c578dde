/*
 * Reads the slide currently shown in a PowerPoint slide show window, returning null if the window
 * or its view is null or the read throws.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;
using System.Diagnostics;

namespace JalvoRio.PowerPointAdaptee
{
    public class PPTSandbox
    {

        public static Microsoft.Office.Interop.PowerPoint.Slide currentSlide(Microsoft.Office.Interop.PowerPoint.SlideShowWindow wn)
        {
            try
            {
                // code that could cause unhandled crash
                return wn != null && wn.View != null ? wn.View.Slide : null;

            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }

            // Reached only after an exception was traced, so callers see null here too.
            return null;
        }
    }
}
