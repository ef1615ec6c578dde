using System.IO;
using System.Linq;
using JalvoRio.Performance;
using Xunit;

namespace JalvoRio.Tests
{
    public class PerformanceTests
    {
        [Fact]
        public void MarkersAreLoggedMergedInTimeOrderAndCleaned()
        {
            string temp = Path.GetTempPath();
            // Cleaned first so that the merged file holds only this test's lines.
            PerfTimer.CleanPerfLogs();
            PerfTimer.PerfMarkerStart("Tests", "open");
            PerfTimer.PerfMarker("Tests", "first step");
            PerfTimer.PerfMarker("Other", "second step");
            PerfTimer.PerfMarkerStop("Tests", "open");

            // A marker also writes a .jpg whose name has the marker's spaces turned to dashes.
            Assert.NotEmpty(Directory.GetFiles(temp, "JalvoRio.PerfMarkers.Tests.first-step.*.jpg"));
            PerfTimer.ParseMarkerData();
            string[] merged = File.ReadAllLines(Path.Combine(temp, "JalvoRio.PerfMarkers.all.txt"));
            // The start writes no line, and the stop writes one line with the duration in ms. The
            // merged lines are in time order across categories.
            Assert.Equal(3, merged.Length);
            Assert.EndsWith("| first step", merged[0]);
            Assert.EndsWith("| second step", merged[1]);
            Assert.Matches(@"\| open [0-9.]+\(ms\)$", merged[2]);

            PerfTimer.CleanPerfLogs();
            Assert.Empty(Directory.GetFiles(temp, "JalvoRio.PerfMarkers.*.txt"));
            // CleanPerfLogs removes only the .txt files, so the .jpg files are deleted here.
            foreach (var jpg in Directory.GetFiles(temp, "JalvoRio.PerfMarkers.*.jpg")) File.Delete(jpg);
        }

        [Fact]
        public void StopWithoutStartIsTracedAndWritesNothing()
        {
            using (var trace = new TraceCapture())
            {
                PerfTimer.PerfMarkerStop("Unstarted", "never");
                Assert.Contains("Could not stop never", trace.Text);
            }
            // A failed stop creates no log file for its category.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "JalvoRio.PerfMarkers.Unstarted.txt")));
        }
    }
}
