using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PowerPointHost;

namespace JalvoRio.Tests
{
    /// <summary>
    /// Runs the start command: the PowerPoint stand-in with the add-in from the install folder,
    /// typing its commands and reading its output and the browser stand-in's.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        /// <summary>
        /// Three folders up from the test binaries.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
        /// <summary>
        /// Ends with "/" so file names can be appended directly, as in folder + "POWERPNT.exe".
        /// </summary>
        public static readonly string Install = Path.Combine(Root, "install") + "/";
        public static readonly string Actions = Path.Combine(Path.GetTempPath(), "bririria_browsers.actions");

        private readonly Process process = new Process();
        private readonly StringBuilder output = new StringBuilder();

        public HostSession(string installFolder = null)
        {
            File.Delete(Actions);
            string folder = installFolder ?? Install;
            process.StartInfo = new ProcessStartInfo("mono", $"\"{folder}POWERPNT.exe\" \"/bririria_path={folder}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The stub certutil folder is placed first on PATH so it is found before any other
            // certutil. The separator is the Unix ":".
            process.StartInfo.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs", "certutil") + ":" + Environment.GetEnvironmentVariable("PATH");
            // Makes Mono match paths without regard to case or backslashes.
            process.StartInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Both streams go into one buffer under a lock because the handlers run on other
            // threads. The end of each stream adds an empty line.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public void Send(string command) => process.StandardInput.WriteLine(command);

        /// <summary>Gives the browser stand-in an action to send, once it has started.</summary>
        public void Browser(string action)
        {
            // Waits only for the first start, so after a restart an action may reach the browser
            // before it is running again.
            WaitFor(@"\[browser\] started");
            File.AppendAllText(Actions, action + "\n");
        }

        /// <summary>Waits until the output holds the pattern that many times; returns the last match.</summary>
        public Match WaitFor(string pattern, int count = 1, int seconds = 30)
        {
            // The pattern is a regex over all output since the session began, so earlier lines
            // count toward the total.
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                var matches = Regex.Matches(Output, pattern);
                if (matches.Count >= count)
                {
                    // count is one-based: count 2 returns the second match.
                    return matches[count - 1];
                }
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException($"No {pattern} (x{count}) in:\n{Output}");
                }
                Thread.Sleep(100);
            }
        }

        public int Count(string pattern) => Regex.Matches(Output, pattern).Count;

        /// <summary>Quits the host; true when it ended by itself.</summary>
        public bool Quit()
        {
            Send("quit");
            // Waits at most 30 s. Returns false if the host is still running after that.
            return process.WaitForExit(30000);
        }

        /// <summary>
        /// Quits the host, and waits for its browser to end: the plugin starts none while one of
        /// that name runs.
        /// </summary>
        public void Dispose()
        {
            // Quit is sent only to a running host, and the host is killed if it did not end within
            // 30 s.
            if (!process.HasExited && !Quit())
            {
                process.Kill();
            }
            // Gives the browser up to 100 × 100 ms = 10 s to end by itself, then kills it so the
            // next session can start one.
            for (int wait = 0; wait < 100 && Process.GetProcessesByName("bririria_browsers").Length > 0; wait++)
            {
                Thread.Sleep(100);
            }
            foreach (var browser in Process.GetProcessesByName("bririria_browsers"))
            {
                browser.Kill();
            }
        }

        /// <summary>A loopback port that nothing listens on now.</summary>
        public static int FreePort()
        {
            // Port 0 lets the OS choose a port. The port is free again after Stop, so another
            // process may take it before the caller binds it.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A copy of the install folder to change, as another machine's install.</summary>
        public static string CopyInstall(string name)
        {
            string copy = Path.Combine(Path.GetTempPath(), name) + "/";
            // File.Copy does not overwrite, so a copy left by an earlier run is removed first.
            if (Directory.Exists(copy)) Directory.Delete(copy, true);
            foreach (string file in Directory.GetFiles(Install, "*", SearchOption.AllDirectories))
            {
                // Relies on Install ending in "/" so that Substring gives the path relative to the
                // install folder.
                string target = copy + file.Substring(Install.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }

        /// <summary>Writes a deck: one slide a title, with the notes and the picture given for it.</summary>
        public static string Deck(string name, string[] titles, string[] notes = null, byte[][] pictures = null, bool final = false)
        {
            string path = Path.Combine(Path.GetTempPath(), name + ".pptx");
            File.Delete(path);
            // 960 × 540 points is a 16:9 slide.
            var pres = new HostPresentation(new HostApplication(), path) { SlideWidth = 960, SlideHeight = 540, Final = final };
            for (int i = 0; i < titles.Length; i++)
            {
                // Slide ids start at 256, the lowest id OpenXML allows.
                var slide = new HostSlide(pres, 256 + i);
                slide.ShapeList.List.Add(new HostShape(slide.ShapeList) { Name = "Title", Kind = MsoShapeType.msoPlaceholder, Placeholder = PpPlaceholderType.ppPlaceholderTitle, Text = titles[i], Width = 880, Height = 80 });
                // When notes or pictures are given, they need one entry for each title; a null
                // entry means none.
                slide.Notes = notes?[i] ?? "";
                if (pictures?[i] != null)
                {
                    slide.ShapeList.List.Add(new HostShape(slide.ShapeList) { Name = "Picture", Kind = MsoShapeType.msoPicture, Image = pictures[i], Left = 96, Top = 108, Width = 480, Height = 270 });
                }
                pres.SlideList.Add(slide);
            }
            PptxFile.Write(pres, path);
            return path;
        }

        public static byte[] Png(int width, int height, Action<System.Drawing.Graphics> draw)
        {
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    draw(graphics);
                }
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
