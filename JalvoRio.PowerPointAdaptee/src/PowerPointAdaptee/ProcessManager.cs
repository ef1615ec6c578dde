/*
 * Launches, watches, restarts and kills the external browser process that the presentation side
 * talks to over a named pipe. StartBrowser checks the browser files and builds a command line with
 * the pipe name, password, log path and service URLs. launchProcess then starts the executable
 * while holding a static mutex, and skips the start when a BrowserProcess is already held. The
 * Exited handler reports an exit through BrowserError and BrowserClosed and can schedule a
 * two-second restart timer. KillBrowser detaches that handler before terminating, and a one-shot
 * five-second kill timer can call it. The running browser is found by process name together with
 * the remembered id.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using JalvoRio.ErrorHandling;
using JalvoRio.SharedUtilities;

namespace JalvoRio.PowerPointAdaptee
{
	public sealed class ProcessManager : IProcessManager, IDisposable
	{
		public delegate void BrowserClosedEventHandler(object sender, EventArgs args);
		public event BrowserClosedEventHandler BrowserClosed;

		private string BrowserProcessPath { get; set; }
		
		/// <summary>
		/// Set by launchProcess and cleared by BrowserExited, KillBrowser or a failed launch. While
		/// it is non-null, launchProcess does not start another process.
		/// </summary>
		public Process BrowserProcess { get; set; }

		/// <summary>
		/// Looks the browser up by name on every read and prefers the process whose id equals bpid.
		/// Returns null when none is running; otherwise it returns some process even when no id
		/// matches.
		/// </summary>
		private Process BrowserProcessHandle
		{
			get
			{
				// We aren't storing the process because it lets the caller play around with the process.
				var processes = Process.GetProcessesByName(
					PathUtilities.BrowserProcessFriendlyName);

				if (processes.Length == 0)
				{
					return null;
				}
				// An assumption has been made here that the first process in the set is ours.
				for (var i = 0; i < processes.Length; i++)
				{
					if (processes[i].Id == bpid)
					{
						return processes[i];
					}
				}
				// Validation previously returned in the loop; something is wrong.
				return processes[0];
			}

		}

		public delegate void BrowserErrorEventHandler(object sender, MessageEventArgs args);
		public event BrowserErrorEventHandler BrowserError;

		/// <summary>
		/// Static, so every ProcessManager in the process shares this lock; launchProcess releases
		/// it on each of its exit paths.
		/// </summary>
		static Mutex processCreationProtection  = new Mutex();
		/// <summary>
		/// The setter traces "Started" or "Stopped" on every assignment.
		/// </summary>
		private bool monitoring
		{
			get { return _monitoring; }
			set
			{
				_monitoring = value;
				Trace.TraceInformation((_monitoring ? "Started" : "Stopped") + " monitoring process exit.");
			}
		}
		private bool _monitoring;
		private bool isDebuggingMainProcess;
		private bool isDebuggingRenderers;
		private bool isDebuggingInVsCode;
		private bool isShowingHidden;
		private bool verboseLogging;
		private bool restartRequested;
		private bool enableRestartTimer;
		private bool isDisposed;
		private string pptUserAgent;
		private string osUserAgent;
		private string pipeName;
		private string pipePassword;
		
		/// <summary>
		/// -1 means no id is known. launchProcess and the first successful name lookup fill it, and
		/// resetBrowserId clears it.
		/// </summary>
		private int bpid = -1;
		/// <summary>
		/// Resolves the id in order: the cached bpid, then the held BrowserProcess, then a lookup
		/// by name. Only the lookup result is cached, and the result is -1 when nothing is found.
		/// </summary>
		private int browserProcessId
		{
			get
			{
				if (bpid != -1)
				{
					return bpid;
				}
				if (BrowserProcess != null)
				{
					return BrowserProcess.Id;
				}
				var proc = BrowserProcessHandle;
				if (proc == null)
				{
					return -1;
				}
				bpid = proc.Id;
				return bpid;
			}
			set { bpid = value; }
		}

		private System.Timers.Timer killTimer;
		private System.Timers.Timer restartTimer;
		private string currentWorkingDirectory;


		private string browserFolderPath
		{
			get
			{
				var path = new Uri(currentWorkingDirectory);
				return Path.Combine(Path.GetDirectoryName(path.LocalPath), PathUtilities.BrowserFolderName);
			}
		}


		public ProcessManager()
		{
			// CodeBase is a URI string, which is why browserFolderPath parses it with new Uri.
			setupProcessManager(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
		}

		public ProcessManager(string currentWorkingDirectory)
		{
			setupProcessManager(currentWorkingDirectory);
		}

		/// <summary>
		/// Only this constructor stores the user agents, pipe name, password and restart-timer
		/// flag. The other constructors leave these null or false, and a null value renders as
		/// empty text in the launch arguments.
		/// </summary>
		public ProcessManager(
			string pptUserAgent, string osUserAgent, string pipePassword, string pipeName = "pe_test_socket",
			Process proc = null, bool isDebuggingMainProcess = false, bool isShowingHidden = false,
			bool isDebuggingRenderers = false, bool verboseLogging = false, bool enableRestartTimer = false,
			bool isDebuggingInVsCode = false)
		{
			// Set the proposed browser process
			BrowserProcess = proc;
			// Override the filepath for the specified process is not to get wild with another process
			if (BrowserProcess == null)
			{
				// When a process is supplied, BrowserProcess is already non-null, so launchProcess
				// will not start another one.
				currentWorkingDirectory = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
			}

			monitoring = true;

			this.isDebuggingMainProcess = isDebuggingMainProcess;
			this.isShowingHidden = isShowingHidden;
			this.isDebuggingRenderers = isDebuggingRenderers;
			this.verboseLogging = verboseLogging;

			restartRequested = false;
			this.enableRestartTimer = enableRestartTimer;

			this.pptUserAgent = pptUserAgent;
			this.osUserAgent = osUserAgent;

			this.pipeName = pipeName;
			this.pipePassword = pipePassword;

			this.isDebuggingInVsCode = isDebuggingInVsCode;
		}

		public void Dispose()
		{
			dispose(true);
			GC.SuppressFinalize(this);
		}


		/// <summary>
		/// The isDisposed guard makes repeated Dispose calls do nothing. Only the timers are
		/// released; the browser process is not stopped.
		/// </summary>
		private void dispose(bool disposing)
		{
			if (isDisposed)
			{
				return;
			}

			if (disposing)
			{
				//Cleanup managed resources
				killTimer?.Dispose();
				restartTimer?.Dispose();

			}

			isDisposed = true;
		}

		private void setupProcessManager(string currentWorkingDirectory)
		{
			this.currentWorkingDirectory = currentWorkingDirectory;

			// debug
			monitoring = true;
			isDebuggingMainProcess = false;
			isShowingHidden = false;
			isDebuggingRenderers = false;
			verboseLogging = false;
			restartRequested = false;
			isDebuggingInVsCode = false;
		}

		private void resetBrowserId()
		{
			bpid = -1;
		}

	
		public bool BrowserRunning()
		{
			return BrowserProcessHandle != null;
		}


		public void RestartBrowser()
		{
			Trace.TraceInformation("Restarting browser process.");
			if (BrowserProcessHandle != null)
			{
				Trace.TraceInformation("Killing old browser process.");
				// KillBrowser detaches BrowserExited from the process it held, so the old
				// browser's exit is not reported; the new one is started below.
				KillBrowser();
				// Clears the cached id so that later name lookups do not match the killed
				// process's id.
				resetBrowserId();
			}
			StartBrowser();
		}

		/// <summary>
		/// On failure it raises BrowserIntegrityError with null sender and args, calls
		/// Util.OpenTroubleshootWithDetectedErrors, and returns false, which makes StartBrowser
		/// return without launching.
		/// </summary>
		private bool validateAssemblies() {
			Trace.TraceInformation(
					$"Assembly Locaton: {System.Reflection.Assembly.GetExecutingAssembly().Location}");
			Trace.TraceInformation($"Browser folder location: {browserFolderPath}");

			var asarFilePath = Path.Combine(browserFolderPath, @"Resources\app.asar");
			var updateFilePath = Path.Combine(browserFolderPath, PathUtilities.UpdateProcessName);

			if (FileValidator.IsAsarValid(asarFilePath) && FileValidator.IsUpdateExeValid(updateFilePath))
			{
				return true;
			}
			else
			{
				if (BrowserIntegrityError != null)
				{
					BrowserIntegrityError.Invoke(null, null);
				}

				Util.OpenTroubleshootWithDetectedErrors();

				return false;
			}
		}

		/// <summary>
		/// This signature fits the timer's Elapsed event, so setupRestartTimer can subscribe it.
		/// </summary>
		public void StartBrowser(System.Object sender, System.EventArgs e)
		{
			StartBrowser();
		}

		public event BrowserErrorEventHandler BrowserIntegrityError;

		/// <summary>
		/// Any exception from validation or launch is caught here, passed to the error handler and
		/// raised as BrowserError with a startup code. launchProcess reports its own failures with
		/// separate codes.
		/// </summary>
		public void StartBrowser()
		{
			try
			{
				// If there was a timer waiting to restart the browser, cancel it and null its handle
				if (restartTimer != null)
				{
					// Stopping and dropping a pending restart timer keeps it from firing again
					// after this start, including when the timer itself made this call.
					restartTimer.Stop();
					Trace.TraceInformation("Restart timer stopped.");
					restartTimer = null;
				}

				// Ensure the browser file integrity is present correct
				if (!validateAssemblies())
				{
					return;
				}

				var logFileName = "BririRiaElectronBrowsers.log";

				// Determine log file location to use for the browser process, determined from the Windows temp directory.
				var logFileLocation = Path.Combine(Path.GetTempPath(), logFileName);
				Trace.TraceInformation($"Log file location: {logFileLocation}");



				// Determine location of bririria_browsers.exe process
				var processPathName = Path.Combine(
					browserFolderPath, PathUtilities.BrowserProcessName);
				launchProcess(processPathName, logFileLocation);
			}
			catch (Exception e)
			{
				ErrorHandler.Electron.HandleException(e, "Failed to startup browser process");

				if (this.BrowserError != null)
				{
					this.BrowserError.Invoke(null, new MessageEventArgs()
					{
						Message = "win_electron_process_startup",
					});
				}
			}
		}

		/// <summary>
		/// Removes double quotes and trailing backslashes so a value cannot end its surrounding
		/// quotes on the command line. For example, a"b becomes ab and C:\dir\ becomes C:\dir,
		/// because a trailing backslash would escape the closing quote. Null stays null.
		/// </summary>
		private static string argumentSafe(string value)
		{
			return value?.Replace("\"", string.Empty).TrimEnd('\\');
		}

		private void launchProcess(string path, string logFileLocation)
		{
			// Lock incase multiple threads enter
			Trace.TraceInformation("Obtaining process creation lock");
			// Blocks until the shared mutex is free. Every path below reaches a ReleaseMutex,
			// since exceptions inside the try are caught.
			processCreationProtection.WaitOne();

			if (BrowserProcess != null)
			{
				Trace.TraceInformation("Browser process already started, avoiding duplicate processes.");
				processCreationProtection.ReleaseMutex();
				return;
			}

			// Use ProcessStartInfo class
			var startInfo = new ProcessStartInfo();

			try
			{
				Trace.TraceInformation("Launching browser process.");
				startInfo.FileName = path;

				// Add the default args
				startInfo.Arguments += Proxy.RemoteBrowserFlags();

				// Add the browser flags
				startInfo.Arguments += $" --bririria-pipe=\"{argumentSafe(this.pipeName)},{argumentSafe(this.pipePassword)}\"";
				startInfo.Arguments += $" --bririria-application-version={Util.Version(Util.VersionFormat.Clean)}";
				startInfo.Arguments += $" --bririria-logfile=\"{logFileLocation}\"";
				startInfo.Arguments += $" --bririria-presenter-url={SpecialUrls.Instance.Url(UrlUtilities.AppRoute.PresentationRoot).ToString()}";
				startInfo.Arguments += $" --bririria-viz-url={Properties.Settings.Default.viz_host}";
				startInfo.Arguments += $" --bririria-api-url={Properties.Settings.Default.api_url}";
				startInfo.Arguments += $" --bririria-slideware-version=\"{argumentSafe(this.pptUserAgent)}\"";
				startInfo.Arguments += $" --bririria-os-version=\"{argumentSafe(this.osUserAgent)}\"";

				startInfo.UseShellExecute = false;

				// Start the process with the info we specified.
				this.BrowserProcess = Process.Start(startInfo);

				// Exited is raised only when EnableRaisingEvents is set, so it is set before
				// BrowserExited is attached. A null or already-exited process is reported as a
				// start failure instead.
				if (BrowserProcess != null && !BrowserProcess.HasExited)
				{
					// Watch when it exits
					BrowserProcess.EnableRaisingEvents = true;
					BrowserProcess.Exited += BrowserExited;

					// Caches the id so BrowserProcessHandle can pick this process out from others
					// with the same name.
					browserProcessId = BrowserProcess.Id;

					Trace.TraceInformation(
						$"Successfully launched process ({browserProcessId}): {startInfo.FileName}");
				}
				else if (this.BrowserError != null)
				{
					this.BrowserError.Invoke(null, new MessageEventArgs()
					{
						Message = "win_electron_process_creation_start_failed",
					});
				}
			}
			catch (Exception e)
			{
				// Clears both the process and the id so neither refers to a launch that failed.
				browserProcessId = -1;
				BrowserProcess = null;

				var errorCode = "win_electron_process_creation";
				// When the exception text contains this code, a dedicated error code is reported
				// and HandleException is skipped; any other failure is handled and gets the
				// generic code.
				if (e.ToString().Contains("0x80004005"))
				{
					errorCode = "win_electron_process_creation_0x80004005";
				}
				else
				{
					ErrorHandler.Electron.HandleException(e, "Error thrown during process creation");
				}

				if (this.BrowserError != null)
				{
					this.BrowserError.Invoke(null, new MessageEventArgs()
					{ 
						Message = errorCode,
					});
				}
			}

			processCreationProtection.ReleaseMutex(); // Release the lock
		}

		/// <summary>
		/// A held BrowserProcess means the exit was not caused by KillBrowser, which detaches this
		/// handler first. Such an exit is logged, the process disposed, reported via BrowserError,
		/// and followed by a restart timer when that option is on. BrowserClosed is raised in every
		/// case except the restart-requested branch, which returns early.
		/// </summary>
		private void BrowserExited(object sender, EventArgs e)
		{
			if (this.restartRequested)
			{
				StartBrowser();
				this.restartRequested = false;
				return;
			}

			if (BrowserProcess != null)
			{
				ErrorHandler.Instance.LogError("win_electron_process_unexpected_exit", "Browser process exited.");
				// Null the browser process
				this.BrowserProcess.Dispose();
				this.BrowserProcess = null;

				// This is an unexpected error if the browser is shut down.
				if (this.BrowserError != null)
				{
					this.BrowserError.Invoke(null, new MessageEventArgs()
					{
						Message = "win_electron_process_unexpected_exit",
					});
				}

				// Only the full constructor can enable this option.
				if (this.enableRestartTimer)
				{
					setupRestartTimer();
				}
			}

			if (BrowserClosed != null)
			{
				BrowserClosed.Invoke(null, null);
			}
		}

		/// <summary>
		/// AutoReset false makes the timer fire once, two seconds after starting, calling
		/// StartBrowser, which then stops and drops the timer.
		/// </summary>
		private void setupRestartTimer()
		{
			if (restartTimer == null)
			{
				restartTimer = new System.Timers.Timer();
			}

			restartTimer.Interval = 2000; // 2 Seconds
			restartTimer.Elapsed += StartBrowser;
			restartTimer.AutoReset = false;
			restartTimer.Start();
		}

		/// <summary>
		/// Detaches BrowserExited before disposing, so the kill below is not reported as an
		/// unexpected exit. It then looks the browser up by name, since a process may be running
		/// even when no Process object is held.
		/// </summary>
		public void KillBrowser()
		{
			Trace.TraceInformation("Forcibly terminating process: " + PathUtilities.BrowserProcessName);

			if (BrowserProcess != null)
			{
				// We aren't monitoring the process anymore
				BrowserProcess.Exited -= BrowserExited;
				BrowserProcess.Dispose();
				BrowserProcess = null;
			}

			// If we haven't closed cleanly, kill it.
			var proc = BrowserProcessHandle;
			if (proc != null)
			{
				Trace.TraceInformation("Browser process found, forcing termination.");
				try
				{
					proc.Kill();
					// Waits up to five seconds; on timeout it logs and returns without the
					// completion trace.
					if (proc.WaitForExit(5000) == false)
					{
						// Unable to clean up the process!
						ErrorHandler.Instance.LogError("win_electron_process_cannot_terminate",
							"Unable to terminate browser process! Ensure this account has permissions to terminate the browser process!");
						return;
					}
				}
				catch (System.ComponentModel.Win32Exception winerr)
				{
					ErrorHandler.Electron.LogError(winerr.ToString(), "System.ComponentModel.Win32Exception caught while cleaning up. This exception can occur while a process is tearing down. If the process should be shut down, but is not, please contact IT support to ensure that this user account can terminate the bririria_browsers.exe process.");
				}			
			}
			Trace.TraceInformation("Force terminate browser complete.");
		}

		/// <summary>
		/// This signature fits Elapsed, so EnableKillTimer can subscribe it.
		/// </summary>
		public void KillBrowser(object source, System.Timers.ElapsedEventArgs e)
		{
			KillBrowser();
		}

		public void StartMonitoring()
		{
			monitoring = true;
		}



		public void StopMonitoring()
		{
			monitoring = false;
		}

		/// <summary>
		/// Shutdown only clears the monitoring flag; it does not kill the browser or stop the
		/// timers.
		/// </summary>
		public void Shutdown()
		{
			StopMonitoring();
		}

		/// <summary>
		/// Schedules a one-shot KillBrowser five seconds ahead; DisableKillTimer must run before
		/// then to cancel it.
		/// </summary>
		public void EnableKillTimer()
		{
			Trace.TraceInformation("Enabling kill timer.");
			// 5s.
			if (killTimer == null)
			{
				killTimer = new System.Timers.Timer();
			}
			killTimer.Interval = 5000;
			killTimer.Elapsed += KillBrowser;

			killTimer.AutoReset = false;
			killTimer.Start();
			Trace.TraceInformation("Kill timer enabled.");
		}

		public void DisableKillTimer()
		{
			Trace.TraceInformation("Disabling kill timer.");
			if (killTimer == null)
			{
				return;
			}

			// Stops, unsubscribes and drops the timer, so the next EnableKillTimer builds a new
			// one.
			killTimer.Stop();
			killTimer.Elapsed -= KillBrowser;
			killTimer = null;
			Trace.TraceInformation("Kill timer stopped and removed.");
		}
	}
}
