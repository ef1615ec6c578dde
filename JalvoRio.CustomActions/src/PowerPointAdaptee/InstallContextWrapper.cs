/*
 * Adapts an installer InstallContext to IInstallContext, so setup helpers read installer
 * parameters through one property that a caller can also replace with its own dictionary.
 */
using System.Collections.Specialized;
using System.Configuration.Install;

namespace JalvoRio.PowerPointAdaptee
{
    public class InstallContextWrapper : IInstallContext
    {
        # region Constructors

        public InstallContextWrapper() { }
        
        public InstallContextWrapper(InstallContext context)
        {
            this.context = context;
        }

        # endregion

        # region Properties

        /// <summary>
        /// An assigned override dictionary wins; otherwise the wrapped context's parameters are
        /// returned. With neither, for example after the parameterless constructor, a new empty
        /// dictionary is returned on each read, so anything written to it is lost.
        /// </summary>
        public StringDictionary Parameters
        {
            get
            {
                if (parameterOverrides != null)
                {
                    return parameterOverrides;
                }
                else if (context == null)
                {
                    return new StringDictionary();
                }
                else
                {
                    return context.Parameters;
                }
            }
            set
            {
                parameterOverrides = value;
            }
        }

        # endregion

        # region Private

        private InstallContext context;
        private StringDictionary parameterOverrides;

        # endregion
    }
}
