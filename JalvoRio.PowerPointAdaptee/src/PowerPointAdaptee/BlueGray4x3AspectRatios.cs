namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// The blue-gray placeholder picture has the blue one's layout, so its points are sampled at
    /// the same fractions.
    /// </summary>
    internal class BlueGray4x3AspectRatios : Blue4x3AspectRatios
    {
    }
}
