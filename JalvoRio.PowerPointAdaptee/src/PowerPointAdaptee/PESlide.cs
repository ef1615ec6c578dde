using System;
using System.Collections.Generic;
using System.Drawing;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// A slide as the browser sees it during a show: its activities, in the order of its notes.
    /// </summary>
    public class PESlide
    {
        public List<PEPoll> Polls { get; } = new List<PEPoll>();
    }

    /// <summary>
    /// An activity on a slide, with the bounds of its placeholder picture in pixels.
    /// </summary>
    public class PEPoll
    {
        public Uri Url { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }
        public RectangleF Bounds { get; set; }
    }
}
