namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// Position and size of the embedded add-in on its slide, in EMUs.
    /// </summary>
    public class ArtemisAddInBounds
    {
        public long X { get; set; }
        public long Y { get; set; }
        public long Width { get; set; }
        public long Height { get; set; }
    }
}
