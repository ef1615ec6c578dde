namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// Six slide-relative fractions, one X and Y pair for each colour.
    /// </summary>
    internal interface IAspectRatio
    {
        
        double LightBlueX { get; set; }
        double LightBlueY { get; set; }
        
        double MediumBlueX { get; set; }
        double MediumBlueY { get; set; }
        
        double DarkBlueX { get; set; }
        double DarkBlueY { get; set; }
                
    }
    
}
