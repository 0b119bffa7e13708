using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace App.Data
{
	/// <summary>
	/// Creating a device, its connection and session, and the services it hands out.
	/// </summary>
	public sealed partial class DeviceInfo
	{
		private static readonly List<DeviceInfo> instances = new List<DeviceInfo>();
		private readonly Dictionary<string, AfcClient> entries = new Dictionary<string, AfcClient>();
		private NotificationProxy watcher;
		private string udid;
		private string machineName, productName, productVersion, companyName, fileVersion;
		private string copyright, trademark, description, internalName, originalFileName;

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCopyDeviceIdentifier", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr AMDeviceCopyDeviceIdentifier(DeviceHandle device);

		/// <summary>
		/// The device that owns the handle, or a new one for it.
		/// </summary>
		public static DeviceInfo GetOrCreate(DeviceHandle handle)
		{
			lock (instances)
			{
				foreach (DeviceInfo device in instances)
				{
					if (!device.IsDisposed && device.IsHandleOwned(handle))
						return device;
				}
				DeviceInfo created = new DeviceInfo(handle);
				instances.Add(created);
				return created;
			}
		}

		/// <summary>
		/// The first handle fills the primary slot, a later one the secondary slot.
		/// </summary>
		private void AssignHandleCore(DeviceHandle handle)
		{
			if (!primaryHandle.IsValid)
				primaryHandle = handle;
			else
				secondaryHandle = handle;
			ComputeHash();
			isConnected = ActiveHandle.IsValid;
		}

		public void SetActiveAMDeviceHandle(DeviceHandle handle)
		{
			Invoke(new Action<DeviceHandle>(AssignHandleCore), handle);
		}

		public void RemoveActiveAMDeviceHandle(DeviceHandle handle)
		{
			Invoke(new Action<DeviceHandle>(RemoveHandleCore), handle);
		}

		private void RemoveHandleCore(DeviceHandle handle)
		{
			IntPtr p = handle.DangerousGetHandle();
			// A handle is dropped, not closed: the same handle object may be held by another device
			// (a reconnect hands it over), and it releases the device once nothing holds it.
			if (primaryHandle.DangerousGetHandle() == p)
				primaryHandle = new DeviceHandle();
			if (secondaryHandle.DangerousGetHandle() == p)
				secondaryHandle = new DeviceHandle();
			ComputeHash();
			isConnected = ActiveHandle.IsValid;
		}

		/// <summary>
		/// Connects, checks the pairing and starts a session; DisconnectCore undoes it. With askToPair, a
		/// device not paired yet is asked to pair, so that it shows its trust prompt.
		/// </summary>
		private bool TryVerifyCore(bool askToPair = false)
		{
			DeviceHandle handle = ActiveHandle;
			if (!handle.IsValid || AMDeviceConnect(handle) != 0)
				return false;
			pairingResult = (AMDeviceIsPaired(handle) || askToPair && AMDevicePair(handle) == 0) && AMDeviceValidatePairing(handle) == 0;
			if (pairingResult == true && AMDeviceStartSession(handle) == 0)
				return true;
			AMDeviceDisconnect(handle);
			return false;
		}

		private void DisconnectCore()
		{
			DeviceHandle handle = ActiveHandle;
			if (handle.IsValid)
			{
				AMDeviceStopSession(handle);
				AMDeviceDisconnect(handle);
			}
		}

		public bool IsPaired()
		{
			return Invoke<bool>(new Common.Core.Func<bool>(IsPairedCore));
		}

		private bool IsPairedCore()
		{
			DeviceHandle handle = ActiveHandle;
			if (!handle.IsValid || AMDeviceConnect(handle) != 0)
				return false;
			pairingResult = AMDeviceIsPaired(handle);
			AMDeviceDisconnect(handle);
			return pairingResult.Value;
		}

		/// <summary>
		/// True once the user has trusted this computer on the device; one not paired yet is asked to pair.
		/// </summary>
		public bool ValidatePairing()
		{
			return Invoke<bool>(new Common.Core.Func<bool>(ValidatePairingCore));
		}

		private bool ValidatePairingCore()
		{
			bool valid = TryVerifyCore(true);
			if (valid)
				DisconnectCore();
			return valid;
		}

		/// <summary>
		/// A device seen untrusted that has not been trusted since: it is waited for, also while it reconnects.
		/// </summary>
		public bool IsWaltrDevice => pairingResult == false;

		/// <summary>
		/// Nothing in this source marks a device as being updated.
		/// </summary>
		public bool IsUpdateMarker => false;

		/// <summary>
		/// The device's unique identifier; it also names the device's cache folder.
		/// </summary>
		public string Udid => Invoke<string>(new Common.Core.Func<string>(ReadUdid));

		private string CacheFolderName => ReadUdid();

		private string ReadUdid()
		{
			if (udid == null && ActiveHandle.IsValid)
			{
				try
				{
					udid = CoreFoundation.CFStringToString(AMDeviceCopyDeviceIdentifier(ActiveHandle), true);
				} catch { }
			}
			return udid;
		}

		private bool? IsVersionAboveFive => CheckVersionAboveFive();

		/// <summary>
		/// Null while the device's version cannot be read.
		/// </summary>
		private bool? CheckVersionAboveFive()
		{
			string version = ReadProductVersion();
			int dot;
			int major;
			if (version == null)
				return null;
			dot = version.IndexOf('.');
			if (!int.TryParse(dot < 0 ? version : version.Substring(0, dot), out major))
				return null;
			return major > 5;
		}

		private NotificationProxy GetWatcher()
		{
			if (watcher == null && TryVerifyCore())
			{
				try
				{
					watcher = NotificationProxy.Create(this);
				} catch { }
				DisconnectCore();
				if (watcher != null)
					watcher.NotificationReceived += HandleStateChange;
			}
			return watcher;
		}

		private AfcClient FindEntry(string id)
		{
			AfcClient client;
			return entries.TryGetValue(id, out client) ? client : null;
		}

		/// <summary>
		/// The open AFC client for the service or app id, opened within a session when there is none yet.
		/// </summary>
		public AfcClient ResolveEntry(string id)
		{
			return Invoke<AfcClient, string>(new Common.Core.Func<AfcClient, string>(ResolveEntryCore), id);
		}

		private AfcClient ResolveEntryCore(string id)
		{
			AfcClient client = FindEntry(id);
			if (client == null && TryVerifyCore())
			{
				try
				{
					client = AfcClient.Open(this, id);
				} catch { }
				DisconnectCore();
				if (client != null)
					entries[id] = client;
			}
			return client;
		}

		/// <summary>
		/// The AFC volume's information (sizes in bytes under FSTotalBytes and FSFreeBytes); null on failure.
		/// </summary>
		public Dictionary<string, string> GetDiskUsage()
		{
			AfcClient client = ResolveEntry(AfcClient.AfcServiceName);
			return client == null ? null : client.GetDeviceInfo();
		}

		public static long GetTotalDiskCapacity(Dictionary<string, string> diskUsage)
		{
			return ReadSize(diskUsage, "FSTotalBytes");
		}

		public static long GetFreeDiskSpace(Dictionary<string, string> diskUsage)
		{
			return ReadSize(diskUsage, "FSFreeBytes");
		}

		private static long ReadSize(Dictionary<string, string> diskUsage, string key)
		{
			string text;
			long size;
			if (diskUsage != null && diskUsage.TryGetValue(key, out text) && long.TryParse(text, out size))
				return size;
			return -1;
		}

		/// <summary>
		/// Ends the device: its handles are released and its worker stops.
		/// </summary>
		public void Release()
		{
			lock (instances)
			{
				instances.Remove(this);
			}
			if (isDisposed)
				return;
			try
			{
				Invoke(new Common.Core.Action(ReleaseCore));
			} catch { }
			isDisposed = true;
			workerDispatcher.InvokeShutdown();
		}

		private void ReleaseCore()
		{
			if (watcher != null)
				watcher.Shutdown();
			watcher = null;
			entries.Clear();
			primaryHandle = new DeviceHandle();
			secondaryHandle = new DeviceHandle();
			isConnected = false;
		}
	}
}
