using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace JalvoRio.Performance
{
    /// <summary>
    /// Every public method is marked Conditional("EDGE"), so callers' calls are compiled away
    /// unless that symbol is defined in the calling build.
    /// </summary>
    public static class PerfTimer
    {
        /// <summary>
        /// Every log and image shares this prefix, which lets the clean and merge steps find them
        /// with one wildcard.
        /// </summary>
        private const string partialName = "JalvoRio.PerfMarkers.";
        private static Dictionary<string, System.Diagnostics.Stopwatch> watches = new Dictionary<string, System.Diagnostics.Stopwatch>();
        /// <summary>
        /// A fixed culture keeps the time format and number parsing the same on every machine.
        /// </summary>
        private static CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");

        /// <summary>
        /// This removes every marker log in the temp folder, whichever fileName wrote it, but
        /// leaves the screenshots, which end in .jpg.
        /// </summary>
        [Conditional("EDGE")]
        public static void CleanPerfLogs()
        {
            DirectoryInfo dir = new DirectoryInfo(Path.GetTempPath());
            FileInfo[] info = dir.GetFiles(partialName + "*.txt");
            foreach (FileInfo f in info)
            {
                Trace.TraceInformation("Cleaning log \"{0}\"", f.FullName);
                File.Delete(f.FullName);
            }
        }

        [Conditional("EDGE")]
        public static void PerfMarker(string fileName, string markerText)
        {
            if (fileName == null || markerText == null)
            {
                // disabled
                return;
            }

            // The trace and the screenshot name show the time on a 12-hour clock with no AM/PM
            // and no date; the log keeps the ticks that the merge sorts by.
            var now = DateTime.Now;
            var dateNowString = now.ToString("hh.mm.ss.ffffff", culture);
            var log = Path.GetTempPath() + partialName + fileName;
            Trace.TraceInformation(dateNowString + ":" + fileName + ":" + markerText);
            File.AppendAllText(log + ".txt", now.Ticks.ToString(culture) + ":" + markerText + "\r\n");
            // Each marker saves a full screenshot of the primary screen, named after the log, the
            // marker text with spaces turned into dashes, and the time.
            printScreen(log + "." + markerText.Replace(' ', '-') + "." + dateNowString + ".jpg");
        }

        [Conditional("EDGE")]
        public static void PerfMarkerStart(string fileName, string markerText)
        {
            try
            {
                var watch = new System.Diagnostics.Stopwatch();//Create new stopwatch
                watch.Start();//starts stopwatch
                // Add throws on a duplicate key, so starting the same fileName and markerText
                // twice before a stop is logged as an error and the first stopwatch keeps running.
                watches.Add(fileName + markerText, watch);
            }
            catch (Exception e)
            {
                Trace.TraceError("Could not start " + markerText + " " + e.Message);
            }
        }

        [Conditional("EDGE")]
        public static void PerfMarkerStop(string fileName, string markerText)
        {
            try
            {
                var log = Path.GetTempPath() + partialName + fileName;
                System.Diagnostics.Stopwatch watch = null;
                string key = fileName + markerText;
                // If no start was recorded, watch stays null and Stop throws; the catch below logs
                // that as an error.
                watches.TryGetValue(key, out watch);
                watches.Remove(key);

                watch.Stop();//stop
                string elapsedTimeIn = String.Format("{0}(ms)", watch.Elapsed.TotalMilliseconds);//get stopwatch data
                File.AppendAllText(log + ".txt", DateTime.Now.Ticks.ToString(culture) + ":" + markerText + " " + elapsedTimeIn + "\r\n");
            }
            catch (Exception e)
            {
                Trace.TraceError("Could not stop " + markerText + " " + e.Message);
            }
        }

        private static FileInfo[] GetPerfMarkerFiles(string path, string pattern)
        {
            DirectoryInfo dir = new DirectoryInfo(path);
            return dir.GetFiles(pattern);
        }

        private static SortedDictionary<long, string> MergePerfMarkers(FileInfo[] files)
        {
            SortedDictionary<long, string> perfMarkerData = new SortedDictionary<long, string>();

            string line;

            int count = 0;
            foreach (FileInfo f in files)
            {
                string logPath = f.FullName;
                //don't include the all.txt
                if (!logPath.Contains("all.txt"))
                {
                    // The reader is closed even when a line fails to parse.
                    using (StreamReader file = new StreamReader(logPath))
                    while ((line = file.ReadLine()) != null)
                    {
                        Console.WriteLine(line);
                        String[] data = line.Split(':');
                        // The first colon-separated field is the marker's ticks.
                        long key = Convert.ToInt64(data[0], culture);

                        //Deal with clock instabilities.  Ensure that the key is unique, so sorting is reliable.
                        while (perfMarkerData.ContainsKey(key))
                            key++;

                        // Only the text between the first and second colon is kept, so a marker
                        // whose text contains a colon is cut short.
                        perfMarkerData.Add(key, data[1]);
                        count++;
                    }
                }
            }
            return perfMarkerData;
        }

        [Conditional("EDGE")]
        private static void OutputMarkerData(SortedDictionary<long, string> perfMarkerData, string subset)
        {
            List<long> keys = perfMarkerData.Keys.ToList();
            long first = keys.First();
            long last = keys.First();

            string filename = Path.GetTempPath() + partialName + subset + ".txt";
            foreach (long tick in keys)
            {
                // Both values are 100-nanosecond ticks, so dividing by TicksPerMillisecond gives
                // milliseconds: a gap of 25000 ticks shows as 2 ms, because integer division drops
                // the remainder.
                long totalTicks = (tick - first) / TimeSpan.TicksPerMillisecond;//ticks in ms
                long deltaTicks = (tick - last) / TimeSpan.TicksPerMillisecond;//ticks in ms
                String data = String.Format("{0} | Total: ({1,7}) |   Delta: ({2,7}) | {3}", tick, totalTicks, deltaTicks, perfMarkerData[tick]);
                File.AppendAllText(filename, data + "\r\n");
                Trace.TraceInformation(data);
                last = tick;
            }
        }

        [Conditional("EDGE")]
        public static void ParseMarkerData()
        {
            var perfMarkerData = MergePerfMarkers(GetPerfMarkerFiles(Path.GetTempPath(), partialName + "*.txt"));
            OutputMarkerData(perfMarkerData, "all");
        }

        private static void printScreen(string filename)
        {
            //Create a new bitmap.
            var bmpScreenshot = new Bitmap(Screen.PrimaryScreen.Bounds.Width,
                                           Screen.PrimaryScreen.Bounds.Height);

            // Create a graphics object from the bitmap.
            using (bmpScreenshot)
            using (var gfxScreenshot = Graphics.FromImage(bmpScreenshot))
            {
                // Take the screenshot from the upper left corner to the right bottom corner.
                gfxScreenshot.CopyFromScreen(0, 0, 0, 0,
                                            bmpScreenshot.Size,
                                            CopyPixelOperation.SourceCopy);

                // Save the screenshot to the specified path.
                bmpScreenshot.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }
    }
}
