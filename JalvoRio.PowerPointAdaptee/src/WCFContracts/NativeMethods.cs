/*
 * Reads the current user's Internet Explorer proxy settings through WinHTTP and copies them into
 * managed strings. GetSystemProxyConfig fills a sequential-layout native struct through P/Invoke.
 * It then passes each string pointer through take, which copies the UTF-16 text and frees the
 * native memory, so each pointer is freed once. The returned struct exposes the PAC URL and proxy
 * URL for reading, with checks for whether each was set.
 */
using System;
using System.Runtime.InteropServices;

namespace JalvoRio.WCFContracts
{
    public static class NativeMethods
    {
        /// <summary>
        /// Field order must match the native structure, so members are not reordered. WinHTTP
        /// allocates the strings with GlobalAlloc, and the caller frees them with GlobalFree.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeIeProxyConfig
        {
            /// <summary>
            /// A bool field marshals by default as a 4-byte Win32 BOOL, which matches the native
            /// field's size.
            /// </summary>
            public bool fAutoDetect;
            public IntPtr lpszAutoConfigUrl;
            public IntPtr lpszProxy;
            public IntPtr lpszProxyBypass;
        }

        /// <summary>
        /// The current user's proxy settings, copied out of the native structure.
        /// </summary>
        public struct WinHttpCurrentUserIeProxyConfig
        {
            /// <summary>
            /// Setters are public for the object initializer in GetSystemProxyConfig, and the
            /// getters are private, so outside code reads values only through PacUrl and ProxyUrl.
            /// </summary>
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
            /// Null here means the native pointer was zero, while an empty string still counts as
            /// present.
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
        private static extern bool WinHttpGetIEProxyConfigForCurrentUser(ref NativeIeProxyConfig pProxyConfig);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>Copies a native string, or null for none, and frees it.</summary>
        private static string take(IntPtr text)
        {
            if (text == IntPtr.Zero)
            {
                return null;
            }
            // The string is copied before GlobalFree, because the pointer is no longer valid once
            // the memory is freed.
            string copy = Marshal.PtrToStringUni(text);
            GlobalFree(text);
            return copy;
        }

        public static WinHttpCurrentUserIeProxyConfig GetSystemProxyConfig()
        {
            NativeIeProxyConfig native = default(NativeIeProxyConfig);
            // The struct starts from default, so any pointer the call does not write stays zero
            // and take returns null for it.
            WinHttpGetIEProxyConfigForCurrentUser(ref native);

            return new WinHttpCurrentUserIeProxyConfig
            {
                fAutoDetect = native.fAutoDetect,
                lpszAutoConfigUrl = take(native.lpszAutoConfigUrl),
                lpszProxy = take(native.lpszProxy),
                lpszProxyBypass = take(native.lpszProxyBypass)
            };
        }
    }
}
