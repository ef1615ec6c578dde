namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// The network proxy that the user set; the browser process gets it through its flags.
    /// </summary>
    public static class Proxy
    {
        public static string Host { get; private set; }
        public static int Port { get; private set; }
        public static string Username { get; private set; }
        public static string Password { get; private set; }

        /// <summary>True when the values differ from the ones kept before.</summary>
        public static bool Set(string host, int port, string username, string password)
        {
            bool changed = host != Host || port != Port || username != Username || password != Password;
            Host = host;
            Port = port;
            Username = username;
            Password = password;
            return changed;
        }

        /// <summary>The browser's proxy flags, each with a leading space; empty with no proxy host.</summary>
        public static string RemoteBrowserFlags()
        {
            if (string.IsNullOrEmpty(Host))
            {
                return "";
            }
            string server = Port > 0 ? $"{Host}:{Port}" : Host;
            string flags = $" --proxy-server=\"{server}\"";
            if (!string.IsNullOrEmpty(Username))
            {
                flags += $" --bririria-proxy-username=\"{Username}\" --bririria-proxy-password=\"{Password}\"";
            }
            return flags;
        }
    }
}
