namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// Six shape-relative fractions: the X and Y of the upper-left, upper-right and lower-left
    /// points sampled on a placeholder picture.
    /// </summary>
    internal interface IUpperLeftCornerAspectRatios
    {
        
        double UpperLeftX { get; set; }
        double UpperLeftY { get; set; }
        
        double UpperRightX { get; set; }
        double UpperRightY { get; set; }
        
        double LowerLeftX { get; set; }
        double LowerLeftY { get; set; }
                
    }
    
}
