/*
 * Checks a file against a fixed SHA-256 digest and returns true only when the computed hex string
 * equals it. IsAsarValid picks the method by OS major version: from 10 up it hashes the file in
 * process; below 10 it runs certutil through calculatedAsarHash and takes the digest from its
 * output lines. Problems are reported to ErrorHandler.Electron with distinct codes and returned as
 * false rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using JalvoRio.ErrorHandling;

namespace JalvoRio.PowerPointAdaptee
{
    public static class AsarValidator
    {
        /// <summary>
        /// The expected digest as 64 lowercase hex characters; if it is empty, IsAsarValid fails at
        /// once without reading the file.
        /// </summary>
        private static string knownGoodAsarHash = "bb75b974f2ec53e6baa3b95318c09e64991dbd35e02de46dc9661f5f81319bb2";

        /*
         * a wrapper used for windows versions 7 without CNG hash support
         */
        private static string calculatedAsarHash(string asarPath)
        {
            // Matches a whole line that is either 64 contiguous hex digits or 32 hex pairs, each
            // optionally followed by a space, so header and status lines from certutil are
            // ignored.
            var checksumRx = new Regex("^(?:[0-9a-fA-F]{64}|(?:[0-9a-fA-F]{2} ?){32})$");
            var startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.FileName = "certutil";
            // Arguments starts empty, so += simply sets it; the quotes keep paths containing
            // spaces as one argument.
            startInfo.Arguments += $"-hashfile \"{asarPath}\" SHA256";

            // These locals are captured by the handlers below, so values written on the
            // output-reading threads are read here after the process finishes.
            bool errorHit = false;
            bool exceptionHit = false;
            string errorString = "";
            string exceptionString = "";
            string currentSha256Checksum = "";

            // For each stdout of the process, set this behaviour
            DataReceivedEventHandler outputHandler = (sender, args2) =>
            {
                // A null line marks the end of the redirected stream.
                if (args2.Data == null)
                {
                    return;
                }
                // Get matches and log them.
                MatchCollection outputMatchCollection = checksumRx.Matches(args2.Data);
                Trace.TraceInformation(args2.Data);

                if (outputMatchCollection.Count > 0)
                {
                    // Strips spaces, so a spaced "ab cd ..." line becomes 64 contiguous
                    // characters; letter case stays as certutil printed it, and a later matching
                    // line would overwrite an earlier one.
                    string result = args2.Data.Replace(" ", "");
                    Trace.TraceInformation("app.asar SHA256 checksum: " + result);
                    currentSha256Checksum = result;
                }
            };

            // For each stderr output of the process, set this behavior
            DataReceivedEventHandler errorHandler = (sender, args2) =>
            {
                if (args2.Data == null)
                {
                    return;
                }
                // Only the last stderr line is kept, and any stderr line marks failure even if a
                // checksum was also captured.
                errorString = args2.Data;
                errorHit = true;
            };

            using (var proc = new Process())
            {
                proc.OutputDataReceived += outputHandler;
                proc.ErrorDataReceived += errorHandler;

                proc.StartInfo = startInfo;
                try
                {
                    proc.Start();
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();
                    // The parameterless WaitForExit also waits for the redirected streams to reach
                    // their end, so both handlers are done before the flags are read.
                    proc.WaitForExit();
                }
                catch (Exception e)
                {
                    // This will be raised if the process completely fails to start - permissions issues,
                    // file corruption, invalid executable format, and perhaps other conditions.
                    Trace.TraceError(e.ToString());
                    exceptionString = e.ToString();
                    exceptionHit = true;
                }
                finally
                {
                    // Handlers are detached before disposal whether or not Start succeeded.
                    proc.OutputDataReceived -= outputHandler;
                    proc.ErrorDataReceived -= errorHandler;
                }
            }

            // Failures are checked in order: launch exception, stderr output, then no matching
            // line; each returns "", which the caller treats as invalid.
            if(exceptionHit)
            {
                ErrorHandler.Electron.HandleError("win_asar_exception", "Exception hit during hash creation. " + exceptionString);
                return "";
            }

            if (errorHit)
            {
                ErrorHandler.Electron.HandleError("win_asar_error", "Error hit during hash creation. Additional information: " + errorString);
                return "";
            }

            if (String.IsNullOrEmpty(currentSha256Checksum))
            {
                ErrorHandler.Electron.HandleError("win_asar_checksum_empty", "Process finished, but no checksum was created.");
                return "";
            }
            return currentSha256Checksum;
        }

        public static bool IsAsarValid(string asarPath)
        {
            if (String.IsNullOrEmpty(knownGoodAsarHash))
            {
                ErrorHandler.Electron.HandleError("win_asar_invalid_build", "Invalid build. The ASAR SHA-256 Hash value was not included with this build.");
                return false;
            }

            try
            {
                string hash = "";
                // CNG isn't supported in Windows 7 without PowerShell 3.0, so we have to make sure we check the version first.
                if (Environment.OSVersion.Version.Major < 10)
                {
                    Trace.TraceInformation("Windows 7 detected, using CertUtil");

                    hash = calculatedAsarHash(asarPath);

                    if (String.IsNullOrEmpty(hash))
                    {
                        return false;
                    }
                }
                else
                {
                    using (var sha = SHA256.Create())
                    {
                        using (var stream = File.OpenRead(asarPath))
                        {
                            // BitConverter yields "AB-01-..."; removing dashes and lowercasing
                            // gives "ab01...", the same form as the stored digest.
                            hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                        }
                    }
                }
                Trace.TraceInformation(
                    "\r\nComputed Hash: " + hash + "\r\n" +
                    "Known Good Hash: " + knownGoodAsarHash + "\r\n");

                // The comparison is case-sensitive, so the certutil result must match the stored
                // digest's letter case exactly.
                bool hashesMatch = String.Equals(hash, knownGoodAsarHash, StringComparison.CurrentCulture);

                if (!hashesMatch)
                {
                    ErrorHandler.Electron.HandleError("win_asar_modified", "hashes did not match. File likely modified.");
                }

                return hashesMatch;
            }
            catch (Exception e)
            {
                // Errors opening or reading the file, such as a missing path, end here as false
                // under one error code.
                ErrorHandler.Electron.HandleException(e, "win_asar_corrupted");
                return false;
            }
        }
    }
}
