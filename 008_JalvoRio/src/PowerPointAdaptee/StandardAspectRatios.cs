namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// Slide-relative fractions for 4:3 slides. RATIO_NUMBER approximates 4/3, the width-to-height
    /// ratio, and picks this set over the widescreen one.
    /// </summary>
    internal class StandardAspectRatios : IAspectRatio
    {
        // this is used when there is significant difference between the values returned for a type
        // this is necessary since slide hight and width can be in several formats, eg 540 x 960, 959.5 x 539.7

        public const float RATIO_NUMBER = 1.333f;

        public double LightBlueX { get; set; }
        public double LightBlueY { get; set; }

        public double MediumBlueX { get; set; }
        public double MediumBlueY { get; set; }

        public double DarkBlueX { get; set; }
        public double DarkBlueY { get; set; }

        public StandardAspectRatios()
        {
            this.LightBlueX = 0.05849889624724;
            this.LightBlueY = 0.07957957957958;

            this.MediumBlueX = 0.12582781456954;
            this.MediumBlueY = 0.07957957957958; // same as LightBlue

            this.DarkBlueX = 0.05849889624724;
            // Twice MediumBlueY is 0.15916, so the gap between light and medium adds 0.00751.
            this.DarkBlueY = 0.16666666666667; //( medium height + (height and space between light and medium )  / height

        }

        

    }
}
