namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// Slide-relative fractions for 4:3 slides. RATIO_NUMBER approximates 4/3, the width-to-height
    /// ratio, and picks this set over the widescreen one.
    /// </summary>
    internal class Blue4x3AspectRatios : IUpperLeftCornerAspectRatios
    {
        // this is used when there is significant difference between the values returned for a type
        // this is necessary since slide hight and width can be in several formats, eg 540 x 960, 959.5 x 539.7

        public const float RATIO_NUMBER = 1.333f;

        public double UpperLeftX { get; set; }
        public double UpperLeftY { get; set; }

        public double UpperRightX { get; set; }
        public double UpperRightY { get; set; }

        public double LowerLeftX { get; set; }
        public double LowerLeftY { get; set; }

        public Blue4x3AspectRatios()
        {
            this.UpperLeftX = 0.05849889624724;
            this.UpperLeftY = 0.07957957957958;

            this.UpperRightX = 0.12582781456954;
            this.UpperRightY = 0.07957957957958; // same as LightBlue

            this.LowerLeftX = 0.05849889624724;
            // Twice UpperRightY is 0.15916, so the gap between light and medium adds 0.00751.
            this.LowerLeftY = 0.16666666666667; //( medium height + (height and space between light and medium )  / height

        }

        

    }
}
