using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace JalvoRio.SharedUtilities
{
    public static class LogUtilities
    {
        /// <summary>
        /// Wildcard pattern for GetFiles and GetDirectories: it matches names that start with
        /// BririRia.
        /// </summary>
        public const String AppLogFileKey = "BririRia*";
        public const string InstallLogDir = @"C:\ProgramData\Microsoft Corporation";
        private static string appLogDir = Path.GetTempPath();
        /// <summary>
        /// The List.Contains comparison is case-sensitive, so ".LOG" is not matched.
        /// </summary>
        private static List<String> whiteListExtensions = new List<string> { ".txt", ".log", ".dmp", ".dat" };

        private static bool InWhiteList(string name)
        {
            return whiteListExtensions.Contains(Path.GetExtension(name));
        }

        /// <summary>
        /// Lazy iterator: the directories are read again on each enumeration. Top-level files in
        /// the temp folder are filtered by extension. BririRia directories and files under the
        /// install folder are returned without the filter, and the install folder is searched
        /// recursively.
        /// </summary>
        public static IEnumerable<string> ExistingLogFiles
        {
            get
            {
                // Files Start with BririRia
                foreach (string file in Directory.GetFiles(appLogDir, AppLogFileKey, SearchOption.TopDirectoryOnly))
                {
                    if (InWhiteList(file))
                    {
                        yield return file;
                    }
                }

                // Folders Start with BririRia
                foreach (string subDir in Directory.GetDirectories(appLogDir, AppLogFileKey, SearchOption.TopDirectoryOnly))
                {
                    yield return subDir;
                }

                // ProgramData/Microsoft Corporation directory starts with BririRia
                if (Directory.Exists(InstallLogDir))
                {
                    foreach (string logFile in Directory.GetFiles(InstallLogDir, AppLogFileKey, SearchOption.AllDirectories))
                    {
                        yield return logFile;
                    }
                }
            }

        }

        /// <summary>
        /// Throws when the source is missing. CopyTo is called with overwrite false, so a file that
        /// already exists in the destination makes it throw.
        /// </summary>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        public static string CopyLogFile(string sourceFileAndDir, string destDir)
        {
            string destinationFile = "";
            try
            {
                // The "c-" prefix keeps the copy's name distinct from the source; BririRia.log
                // becomes c-BririRia.log in destDir.
                destinationFile = Path.Combine(destDir, "c-" + Path.GetFileName(sourceFileAndDir));
                if (Directory.Exists(sourceFileAndDir))
                {
                    Trace.TraceInformation("Found directory " + sourceFileAndDir);
                    DirectoryCopy(sourceFileAndDir, destinationFile, true);
                }
                else
                {
                    File.Copy(sourceFileAndDir, destinationFile, true);
                }
            }
            catch (Exception e)
            {
                // Returns null on any failure, so one locked or missing log does not stop
                // collection of the rest.
                Trace.TraceError($"Copy had an issue with {sourceFileAndDir} \n {e}");
                return null;
            }
            return destinationFile;
        }

        /// <summary>
        /// This will copy all log files from the Windows Local and ProgramData logs into a given temporary directory,
        /// zip all found logs up into a logs_to_send.zip file and open the temporary directory where logs are stored.
        /// </summary>
        /// <param name="tempDir">The tempDir where the log files should be copied to.</param>
        public static void MoveLogsAndOpenTempDirectory(string tempDir)
        {
            string zipFilePath = Path.Combine(tempDir, "logs_to_send.zip");
            var logDirsToProcess = new List<string>();

            // ZipArchiveMode.Create throws if the zip file already exists, so tempDir is expected
            // to be fresh.
            using (var zipArchive = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
            {
                foreach (string logFile in ExistingLogFiles)
                {
                    string copiedLogPath = CopyLogFile(logFile, tempDir);
                    if (!string.IsNullOrEmpty(copiedLogPath))
                    {
                        if (Directory.Exists(copiedLogPath))
                        {
                            // If it's a directory, zip its contents recursively
                            string folderName = Path.GetFileName(copiedLogPath);
                            AddDirectoryToZip(zipArchive, copiedLogPath, folderName);
                        }
                        else if (File.Exists(copiedLogPath))
                        {
                            // If it's a file, just add the file
                            string fileName = Path.GetFileName(copiedLogPath);
                            zipArchive.CreateEntryFromFile(copiedLogPath, fileName);
                        }
                    }

                    // The path is recorded even when it is null. The Exists checks during cleanup
                    // then skip it.
                    logDirsToProcess.Add(copiedLogPath);
                }
            }

            // Clean up temporary logs
            foreach (string logDirToProcess in logDirsToProcess)
            {
                if (Directory.Exists(logDirToProcess))
                {
                    Directory.Delete(logDirToProcess, true);
                }
                else if (File.Exists(logDirToProcess))
                {
                    File.Delete(logDirToProcess);
                }
            }
            // Starting a process on a directory path opens it in the Windows shell.
            Process.Start(tempDir);
        }

        /// <summary>
        /// Recursively adds all files in a source directory to the ZipArchive,
        /// prefixing entries with entryPrefix.
        /// </summary>
        private static void AddDirectoryToZip(ZipArchive archive, string sourceDir, string entryPrefix)
        {
            // Get all files
            string[] allFiles = Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories);

            foreach (string fullFilePath in allFiles)
            {
                // Compute the relative path from sourceDir
                string relativePath = fullFilePath.Substring(sourceDir.Length).TrimStart('\\', '/');

                // Build the final path inside the zip
                string entryName = Path.Combine(entryPrefix, relativePath);

                // Ensure forward slashes for Zip standard
                entryName = entryName.Replace('\\', '/');

                archive.CreateEntryFromFile(fullFilePath, entryName);
            }
        }

        public static string[] GetLogLines(string logFile)
        {
            try
            {
                // Avoiding opening and closing the temporary directory in browser for reading log files
                string tempDir = PathUtilities.GetTemporaryDirectory();
                try
                {
                    // The log name is resolved against the temp path, and a copy is read rather
                    // than the file itself.
                    var latestLogFile = CopyLogFile(Path.Combine(Path.GetTempPath(), logFile), tempDir);

                    if (!File.Exists(latestLogFile))
                    {
                        Trace.TraceError("Unable to include Electron error with Rollbar message. No logs not found at: " 
                            + latestLogFile);
                        return null;
                    }

                    return File.ReadAllLines(latestLogFile);
                }
                finally
                {
                    // The copy is only read here, so its folder goes once the lines are in.
                    Directory.Delete(tempDir, true);
                }
            } catch (IOException ex)
            {
                Trace.TraceError("GetLogLines " + ex.ToString());
                return null;
            }
        }

        public static void OpenTroubleshootHelpInBrowser(Uri hostUri, String errorCode)
        {
            String uri = "";
            try
            {
                // Closing Trace flushes its listeners before the log files are copied.
                Trace.Close();

                string tempDir = PathUtilities.GetTemporaryDirectory();

                MoveLogsAndOpenTempDirectory(tempDir);

                if (!string.IsNullOrEmpty(errorCode))
                {
                    // The trailing & lets the location parameter follow directly.
                    errorCode = "error_code=" + errorCode + "&";
                }

                // hostUri is concatenated as text, so it has to end with a slash for the path to
                // join correctly.
                uri = hostUri + "contact/application_troubleshoot?app=win_presenter&" + errorCode + "location=" + tempDir;
                Process.Start(uri);
            }
            catch (Exception e)
            {
                Trace.TraceError("System.Diagnostics.Process.Start exception. Url: " + uri + " Ex: " + e.ToString());
            }
        }

        public static string GetSurroundingContextOfLastOccurrenceInLines(string[] logLines, string[] stringsToCheckFor, int maxLineCheck = 300)
        {
            // Returns an empty string for null input or a zero line limit.
            if (logLines == null || stringsToCheckFor == null || maxLineCheck == 0) return "";

            var lastIndexContainingString = getLastIndexContainingStringAndStopAfter(logLines, stringsToCheckFor, maxLineCheck);

            if (lastIndexContainingString == -1) return "";

            string nLinesOfContext;
            // Takes about 22 lines around the match. For index 50 the slice covers lines 39
            // through 60, starting 11 lines before the match.
            getSurroundingLines(logLines, 22, lastIndexContainingString, out nLinesOfContext);

            return nLinesOfContext;
        }

        private static int getLastIndexContainingStringAndStopAfter(string[] logLines, string[] stringsToCheckFor, int maxLineCheck = 300)
        {
            if (logLines == null || stringsToCheckFor == null || maxLineCheck == 0) return -1;

            // Go through log lines backwards
            for (int i = logLines.Length - 1; i >= 0 && maxLineCheck > 0; maxLineCheck--, i--)
            {
                // Look for any of the strings in that line
                foreach (var containingString in stringsToCheckFor)
                {
                    if (logLines[i].Contains(containingString))
                    {
                        return i;
                    }
                }
            }

            // Did not check the log file, nothing found
            return -1;
        }

        private static void getSurroundingLines(string[] logLines, int surroundingLineCount, int index, out string surroundingLines)
        {
            Console.WriteLine("index: " + index);
            // The window is clamped at the start, so a match near the top gives a shorter slice;
            // index 3 covers lines 0 through 13.
            var firstIndex = Math.Max(0, index - (surroundingLineCount / 2));
            var length = Math.Min(logLines?.Length ?? 0, index + (surroundingLineCount / 2)) - firstIndex;

            var surroundingLineSlice = new string[length];

            Array.Copy(logLines, firstIndex, surroundingLineSlice, 0, length);

            surroundingLines = string.Join("\r\n", surroundingLineSlice);
        }

        public static string[] GetLastNLinesOfLog(string[] logLines, int numberOfLines)
        {
            string[] result = new string[numberOfLines];

            // When the log is short enough, the input array itself is returned rather than a copy.
            if (logLines == null || logLines.Length <= numberOfLines) return logLines;

            var start = logLines.Length - numberOfLines;

            for (var i = 0; i < numberOfLines; i++)
            {
                result[i] = logLines[start + i];
            }

            return result;
        }

        /**
         * Parses electron logs, returning the error context and the last n lines as a string.
         */
        public static string ParseElectronLogs(string[] electronLogLines)
        {
            if (electronLogLines == null)
            {
                return "";
            }

            String electronErrorContext = "";

            try
            {
                // The match nearest the end wins, and either term counts.
                electronErrorContext = GetSurroundingContextOfLastOccurrenceInLines(
                    electronLogLines, new string[] { "Unknown action", "exception" }, 300);

                if (string.IsNullOrEmpty(electronErrorContext))
                {
                    electronErrorContext = "Unable to gather error context.";
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(string.Format("Unable to retrieve electron error from logs. Exception: {0}", e));
            }

            var earlyLogs = "";
            var numberOfEarlyLinesToGrab = 20;

            try
            {
                earlyLogs = String.Join("\r\n", GetLastNLinesOfLog(electronLogLines, numberOfEarlyLinesToGrab)).Trim();
            }
            catch (Exception e)
            {
                Trace.TraceError(string.Format("Unable to retrieve last {0} error from logs. Exception: {1}", numberOfEarlyLinesToGrab, e));
            }

            // Always returns the formatted text, even when one or both parts failed and kept their
            // defaults.
            return String.Format("ErrorContext: {0}\n\nLast {1} Lines: {2}\n\n",
                electronErrorContext,
                numberOfEarlyLinesToGrab,
                earlyLogs);
        }
    }
}
