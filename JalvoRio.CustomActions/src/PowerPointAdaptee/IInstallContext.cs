using System.Collections.Specialized;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// The install parameters that Installation reads.
    /// </summary>
    public interface IInstallContext
    {
        StringDictionary Parameters { get; }
    }
}
