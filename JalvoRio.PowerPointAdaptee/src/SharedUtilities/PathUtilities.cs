namespace JalvoRio.SharedUtilities
{
    using System.IO;
    using System.Reflection;

    public static class PathUtilities
    {
        public static string BrowserProcessFriendlyName
        {
            get
            {
                return "bririria_browsers";
            }
        }

        public static string BrowserProcessName
        {
            get
            {
                return BrowserProcessFriendlyName + ".exe";
            }
        }

        public static string BrowserFolderName
        {
            get
            {
                return "bririria_browsers-win32-x64";
            }
        }

        public static string UpdateProcessName
        {
            get
            {
                return "Update.exe";
            }
        }

        public static string GetTemporaryDirectory()
        {
            // The random name keeps concurrent callers apart. Nothing here deletes the folder.
            string tempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempFolder);
            return tempFolder;
        }

        private static System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en-US");

        public static Assembly LoadResourceAssembly(string classNamespace, string assembly)
        {
            // Reads from this assembly's resources, not the caller's, under fixed en-US so the UI
            // language cannot change the bytes. A missing name yields null, which Assembly.Load
            // rejects.
            byte[] bundledAssemblyBytes = (byte[])new System.Resources.ResourceManager(classNamespace + ".Properties.Resources", Assembly.GetExecutingAssembly()).GetObject(assembly, culture);
            return Assembly.Load(bundledAssemblyBytes);
        }
    }
}
