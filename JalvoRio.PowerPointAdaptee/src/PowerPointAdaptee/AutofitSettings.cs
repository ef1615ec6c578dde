/*
 * Holds one autofit on/off flag as static state shared by all callers; it starts false until
 * something sets it.
 */
namespace JalvoRio.PowerPointAdaptee
{
    public static class AutofitSettings
    {
        public static bool AutofitEnabled { get; set; }
    }
}
