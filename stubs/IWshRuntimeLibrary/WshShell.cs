// Stand-in: the Windows Script Host shell (IWshRuntimeLibrary), with the members that
// Installation.CreateShortcut calls. A shortcut is saved as a small text file.
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public WshSpecialFolders SpecialFolders { get; } = new WshSpecialFolders();

        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut { FullName = pathLink };
        }
    }

    public class WshSpecialFolders
    {
        public object Item(ref object index)
        {
            var folder = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), (string)index, true);
            return Environment.GetFolderPath(folder);
        }
    }

    public interface IWshShortcut
    {
        string Description { get; set; }
        string Hotkey { get; set; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        void Save();
    }

    internal class WshShortcut : IWshShortcut
    {
        public string FullName { get; set; }
        public string Description { get; set; }
        public string Hotkey { get; set; }
        public string TargetPath { get; set; }
        public string Arguments { get; set; }

        public void Save()
        {
            File.WriteAllLines(FullName, new[]
            {
                "Description=" + Description,
                "Hotkey=" + Hotkey,
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments
            });
        }
    }
}
