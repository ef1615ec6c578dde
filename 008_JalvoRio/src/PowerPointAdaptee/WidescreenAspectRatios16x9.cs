namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// The same fractions for 16:9 slides. RATIO_NUMBER approximates 16/9 (1.778).
    /// </summary>
    internal class WidescreenAspectRatios16x9 : IAspectRatio
    {
        public const float RATIO_NUMBER = 1.778f;

        public double LightBlueX { get; set; }
        public double LightBlueY { get; set; }

        public double MediumBlueX { get; set; }
        public double MediumBlueY { get; set; }

        public double DarkBlueX { get; set; }
        public double DarkBlueY { get; set; } 

   
        public WidescreenAspectRatios16x9()
        {
            this.LightBlueY = 0.08378378378378;
            this.LightBlueX = 0.0426116838488;

            this.MediumBlueY = 0.08378378378378;  // same as LightBlue
            this.MediumBlueX = 0.09278350515464;

            // Twice MediumBlueY is 0.16757, leaving a gap of 0.0027.
            this.DarkBlueY = 0.17027027027027; // (medium height + (height and space between light and medium )  / height
            this.DarkBlueX = 0.0426116838488;


        }

    }

}
