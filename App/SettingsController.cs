/*
 * Holds one process-wide settings controller. Every getter and setter locks the controller,
 * fetches the settings holder through UserSettings.Load(null), and reads or writes one field. When
 * no holder is available, getters return false, zero or null and setters return false. Setters
 * change only the in-memory holder: they set a dirty flag and raise the matching event.
 * Persistence happens later, when SaveIfDirty runs from a one-shot two-minute timer that rearms
 * itself after each run, or from a caller. The constructor first loads from the settings file and
 * writes fresh defaults when that load yields nothing.
 */
using System;
using System.Threading;
using Common.Core.Logging;
using Common.WinInterop.Helpers;
using Microsoft.Win32;

namespace App
{
	public sealed class SettingsController
	{
		/// <summary>
		/// One-shot timer, kept in a field so OnTimerElapsed can rearm it with Change.
		/// </summary>
		private readonly Timer _timer;
		/// <summary>
		/// Dirty flag holding 0 or 1, stored as an int so Interlocked can set and clear it
		/// atomically from setters and the timer thread without taking the lock.
		/// </summary>
		private int _hasChanges;

		private SettingsController()
		{
			// Loads from the settings file; a null result falls through to creating defaults.
			var settingsHolder = UserSettings.Load(PathResolver.CreateSettingsSaver("Settings.dat"));
			if (settingsHolder == null)
			{
				settingsHolder = new UserSettings();
				// Persists the new defaults immediately rather than waiting for the timer.
				settingsHolder.Save(null);
			}
			// Due time is two minutes and the period is infinite, so it fires once; OnTimerElapsed
			// rearms it after each save, so runs never overlap.
			_timer = new Timer(OnTimerElapsed, null, TimeSpan.FromMinutes(2), Timeout.InfiniteTimeSpan);
		}

		/// <summary>
		/// Built during type initialisation, so an exception from the constructor surfaces as
		/// TypeInitializationException on first access.
		/// </summary>
		public static SettingsController Instance
		{ get; } = new SettingsController();

		/// <summary>
		/// Called by every setter that actually changes a value, and by SaveIfDirty after a failed
		/// save.
		/// </summary>
		private void RegisterChange()
		{
			Interlocked.Exchange(ref _hasChanges, 1);
		}

		public int GetOfflineLaunchesCount()
		{
			// Accessors lock the controller instance itself, which serialises reads and writes
			// with Save.
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				return settingsHolder == null ? 0 : settingsHolder.SequenticalOfflineLaunchesCount;
			}
		}

		/// <summary>
		/// Returns true whenever a holder exists, even if the value is unchanged; only a real
		/// change marks dirty and raises the event, so setting 3 twice raises it once.
		/// </summary>
		public bool SetOfflineLaunchesCount(int value)
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				if (settingsHolder != null)
				{
					if (settingsHolder.SequenticalOfflineLaunchesCount != value)
					{
						settingsHolder.SequenticalOfflineLaunchesCount = value;
						RegisterChange();
						// Handlers run on the caller's thread while the lock is still held.
						OfflineLaunchesCountChanged?.Invoke(value);
					}
					return true;
				}
				return false;
			}
		}

		public bool GetDontShowW2Popups()
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				return settingsHolder != null && settingsHolder.DontShowW2Popups;
			}
		}

		public bool GetFirstW2PopupShown()
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				return settingsHolder != null && settingsHolder.FirstW2PopupShown;
			}
		}

		public bool GetSecondW2PopupShown()
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				return settingsHolder != null && settingsHolder.SecondW2PopupShown;
			}
		}

		/// <summary>
		/// Same pattern as the other setters: no holder returns false, and an equal value returns
		/// true with no event and no dirty mark.
		/// </summary>
		public bool SetDontShowW2Popups(bool value)
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				if (settingsHolder != null)
				{
					if (settingsHolder.DontShowW2Popups != value)
					{
						settingsHolder.DontShowW2Popups = value;
						RegisterChange();
						DontShowW2PopupsChanged?.Invoke(value);
					}
					return true;
				}
				return false;
			}
		}

		public bool SetFirstW2PopupShown(bool value)
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				if (settingsHolder != null)
				{
					if (settingsHolder.FirstW2PopupShown != value)
					{
						settingsHolder.FirstW2PopupShown = value;
						RegisterChange();
						FirstW2PopupShownChanged?.Invoke(value);
					}
					return true;
				}
				return false;
			}
		}

		public bool SetSecondW2PopupShown(bool value)
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				if (settingsHolder != null)
				{
					if (settingsHolder.SecondW2PopupShown != value)
					{
						settingsHolder.SecondW2PopupShown = value;
						RegisterChange();
						SecondW2PopupShownChanged?.Invoke(value);
					}
					return true;
				}
				return false;
			}
		}

		public int GetProgramRunNumber()
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				return settingsHolder == null ? 0 : settingsHolder.ProgramRunNumber;
			}
		}

		public bool SetProgramRunNumber(int value)
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				if (settingsHolder != null)
				{
					if (settingsHolder.ProgramRunNumber != value)
					{
						settingsHolder.ProgramRunNumber = value;
						RegisterChange();
						ProgramRunNumberChanged?.Invoke(value);
					}
					return true;
				}
				return false;
			}
		}

		public DateTime? GetLastLaunchDate()
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				// The date and time are separate fields; the date setter never touches the time.
				return settingsHolder == null ? null : settingsHolder.LastLaunchDate;
			}
		}

		public string GetLastLaunchTime()
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				return settingsHolder == null ? null : settingsHolder.LastLaunchTime;
			}
		}

		public bool SetLastLaunchDate(DateTime? value)
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				if (settingsHolder != null)
				{
					// Lifted comparison: null against any date counts as a change, while two nulls
					// do not.
					if (settingsHolder.LastLaunchDate != value)
					{
						settingsHolder.LastLaunchDate = value;
						RegisterChange();
						// Passes the new date together with the stored time string, which this
						// setter leaves as it was.
						DatesChanged?.Invoke(value, settingsHolder.LastLaunchTime);
					}
					return true;
				}
				return false;
			}
		}

		public DateTime? GetLastUpdateCheckDate()
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				return settingsHolder == null ? null : settingsHolder.LastUpdateCheckDate;
			}
		}

		public string GetLastUpdateCheckTime()
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				return settingsHolder == null ? null : settingsHolder.LastUpdateCheckTime;
			}
		}

		public bool SetLastUpdateCheckDate(DateTime? value)
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				if (settingsHolder != null)
				{
					if (settingsHolder.LastUpdateCheckDate != value)
					{
						settingsHolder.LastUpdateCheckDate = value;
						RegisterChange();
						// Update-check dates raise the same DatesChanged event as launch dates, so
						// the arguments alone do not say which pair changed.
						DatesChanged?.Invoke(value, settingsHolder.LastUpdateCheckTime);
					}
					return true;
				}
				return false;
			}
		}

		public Version GetProgramVersion()
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				return settingsHolder == null ? null : settingsHolder.ProgramVersionInfo;
			}
		}

		/// <summary>
		/// Follows the setter pattern but logs start and end; the result is kept in a local so the
		/// final log line runs outside the lock.
		/// </summary>
		public bool SetProgramVersion(Version value)
		{
			Logger.Log("SettingsController SetProgramVersion started", LogMessageLevel.Info);
			var result = false;
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				if (settingsHolder != null)
				{
					Logger.Log("SettingsController SetProgramVersion settings not null", LogMessageLevel.Trace);
					// Version overloads !=, so 1.2.3 against another 1.2.3 compares by value and
					// is not a change, while null against a stored version is.
					if (settingsHolder.ProgramVersionInfo != value)
					{
						settingsHolder.ProgramVersionInfo = value;
						RegisterChange();
						ProgramVersionChanged?.Invoke(value);
					}
					result = true;
				}
			}
			Logger.Log("SettingsController SetProgramVersion finished, result = " + result, LogMessageLevel.Info);
			return result;
		}

		public string GetLastActivatedKey()
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				return settingsHolder == null ? null : settingsHolder.LastActivatedKey;
			}
		}

		public bool SetLastActivatedKey(string value)
		{
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				if (settingsHolder != null)
				{
					if (settingsHolder.LastActivatedKey != value)
					{
						settingsHolder.LastActivatedKey = value;
						RegisterChange();
						LastActivatedKeyChanged?.Invoke(value);
					}
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Writes the current holder unconditionally and returns false when there is no holder or
		/// Save reports failure; it leaves the dirty flag alone.
		/// </summary>
		public bool Save()
		{
			Logger.Log("SettingsController Save started", LogMessageLevel.Info);
			var result = false;
			lock (this)
			{
				var settingsHolder = UserSettings.Load(null);
				if (settingsHolder != null)
				{
					Logger.Log("SettingsController Save settings not null", LogMessageLevel.Trace);
					result = settingsHolder.Save(null);
				}
			}
			Logger.Log("SettingsController Save finished, result = " + result, LogMessageLevel.Info);
			return result;
		}

		public bool SaveIfDirty()
		{
			// Clears the flag before saving, so a change made during the save sets it again and is
			// caught next run; returns true when nothing was dirty.
			if (Interlocked.Exchange(ref _hasChanges, 0) != 0)
			{
				bool result = Save();
				if (!result)
				{
					// Restores the flag so the next timer run retries the save.
					RegisterChange();
				}
				return result;
			}
			return true;
		}

		void OnTimerElapsed(object state)
		{
			SaveIfDirty();
			// Rearmed only after the save completes, so runs are spaced two minutes after each
			// finish rather than on a fixed schedule.
			_timer.Change(TimeSpan.FromMinutes(2), Timeout.InfiniteTimeSpan);
		}

		public event Action<bool> SavedStateChanged;

		/// <summary>
		/// The Raise helpers wrap each event in a null-conditional invoke, while the setters above
		/// invoke their events directly.
		/// </summary>
		private void RaiseSavedStateChanged(bool value)
		{
			SavedStateChanged?.Invoke(value);
		}

		public event Action<bool> LoadedStateChanged;

		private void RaiseLoadedStateChanged(bool value)
		{
			LoadedStateChanged?.Invoke(value);
		}

		public event Action<bool> DontShowW2PopupsChanged;

		private void RaiseDontShowW2PopupsChanged(bool value)
		{
			DontShowW2PopupsChanged?.Invoke(value);
		}

		public event Action<bool> FirstW2PopupShownChanged;

		private void RaiseFirstW2PopupShownChanged(bool value)
		{
			FirstW2PopupShownChanged?.Invoke(value);
		}

		public event Action<bool> SecondW2PopupShownChanged;

		private void RaiseSecondW2PopupShownChanged(bool value)
		{
			SecondW2PopupShownChanged?.Invoke(value);
		}

		public event Action<bool> PopupDismissed;

		private void RaisePopupDismissed(bool value)
		{
			PopupDismissed?.Invoke(value);
		}

		public event Action<int> ProgramRunNumberChanged;

		private void RaiseProgramRunNumberChanged(int value)
		{
			ProgramRunNumberChanged?.Invoke(value);
		}

		public event Action<bool> UpdateAvailableChanged;

		private void RaiseUpdateAvailableChanged(bool value)
		{
			UpdateAvailableChanged?.Invoke(value);
		}

		public event Action<bool> ConnectionChanged;

		private void RaiseConnectionChanged(bool value)
		{
			ConnectionChanged?.Invoke(value);
		}

		public event Action<string, bool> KeyChanged;

		private void RaiseKeyChanged(string name, bool value)
		{
			KeyChanged?.Invoke(name, value);
		}

		public event Action<string, bool> ActivationStatusChanged;

		private void RaiseActivationStatusChanged(string name, bool value)
		{
			ActivationStatusChanged?.Invoke(name, value);
		}

		public event Action<string, bool> ErrorReported;

		private void RaiseErrorReported(string name, bool value)
		{
			ErrorReported?.Invoke(name, value);
		}

		/// <summary>
		/// The first argument is the new date and the second is the stored time string paired with
		/// it.
		/// </summary>
		public event Action<DateTime?, string> DatesChanged;

		private void RaiseDatesChanged(DateTime? date, string code)
		{
			DatesChanged?.Invoke(date, code);
		}

		public event Action<Version> ProgramVersionChanged;

		private void RaiseProgramVersionChanged(Version value)
		{
			ProgramVersionChanged?.Invoke(value);
		}

		public event Action<int> OfflineLaunchesCountChanged;

		private void RaiseOfflineLaunchesCountChanged(int value)
		{
			OfflineLaunchesCountChanged?.Invoke(value);
		}

		public event Action<string> LastActivatedKeyChanged;

		private void RaiseLastActivatedKeyChanged(string value)
		{
			LastActivatedKeyChanged?.Invoke(value);
		}

		/// <summary>
		/// Set on the first call to GetPreviousProgramVersion, including when the default is used,
		/// so the registry is read at most once while it stays set.
		/// </summary>
		private Version _previousVersion;
		private Version GetPreviousProgramVersion()
		{
			if (_previousVersion != null)
				return _previousVersion;

			// Default returned when the registry value cannot be read or parsed.
			Version res = new Version(4,0,0);
			try
			{
				// Opens a writable subkey of HKEY_LOCAL_MACHINE and reads its PreviousVersion
				// value as a string.
				RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Dratedex\\WALTR", true);
				string s = RegistryHelper.SafeGetValue(key, "PreviousVersion", null, RegistryValueOptions.None).ToString();
				// Version(string) needs two to four numeric parts, such as "5.1.2"; any exception
				// from opening, reading or parsing is swallowed, leaving 4.0.0.
				res = new Version(s);
			}
			catch {}

			_previousVersion = res;
			return res;
		}
	}
}
