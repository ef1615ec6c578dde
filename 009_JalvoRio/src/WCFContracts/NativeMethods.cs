using System.Runtime.InteropServices;

namespace JalvoRio.WCFContracts
{
    /// <summary>
    /// Declarations for reading the current user's proxy settings through WinHTTP.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Field order and Unicode strings must match the native structure, so members are not
        /// reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WinHttpCurrentUserIeProxyConfig
        {
            public bool fAutoDetect     { private get; set; }
            public string lpszAutoConfigUrl   { private get; set; }
            public string lpszProxy           { private get; set; }
            public string lpszProxyBypass     { private get; set; }

            public string PacUrl
            {
                get
                {
                    return lpszAutoConfigUrl;
                }
            }

            public string ProxyUrl
            {
                get
                {
                    return lpszProxy;
                }
            }

            /// <summary>
            /// Null means the setting has no automatic configuration script address.
            /// </summary>
            public bool HasPacUrl()
            {
                return PacUrl != null;
            }

            public bool HasProxyUrl()
            {
                return ProxyUrl != null;
            }
        }

        [DllImport("winhttp.dll", EntryPoint = "WinHttpGetIEProxyConfigForCurrentUser", SetLastError=true)]
        private static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref WinHttpCurrentUserIeProxyConfig pProxyConfig);

        /// <summary>
        /// The call's result is ignored; on failure the zero-initialised struct is returned, so
        /// both Has checks report false.
        /// </summary>
        public static WinHttpCurrentUserIeProxyConfig GetSystemProxyConfig()
        {
            WinHttpCurrentUserIeProxyConfig proxyConfig = default(WinHttpCurrentUserIeProxyConfig);
            WinHttpGetIEProxyConfigForCurrentUser(ref proxyConfig);

            return proxyConfig;
        }
    }
}
