/*
 * Gathers the application's log files, bundles copies of them into a zip in a temporary folder,
 * and opens that folder and a help page in the shell. ExistingLogFiles lazily yields matches from
 * the temp directory and, when present, the install log tree. MoveLogsAndOpenTempDirectory copies
 * each match into the target folder and adds it to a zip built through reflection. It then deletes
 * those copies and opens the folder. The two public help methods run that step before starting a
 * URL built from the host address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

using JalvoRio.Interface.Contexts;

namespace JalvoRio.Shared
{
    public class LogUtilities
    {
        public const string AppLogFileKey = "BririRia*.log";
        public const string InstallLogDir = @"C:\ProgramData\Microsoft Corporation";
        public static string AppLogDir = Path.GetTempPath();

        /// <summary>
        /// Lazy iterator: the directories are searched again on each enumeration, so two loops can
        /// see different files.
        /// </summary>
        public static IEnumerable<string> ExistingLogFiles
        {
            get {
                foreach(string sourceFileAndDir in Directory.GetFiles(AppLogDir, AppLogFileKey, SearchOption.TopDirectoryOnly))
                {
                    yield return sourceFileAndDir;
                }

                if (Directory.Exists(InstallLogDir))
                {
                    // Unlike the temp directory, the install folder is searched recursively.
                    foreach (string sourceFileAndDir in Directory.GetFiles(InstallLogDir, AppLogFileKey, SearchOption.AllDirectories))
                    {
                        yield return sourceFileAndDir;
                    }
                }

            }
        }
    
        public static string CopyLogFile(string sourceFileAndDir, string destDir)
        {
            // Example: a source file "x.log" and destDir "d" give "d\c-x.log"; the copy overwrites
            // any earlier one of that name.
            string destName = Path.Combine(destDir, "c-" + Path.GetFileName(sourceFileAndDir));
            File.Copy(sourceFileAndDir, destName, true);
            return destName;
        }

        public static void MoveLogsAndOpenTempDirectory(string tempDir, string projectName)
        {
            // The zip library is loaded at runtime, so its members are found by name and called
            // through Invoke.
            var assembly = PathUtilities.LoadResourceAssembly(projectName, "DotNetZip");
            var zipType = assembly.GetType("Ionic.Zip.ZipFile");
            var zip = Activator.CreateInstance(zipType);
            var zipFilesMethod = zipType.GetMethod("AddFile", new Type[] { typeof(string), typeof(string) });
            var zipSaveMethod = zipType.GetMethod("Save", new Type[] { typeof(string)});

            foreach (string sourceFileAndDir in ExistingLogFiles)
            {
                string destName = LogUtilities.CopyLogFile(sourceFileAndDir, tempDir);
                // The "\\" archive path places each file at the zip root.
                zipFilesMethod.Invoke(zip, new string[] { destName, "\\" });
            }

            zipSaveMethod.Invoke(zip, new string[] { Path.Combine(tempDir, "logs_to_send.zip") });

            // Enumerates again and copies each file once more to get its copy path, then deletes
            // that copy, leaving the zip.
            foreach (string sourceFileAndDir in ExistingLogFiles)
            {
                File.Delete(LogUtilities.CopyLogFile(sourceFileAndDir, tempDir));
            }
            // Passing a directory to Process.Start opens it in the shell's file browser.
            Process.Start(tempDir);
        }
    
        public static void OpenTroubleshootHelpInBrowser(Uri hostUri, string errorCode, string projectName)
        {
            string url = "";
            try
            {
                string tempDir = PathUtilities.GetTemporaryDirectory();
                MoveLogsAndOpenTempDirectory(tempDir, projectName);
                // hostUri must end in a slash, since "contact/" is appended directly.
                url = String.Format("{0}contact/application_troubleshoot?error_code={1}&location={2}", hostUri.ToString(), errorCode, tempDir);
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Trace.TraceError(String.Format("System.Diagnostics.Process.Start exception. Url: {0} Ex: {1}", url, ex.ToString()));
            }
        }

        public static void OpenContactSupportHelpInBrowser(Uri hostUri, string projectName)
        {
            string url = "";
            try
            {
                string tempDir = PathUtilities.GetTemporaryDirectory();
                MoveLogsAndOpenTempDirectory(tempDir, projectName);
                url = String.Format("{0}contact/application_support", hostUri.ToString());
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Trace.TraceError(String.Format("System.Diagnostics.Process.Start exception. Url: {0} Ex: {1}", url, ex.ToString()));
            }
        }
    }
}
