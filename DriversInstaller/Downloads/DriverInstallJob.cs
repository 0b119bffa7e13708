/*
 * Runs a driver setup executable and then MSI packages found in the install cache, one after
 * another, each on its own thread-pool work item while the calling thread blocks between them.
 * InstallAll queues a worker, waits on a shared manual-reset event, resets it, and stops if the
 * worker set the shared failure flag; only then is the next package queued. Workers report
 * progress through the public events and report start failures through HandleException plus that
 * flag. When every step succeeds, InstallationCompleted(true) is posted to the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using Common.WinInterop.Helpers;
using DriversInstaller;

namespace Downloads
{
	internal sealed class DriverInstallJob : InstallJobBase
	{
		/// <summary>
		/// Capacity in characters of the buffer that SHGetFolderPath writes the path into.
		/// </summary>
		private const int MAX_PATH = 260;
		private const int CSIDL_COMMON_APPDATA = 0x0023;

		[DllImport("shfolder.dll", CharSet = CharSet.Auto)]
		private static extern int SHGetFolderPath(
			IntPtr hwndOwner,
			int nFolder,
			IntPtr hToken,
			int dwFlags,
			StringBuilder lpszPath);

		/// <summary>
		/// Asks the shell for the all-users application data folder (CSIDL_COMMON_APPDATA, with
		/// dwFlags 0 for the current path) and returns the buffer contents as text.
		/// </summary>
		public static string GetCommonAppDataPath()
		{
			StringBuilder lpszPath = new StringBuilder(MAX_PATH);

			SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_APPDATA, IntPtr.Zero, 0, lpszPath);

			return lpszPath.ToString();
		}

		/// <summary>
		/// Shared handshake between InstallAll and the workers: it starts unsignaled, each worker
		/// sets it once when it finishes or fails, and InstallAll resets it after every wait so
		/// that the next worker's Set is the one it waits for.
		/// </summary>
		private readonly ManualResetEvent _driversInstallerCompleted = new ManualResetEvent(false);

		/// <summary>
		/// Set by a worker whose installer could not be started, before it sets the event; InstallAll then stops.
		/// </summary>
		private bool _installerFailed;

		internal DriverInstallJob(InstallJobContext context): base(context)
		{
		}

		private void StartDriversInstaller()
		{
			ThreadPool.QueueUserWorkItem(StartDriversInstallerThread);
		}

		private void StartDriversInstallerThread(object state)
		{
			// Cleared by the catch block, which signals the event itself, so the finally block
			// neither sets the event a second time nor reports success after a failure.
			bool toSetEvent = true;
			Process driversInstallerProcess = null;

			try
			{
				OnDriversInstallerStarting(this, EventArgs.Empty);

				driversInstallerProcess = new Process();

				driversInstallerProcess.StartInfo.FileName = "DriversInstaller.exe";
				driversInstallerProcess.StartInfo.CreateNoWindow = true;
				driversInstallerProcess.StartInfo.UseShellExecute = false;
				// Each value is wrapped in double quotes so that a path containing spaces still
				// arrives as one argument.
				driversInstallerProcess.StartInfo.Arguments = String.Format("\"{0}\" \"{1}\"", InstallerSettings.LoadedDriverName, InstallerSettings.DriversInstallCacheDir);

				if (InstallerSettings.IsDebugMode)
				{
					driversInstallerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				}

				driversInstallerProcess.Start();
				// Blocks this pool thread, not the caller of InstallAll, until the process ends;
				// the exit code is not read, so any exit is treated as completion.
				driversInstallerProcess.WaitForExit();
			}
			catch (Exception exception)
			{
				toSetEvent = false;

				var errors = new List<Error>();

				errors.Add(InstallerSettings.ErrorsHolder[1]);

				HandleException(errors, exception, isCritical: true, hasRecovery: false);

				// The flag is written before Set, so InstallAll, once woken by Set, sees it as
				// true and returns early.
				_installerFailed = true;
				_driversInstallerCompleted.Set();
			}
			finally
			{
				if (toSetEvent)
				{
					// The event is set before DriversInstallerCompleted is raised, so InstallAll
					// may already be moving on while handlers still run on this thread.
					_driversInstallerCompleted.Set();

					OnDriversInstallerCompleted(success: true);
				}

				if (driversInstallerProcess != null)
				{
					driversInstallerProcess.Close();
				}
			}
		}

		/// <summary>
		/// Despite the name it does not wait: it queues the work and returns at once, and
		/// InstallAll does the waiting on the shared event.
		/// </summary>
		private void StartAndWaitNonDriverInstaller(string installerPath, bool isMsi = true, bool silent = false)
		{
			var request = new InstallRequest();
			request.FilePath = installerPath;
			request.IsMsi = isMsi;
			request.Silent = silent;
			request.Owner = this;

			// InstallRequest carries the arguments because a WaitCallback receives only a single
			// state object.
			ThreadPool.QueueUserWorkItem(request.Run);
		}

		private bool StartAndWaitNonDriverInstallerThread(string installerPath, bool isMsi = true, bool silent = false)
		{
			bool success = true;

			if (!String.IsNullOrEmpty(installerPath))
			{
				Process installerProcess = null;

				try
				{
					OnNonDriverInstallerStarting(Path.GetFileName(installerPath));

					installerProcess = new Process();

					// Example: for a.msi with isMsi true and silent true the arguments are /i
					// "a.msi" /quiet; isMsi false uses /a instead, and silent false leaves a
					// trailing space.
					installerProcess.StartInfo = new ProcessStartInfo()
					{
						FileName = "msiexec",
						Arguments = String.Format("{0} \"{1}\" {2}", (isMsi ? "/i" : "/a"), installerPath, silent ? "/quiet" : String.Empty),
						UseShellExecute = true,
					};

					// Verb is honoured only with shell execute, so non-administrators get an
					// elevation prompt.
					if (!WindowsUsersHelper.IsCurrentUserInRole(WindowsBuiltInRole.Administrator))
					{
						installerProcess.StartInfo.Verb = "runas";
					}

					installerProcess.Start();
					installerProcess.WaitForExit();

					// The finally block still runs after this return, raising
					// NonDriverInstallerCompleted first and then setting the event.
					return true;
				}
				catch (Exception exception)
				{
					success = false;

					var errors = new List<Error>();

					errors.Add(InstallerSettings.ErrorsHolder[1]);

					HandleException(errors, exception, isCritical: true, hasRecovery: false);

					_installerFailed = true;
					_driversInstallerCompleted.Set();

					return false;
				}
				finally 
				{
					if (success)
					{
						OnNonDriverInstallerCompleted(Path.GetFileName(installerPath));

						_driversInstallerCompleted.Set();
					}

					if (installerProcess != null)
					{
						installerProcess.Close();
					}
					
				}
			}

			// With a null or empty path nothing is started, no event is raised or set, and false
			// is returned.
			return false;
		}

		#region [.run installer in cache.]

		internal void InstallAll()
		{
			StartDriversInstaller();

			_driversInstallerCompleted.WaitOne();
			_driversInstallerCompleted.Reset();
			if (_installerFailed)
				return;

			// Each pattern list is resolved to paths before any package starts, and each package
			// is queued only after the previous one has signalled, in list order.
			foreach (var applicationSupportName in FindFileNamesInCacheThreadSafe(InstallerSettings.ApplicationSupportNames))
			{
				StartAndWaitNonDriverInstaller(Path.Combine(InstallerSettings.DriversInstallCacheDir, applicationSupportName), true, true);

				_driversInstallerCompleted.WaitOne();
				_driversInstallerCompleted.Reset();
				if (_installerFailed)
					return;
			}

			foreach (var mobileDeviceSupportName in FindFileNamesInCacheThreadSafe(InstallerSettings.MobileDeviceSupportNames))
			{
				StartAndWaitNonDriverInstaller(Path.Combine(InstallerSettings.DriversInstallCacheDir, mobileDeviceSupportName), true, true);

				_driversInstallerCompleted.WaitOne();
				_driversInstallerCompleted.Reset();
				if (_installerFailed)
					return;
			}

			// Posted to the WPF dispatcher so InstallationCompleted handlers run on the UI thread.
			System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
			{
				OnInstallationCompleted(success: true);
			}));
		}

		private IEnumerable<string> FindFileNamesInCacheThreadSafe(IEnumerable<string> patterns)
		{
			// Gives one result per pattern, in pattern order; a pattern with no match yields an
			// empty string that is filtered out, and a file matched by two patterns appears twice.
			var matches = patterns.Select(FindFileNameInCache);
			// ToList runs every directory scan now, so the caller iterates a fixed list.
			return matches.Where(IsNotEmptyString).ToList();
		}

		private string FindFileNameInCache(string pattern)
		{
			// GetFiles returns paths that include the directory, so each pattern is tested against
			// the whole path rather than just the file name, and the first match in GetFiles order
			// wins.
			var files = Directory.GetFiles(InstallerSettings.DriversInstallCacheDir);
			foreach (var fileName in files)
			{
				var match = Regex.Match(fileName, pattern, RegexOptions.IgnoreCase);
				if (match.Success)
				{
					return fileName;
				}
			}

			return String.Empty;
		}

		private static bool IsNotEmptyString(string value)
		{
			return value != String.Empty;
		}
		#endregion [.run installer in cache.]

		#region [.event: installer starting.]
		public event Action<string> NonDriverInstallerStarting;

		private void OnNonDriverInstallerStarting(string fileName)
		{
			// Copying the delegate first means a handler removed on another thread between the
			// check and the call cannot cause a null invocation; the other raisers below follow
			// the same pattern.
			var evt = NonDriverInstallerStarting;
			if (evt != null)
			{
				evt(fileName);
			}
		}
		#endregion [.event: installer starting.]

		#region [.event: installer completion.]
		public event Action<string> NonDriverInstallerCompleted;

		private void OnNonDriverInstallerCompleted(string fileName)
		{
			var evt = NonDriverInstallerCompleted;
			if (evt != null)
			{
				evt(fileName);
			}
		}
		#endregion [.event: installer completion.]

		#region [.event: installation completion.]
		public event Action<bool> InstallationCompleted;

		private void OnInstallationCompleted(bool success)
		{
			var evt = InstallationCompleted;
			if (evt != null)
			{
				evt(success);
			}
		}
		#endregion [.event: installation completion.]

		#region [.event: driver installer completion.]
		public event Action<bool> DriversInstallerCompleted;

		private void OnDriversInstallerCompleted(bool success)
		{
			var evt = DriversInstallerCompleted;
			if (evt != null)
			{
				evt(success);
			}
		}
		#endregion [.event: driver installer completion.]

		#region [.event: driver installer starting.]
		public event EventHandler DriversInstallerStarting;

		private void OnDriversInstallerStarting(object sender, EventArgs e)
		{
			var evt = DriversInstallerStarting;
			if (evt != null)
			{
				evt(sender, e);
			}
		}
		#endregion [.event: driver installer starting.]

		private sealed class InstallRequest
		{
			/// <summary>
			/// The job whose worker method Run calls on the pool thread.
			/// </summary>
			public DriverInstallJob Owner;
			public string FilePath;
			public bool IsMsi;
			public bool Silent;

			public void Run(object state)
			{
				// The bool result is dropped; the outcome reaches InstallAll only through the
				// shared flag and event.
				Owner.StartAndWaitNonDriverInstallerThread(FilePath, IsMsi, Silent);
			}
		}
	}
}
