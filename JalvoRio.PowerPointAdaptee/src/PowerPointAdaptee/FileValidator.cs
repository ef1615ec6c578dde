/*
 * Checks two files on disk against fixed SHA-256 hex digests. IsAsarValid and IsUpdateExeValid
 * pass a path, a stored digest and a short label to IsFileHashIdentical, which hashes the file and
 * compares; the label forms the error keys "win_<label>_modified" and "win_<label>_corrupted". On
 * Windows versions below 10 the hash comes from running certutil and parsing its output in
 * calculateHashForFile; otherwise it is computed in process from a file stream. Failures end in
 * false rather than an exception reaching the caller.
 */
using System;
using System.Security.Cryptography;
using System.IO;

using JalvoRio.ErrorHandling;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace JalvoRio.PowerPointAdaptee
{
    public static class FileValidator
    {
        private static string knownGoodAsarHash = "30876cec69196ae2ee49199168acee667c21e2db57facee63497f4cac11d07a4";
        private static string knownGoodUpdateHash = "9f8199131cd69eb13c4c2654540617c28e477030e5dcc02c6b2d34224eb0275a";

        private static string calculateHashForFile(string filePath)
        {
            // The path is wrapped in double quotes in the certutil arguments, so a path containing
            // a quote is refused and "" returned, which callers treat as a failed hash.
            if (filePath != null && filePath.IndexOf('"') >= 0) return "";

            // Matches a line that is exactly 64 hex digits or 32 hex pairs each optionally
            // followed by a space, covering compact and spaced output; header and status lines do
            // not match and are ignored.
            Regex checksumRx = new Regex(@"^(?:[0-9a-fA-F]{64}|(?:[0-9a-fA-F]{2} ?){32})$");

            ProcessStartInfo info = new ProcessStartInfo();
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.FileName = "certutil";
            info.Arguments += "-hashfile \"" + filePath + "\" SHA256";

            bool errorHit = false;
            bool exceptionHit = false;
            string errorString = "";
            string currentSha256Checksum = "";

            // Runs once per line of redirected output and writes into the captured locals; if
            // several lines match, the last one wins.
            DataReceivedEventHandler sha256Handler = (sender, args) =>
            {
                if (args.Data == null) return;

                MatchCollection matches = checksumRx.Matches(args.Data);

                Trace.TraceInformation(args.Data);

                if (matches.Count > 0)
                {
                    // Spaced output such as "ab cd ef ..." becomes "abcdef..." before it is
                    // stored.
                    string checksum = args.Data.Replace(" ", "");
                    Trace.TraceInformation("$" + filePath + " SHA256 checksum: " + checksum);
                    currentSha256Checksum = checksum;
                }
            };
            // Any non-null line on standard error marks the run as failed, even if a checksum line
            // was also seen.
            DataReceivedEventHandler errorHandler = (sender, args) =>
            {
                if (args.Data == null) return;
                errorString = args.Data;
                errorHit = true;
            };

            using (Process process = new Process())
            {
                process.OutputDataReceived += sha256Handler;
                process.ErrorDataReceived += errorHandler;
                process.StartInfo = info;

                try
                {
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // The parameterless WaitForExit also waits for the asynchronous output
                    // handlers to finish, so the captured flags and checksum are final when read
                    // below.
                    process.WaitForExit();
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                    e.ToString();
                    exceptionHit = true;
                }
                finally
                {
                    // Runs whether or not Start threw, detaching both handlers before the process
                    // object is disposed.
                    process.OutputDataReceived -= sha256Handler;
                    process.ErrorDataReceived -= errorHandler;
                }
            }

            // An exception, any error output or no matching line all collapse to "".
            if (exceptionHit) return "";
            if (errorHit) return "";
            if (string.IsNullOrEmpty(currentSha256Checksum)) return "";

            return currentSha256Checksum;
        }


        // Also available in C# the following command line command can be used to compute the sha256 hash:
        // certutil -hashfile  <FileNameFullPath> SHA256 | find /i /v "hash"

        private static bool IsFileHashIdentical(string filePath, string knownGoodHash, string fileName)
        {
            // A null or empty known digest fails before the file is touched.
            if (string.IsNullOrEmpty(knownGoodHash)) return false;
            try
            {
                string fileHash = "";
                // Major version below 10 selects the certutil route; 10 and above hash in process.
                if (Environment.OSVersion.Version.Major < 10)
                {
                    // Pulling the entire asar file into memory hits a bug on Windows 7 0x800700D4
                    // Use the Command line Cert Utils
                    Trace.TraceInformation("Windows 7 detected, using CertUtil");
                    fileHash = calculateHashForFile(filePath);
                    // Invalid hash if thats not what is returned.
                    if (string.IsNullOrEmpty(fileHash)) return false;
                }
                else
                {
                    // Otherwise use the more efficient stream hashing process. 
                    using (SHA256 sha256 = SHA256.Create())
                    using (FileStream fileStream = File.OpenRead(filePath))
                        fileHash = BitConverter.ToString(sha256.ComputeHash(fileStream)).Replace("-", "").ToLowerInvariant();
                }

                Trace.TraceInformation($"\r\nValidating \"{filePath}\"\r\nComputed Hash: {fileHash}\r\nKnown Good Hash: {knownGoodHash}\r\n");
                bool success = String.Equals(fileHash, knownGoodHash, StringComparison.CurrentCulture);
                
                if (!success) {
                    // For the asar file this logs under "win_asar_modified"; the method still
                    // returns false normally.
                    ErrorHandler.Instance.LogError("win_" + fileName + "_modified", fileName + " hashes did not match. File likely modified.");
                }
                return success;
            }
            catch (Exception e)
            {
                // Exceptions such as a missing or unreadable file are reported under
                // "win_<label>_corrupted" and treated as a failed check.
                ErrorHandler.Instance.HandleException(e, "win_" + fileName +  "_corrupted");
                return false;
            }
        }

        /// <summary>
        /// Takes a full path; the label "asar" selects the matching error keys.
        /// </summary>
        public static bool IsAsarValid(string asarPath)
        {
            Trace.TraceInformation("Validating Asar");
            return IsFileHashIdentical(asarPath, FileValidator.knownGoodAsarHash, "asar");
        }

        public static bool IsUpdateExeValid(string updatePath)
        {
            Trace.TraceInformation("Validating update exe");
            return IsFileHashIdentical(updatePath, FileValidator.knownGoodUpdateHash, "update");
        }
    }
}
