using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.Threading;

namespace App.Data
{
	public sealed partial class DeviceInfo
	{
		public event Common.Core.Action<DeviceInfo, AppInfo> BackgroundChanged
		{
			add
			{
				// Lock-free subscribe: if another thread swapped the field between the read and
				// the exchange, the loop retries with the newer list, so no subscription is lost.
				Common.Core.Action<DeviceInfo, AppInfo> current = onItemChanged, previous;
				do
				{
					previous = current;
					current = Interlocked.CompareExchange(ref onItemChanged, (Common.Core.Action<DeviceInfo, AppInfo>)Delegate.Combine(previous, value), previous);
				} while (!ReferenceEquals(current, previous));
			}
			remove
			{
				Common.Core.Action<DeviceInfo, AppInfo> current = onItemChanged, previous;
				do
				{
					previous = current;
					current = Interlocked.CompareExchange(ref onItemChanged, (Common.Core.Action<DeviceInfo, AppInfo>)Delegate.Remove(previous, value), previous);
				} while (!ReferenceEquals(current, previous));
			}
		}

		private void RaiseChanged(AppInfo value)
		{
			// Copying to a local means an unsubscribe on another thread between the null check and
			// the call cannot null the delegate.
			var handler = onItemChanged;
			if (handler == null)
				return;
			// Each raise starts its own background thread, so handlers run off the caller's
			// thread, two raises may run concurrently or out of order, and a pending handler does
			// not keep the process alive.
			Thread thread = new Thread(delegate ()
			{
				handler(this, value);
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public event Common.Core.Action<DeviceInfo, AppInfo> Updated
		{
			add
			{
				Common.Core.Action<DeviceInfo, AppInfo> current = onItemUpdated, previous;
				do
				{
					previous = current;
					current = Interlocked.CompareExchange(ref onItemUpdated, (Common.Core.Action<DeviceInfo, AppInfo>)Delegate.Combine(previous, value), previous);
				} while (!ReferenceEquals(current, previous));
			}
			remove
			{
				Common.Core.Action<DeviceInfo, AppInfo> current = onItemUpdated, previous;
				do
				{
					previous = current;
					current = Interlocked.CompareExchange(ref onItemUpdated, (Common.Core.Action<DeviceInfo, AppInfo>)Delegate.Remove(previous, value), previous);
				} while (!ReferenceEquals(current, previous));
			}
		}

		private void RaiseUpdated(AppInfo value)
		{
			var handler = onItemUpdated;
			if (handler == null)
				return;
			Thread thread = new Thread(delegate ()
			{
				handler(this, value);
			});
			thread.IsBackground = true;
			thread.Start();
		}

		internal AppUninstallService GetUninstallService()
		{
			return Invoke<AppUninstallService>(new Common.Core.Func<AppUninstallService>(CreateUninstallService));
		}

		private AppUninstallService CreateUninstallService()
		{
			// A cached handle is returned as is; only when none is stored is verification
			// attempted.
			var service = (AppUninstallService)uninstallServiceReference.Target;
			if (service == null)
			{
				try
				{
					if (TryVerifyCore())
						service = AppUninstallService.Create(this);
					else
						service = null;
				} catch (Exception)
				{
					service = null;
				}
				// Refresh runs whether or not a handle was created, before the result is stored. A
				// stored null lets the next call try again.
				DisconnectCore();
				uninstallServiceReference.Target = service;
			}
			return service;
		}

		internal HostConnection Backend => monitor;

		public bool IsRunning()
		{
			return Invoke<bool>(new Common.Core.Func<bool>(EvaluateRunning));
		}

		private bool EvaluateRunning()
		{
			// Short-circuit: Connect is only attempted when the version check returns true; false
			// or null skips it.
			return CheckVersionAboveFive() == true && monitor.Connect();
		}

		public bool SendFileProgress(double progress, string fileName, string message)
		{
			return Invoke<bool, double, string, string>(new Common.Core.Func<bool, double, string, string>(SendProgressCore), progress, fileName, message);
		}

		private bool SendProgressCore(double progress, string fileName, string message)
		{
			// Returns false without sending when there is no backend or it is not connected.
			return Backend != null && Backend.IsConnected && Backend.SendFileProgress(progress, fileName, message);
		}

		public bool CanStart()
		{
			return Invoke<bool>(new Common.Core.Func<bool>(CanStartCore));
		}

		private bool CanStartCore()
		{
			// When the version is not known to be above five and the primary is ready, start is
			// allowed without touching the host link. Otherwise the keep-alive must be suspended
			// successfully; StartBackend resumes it.
			if (IsVersionAboveFive != true && IsPrimaryReady)
				return true;
			return EvaluateRunning() && monitor.SuspendKeepAlive();
		}

		public void StartBackend()
		{
			Invoke(new Common.Core.Action(ResumeBackend));
		}

		private void ResumeBackend()
		{
			monitor.ResumeKeepAlive();
		}

		public bool IsEnabled
		{
			get
			{
				return Invoke<bool>(new Common.Core.Func<bool>(IsEnabledCore));
			}
		}

		private bool IsEnabledCore()
		{
			// A stored pairing result takes precedence over the live connection state.
			if (pairingResult.HasValue)
				return pairingResult.Value;
			if (monitor.IsConnected || CheckVersionAboveFive() == true)
				return HostConnection.IsSupported;
			return false;
		}

		private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			// Handled is not set here, so the exception keeps its default dispatcher handling.
			RaiseUnhandledError(e.Exception);
		}

		public event Action<Exception> UnhandledError
		{
			add
			{
				Action<Exception> current = errorCallback, previous;
				do
				{
					previous = current;
					current = Interlocked.CompareExchange(ref errorCallback, (Action<Exception>)Delegate.Combine(previous, value), previous);
				} while (!ReferenceEquals(current, previous));
			}
			remove
			{
				Action<Exception> current = errorCallback, previous;
				do
				{
					previous = current;
					current = Interlocked.CompareExchange(ref errorCallback, (Action<Exception>)Delegate.Remove(previous, value), previous);
				} while (!ReferenceEquals(current, previous));
			}
		}

		private void RaiseUnhandledError(Exception exception)
		{
			var handler = errorCallback;
			if (handler != null)
				handler(exception);
		}

		public override bool Equals(object obj)
		{
			var x = obj as DeviceInfo;
			if (ReferenceEquals(x, null))
				return false;
			// Equality is decided by the cached hash alone, not by comparing the handles directly.
			return x.GetHashCode() == GetHashCode();
		}

		private void ComputeHash()
		{
			// XOR of the valid handle values; invalid handles contribute nothing, so two invalid
			// handles give 0. Handles 16 and 32 give 16 ^ 32 = 48, and swapping them gives the
			// same value.
			int h = 0;
			var primary = primaryHandle;
			var secondary = secondaryHandle;
			if (!primary.IsInvalid)
				unchecked {
					h ^= primary.DangerousGetHandle().ToInt64().GetHashCode();
				}
			if (!secondary.IsInvalid)
				unchecked
				{
					h ^= secondary.DangerousGetHandle().ToInt64().GetHashCode();
				}
			hashCode = h;
		}

		public override int GetHashCode()
		{
			// Returns the value stored by ComputeHash; it changes only when ComputeHash runs
			// again.
			return hashCode;
		}

		public static bool operator ==(DeviceInfo x, DeviceInfo y)
		{
			bool xr = ReferenceEquals(x, null), yr = ReferenceEquals(y, null);
			if (xr && yr)
				return true;
			// Only the left side needs a null check; Equals returns false for a null argument.
			if (xr)
				return false;
			return x.Equals(y);
		}

		public static bool operator !=(DeviceInfo x, DeviceInfo y)
		{
			return !(x == y);
		}

		public override string ToString()
		{
			return string.Format(StringTable.Get(2658), base.ToString(), primaryHandle.DangerousGetHandle(), secondaryHandle.DangerousGetHandle());
		}

		public bool IsHandleOwned(DeviceHandle handle)
		{
			return Invoke<bool, DeviceHandle>(new Common.Core.Func<bool, DeviceHandle>(MatchesHandle), handle);
		}
		public bool MatchesHandle(DeviceHandle handle)
		{
			// Compares raw pointer values on the calling thread; handle must not be null.
			// IsHandleOwned is the wrapper that goes through Invoke.
			var p = handle.DangerousGetHandle();
			if (primaryHandle.DangerousGetHandle() == p || secondaryHandle.DangerousGetHandle() == p)
				return true;
			return false;
		}

		public string MachineName
		{
			get
			{
				return Invoke<string>(new Common.Core.Func<string>(ReadMachineName));
			}
		}

		private string ReadMachineName()
		{
			// Lazy cache: an exception or a null or empty reply leaves the field null so the next
			// read queries the device again; a non-empty value is kept for good.
			if (machineName == null)
			{
				string tmp = null;
				try
				{
					tmp = CoreFoundation.CFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(2733))), true);
				} catch { }
				if (!string.IsNullOrEmpty(tmp))
					machineName = tmp;
			}
			return machineName;
		}

		public string ProductName
		{
			get
			{
				return Invoke<string>(new Common.Core.Func<string>(ReadProductName));
			}
		}

		private string ReadProductName()
		{
			if (productName == null)
			{
				string tmp = null;
				try
				{
					tmp = CoreFoundation.CFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(2772))), true);
				} catch { }
				if (!string.IsNullOrEmpty(tmp))
					productName = tmp;
			}
			return productName;
		}

		public string ProductVersion
		{
			get
			{
				return Invoke<string>(new Common.Core.Func<string>(ReadProductVersion));
			}
		}

		private string ReadProductVersion()
		{
			if (productVersion == null)
			{
				string tmp = null;
				try
				{
					tmp = CoreFoundation.CFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(2827))), true);
				} catch { }
				if (!string.IsNullOrEmpty(tmp))
					productVersion = tmp;
			}
			return productVersion;
		}

		public string CompanyName
		{
			get
			{
				return Invoke<string>(new Common.Core.Func<string>(ReadCompanyName));
			}
		}

		private string ReadCompanyName()
		{
			if (companyName == null)
			{
				string tmp = null;
				try
				{
					tmp = CoreFoundation.CFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(2868))), true);
				} catch { }
				if (!string.IsNullOrEmpty(tmp))
					companyName = tmp;
			}
			return companyName;
		}

		public string FileVersion
		{
			get
			{
				return Invoke<string>(new Common.Core.Func<string>(ReadFileVersion));
			}
		}

		private string ReadFileVersion()
		{
			if (fileVersion == null)
			{
				string tmp = null;
				try
				{
					tmp = CoreFoundation.CFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(2903))), true);
				} catch { }
				if (!string.IsNullOrEmpty(tmp))
					fileVersion = tmp;
			}
			return fileVersion;
		}

		public string Copyright
		{
			get
			{
				return Invoke<string>(new Common.Core.Func<string>(ReadCopyright));
			}
		}

		private string ReadCopyright()
		{
			if (copyright == null)
			{
				string tmp = null;
				try
				{
					tmp = CoreFoundation.CFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(2934))), true);
				} catch { }
				if (!string.IsNullOrEmpty(tmp))
					copyright = tmp;
			}
			return copyright;
		}

		public string Trademark
		{
			get
			{
				return Invoke<string>(new Common.Core.Func<string>(ReadTrademark));
			}
		}

		private string ReadTrademark()
		{
			if (trademark == null)
			{
				string tmp = null;
				try
				{
					tmp = CoreFoundation.CFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(2945))), true);
				} catch { }
				if (!string.IsNullOrEmpty(tmp))
					trademark = tmp;
			}
			return trademark;
		}

		public string Description
		{
			get
			{
				return Invoke<string>(new Common.Core.Func<string>(ReadDescription));
			}
		}

		private string ReadDescription()
		{
			if (description == null)
			{
				string tmp = null;
				try
				{
					tmp = CoreFoundation.CFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(2970))), true);
				} catch { }
				if (!string.IsNullOrEmpty(tmp))
					description = tmp;
			}
			return description;
		}

		public string InternalName
		{
			get
			{
				return Invoke<string>(new Common.Core.Func<string>(ReadInternalName));
			}
		}

		private string ReadInternalName()
		{
			if (internalName == null)
			{
				string tmp = null;
				try
				{
					tmp = CoreFoundation.CFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(3025))), true);
				} catch { }
				if (!string.IsNullOrEmpty(tmp))
					internalName = tmp;
			}
			return internalName;
		}

		public string OriginalFileName
		{
			get
			{
				return Invoke<string>(new Common.Core.Func<string>(ReadOriginalFileName));
			}
		}

		private string ReadOriginalFileName()
		{
			if (originalFileName == null)
			{
				string tmp = null;
				try
				{
					tmp = CoreFoundation.CFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(3062))), true);
				} catch { }
				if (!string.IsNullOrEmpty(tmp))
					originalFileName = tmp;
			}
			return originalFileName;
		}
	}
}
