namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// The same fractions for 16:9 slides. RATIO_NUMBER approximates 16/9 (1.778).
    /// </summary>
    internal class Blue16x9AspectRatios : IUpperLeftCornerAspectRatios
    {
        public const float RATIO_NUMBER = 1.778f;

        public double UpperLeftX { get; set; }
        public double UpperLeftY { get; set; }

        public double UpperRightX { get; set; }
        public double UpperRightY { get; set; }

        public double LowerLeftX { get; set; }
        public double LowerLeftY { get; set; } 

   
        public Blue16x9AspectRatios()
        {
            this.UpperLeftY = 0.08378378378378;
            this.UpperLeftX = 0.0426116838488;

            this.UpperRightY = 0.08378378378378;  // same as LightBlue
            this.UpperRightX = 0.09278350515464;

            // Twice UpperRightY is 0.16757, leaving a gap of 0.0027.
            this.LowerLeftY = 0.17027027027027; // (medium height + (height and space between light and medium )  / height
            this.LowerLeftX = 0.0426116838488;


        }

    }

}
