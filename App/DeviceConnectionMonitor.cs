/*
 * Keeps a registry of connected Apple devices keyed by UDID, fed by DeviceNotifier connect and
 * disconnect callbacks that are attached only while Apple device support is reported installed.
 * One eagerly created instance exists; its constructor first tries to reach or launch an
 * out-of-process hashing service, then runs RefreshAvailability, which subscribes when support is
 * present. The connect callback registers new devices, reattaches handles to known ones and starts
 * trust pollers, while the disconnect callback detaches handles and either drops the device or
 * reports it as disconnected. A single recursive reader-writer lock guards the registry, the
 * pollers and the subscription flags, and also serialises calls into the hashing service. Most
 * events fire while that write lock is still held.
 */
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member
#pragma warning disable 1573 // Missing XML comment for parameter
using App.Data;
using Common.Core.Logging;
using Common.WinInterop.Helpers;
using Common.WinInterop.ManagedProgram;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;

namespace App
{
    internal sealed class DeviceConnectionMonitor
    {
        /// <summary>
        /// Synchronization
        /// </summary>
        private readonly ReaderWriterLockSlim mDeviceDictionaryLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceConnectionMonitor"/> class.
        /// </summary>
        private DeviceConnectionMonitor()
        {
            // mTrustPollers is assigned before RefreshAvailability runs, because that call may
            // subscribe the connect callback, which reads and writes this dictionary.
            mTrustPollers = new Dictionary<String, DeviceTrustPoller>();

            // This blocks the constructor for about 200 ms while it probes the service connection,
            // and only then is availability refreshed.
            TryStartHashingService();
            RefreshAvailability();
        }

        /// <summary>
        /// The static initializer creates the instance, so the service probe and the device
        /// subscription run on first use of the type.
        /// </summary>
        private static readonly DeviceConnectionMonitor sSharedController = new DeviceConnectionMonitor();


        /// <summary>
        /// When this is null, IsDeviceValid accepts every paired device.
        /// </summary>
        internal Func<DeviceInfo, bool> DeviceValidationCallback { get; set; }

        /// <summary>
        /// ListeningChanged, DeviceAdded, DeviceDisconnected and DeviceRemoved fire inside the
        /// write lock on the thread that raised the notification. DeviceTrusted fires on a
        /// thread-pool thread after the lock is released.
        /// </summary>
        internal event Action<bool> ListeningChanged;
        internal event Action<String> DeviceAdded;
        internal event Action<String> DeviceTrusted;
        internal event Action<DeviceInfo> DeviceDisconnected;
        internal event Action<String> DeviceRemoved;

        internal static DeviceConnectionMonitor Instance
        {
            get
            {
                return sSharedController;
            }
        }


        /// <summary>
        /// True, if device connection notifications are subscribed
        /// </summary>
        internal Boolean IsSubscribed
        {
            get
            {
                return mIsAppSubscribed;
            }
        }

        /// <summary>
        /// True, if at least one waltr supporting devices is connected
        /// </summary>
        internal bool IsAvailable
        {
            get
            {
                return mIsTransferPossible;
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a snapshot, and takes no lock.
        /// </summary>
        internal Dictionary<String, DeviceUploader> Devices
        {
            get
            {
                return mDevicesDictionary;
            }
        }

        /// <summary>
        /// True, if at least one waltr supporting devices is connected
        /// </summary>
        private bool mIsTransferPossible;
        /// <summary>
        /// True, if device connection notifications are subscribed
        /// </summary>
        private bool mIsAppSubscribed;

        /// <summary>
        /// Maps a UDID to at most one DeviceTrustPoller. A poller is disposed when it is replaced
        /// in OnAMDeviceConnected or when OnDeviceTrusted removes it.
        /// </summary>
        private readonly Dictionary<String, DeviceTrustPoller> mTrustPollers;
        /// <summary>
        /// UDID устройство => объект устройство
        /// Синхронизация доступа через мьютекс DevicesDictionaryLock
        /// </summary>
        private readonly Dictionary<String, DeviceUploader> mDevicesDictionary = new Dictionary<String, DeviceUploader>();


        /// <summary>
        /// Синхронизирует состояние out-of-proc хэширующего сервиса
        /// </summary>
        private void TryStartHashingService()
        {
            // The launch thread captures this local, writes it and logs it. The method itself
            // never reads it.
            var isSuccessfull = false;
            ServicesController.Instance.Connect();
            Thread.Sleep(200);
            // If the service answers within the 200 ms wait, no process is launched.
            if (ServicesController.Instance.IsConnected())
                return;

            // The launch runs on its own thread, so the constructor does not wait for the process
            // start or any elevation prompt.
            var taskThread = new Thread(delegate()
            {
                // The resolved path is the install directory, then the x86 subfolder, then
                // AnimationService.exe.
                var animationServicePath = Path.Combine(ExecutablePaths.InstallDirectoryPath, Path.Combine("x86", "AnimationService.exe"));
                var startInfo = new ProcessStartInfo
                {
                    FileName = ExecutablePaths.GetFullPath(animationServicePath),
                    Arguments = "/Start",
                    UseShellExecute = true
                };

                // Windows honours the "runas" verb only with UseShellExecute set to true. It
                // requests elevation when the current user is not an administrator.
                if (!WindowsUsersHelper.IsCurrentUserInRole(WindowsBuiltInRole.Administrator))
                    startInfo.Verb = "runas";

                var process = new Process() { StartInfo = startInfo };
                if (ProcessHelper.SafeStartProcess(process))
                    isSuccessfull = true;

                ProgramBase.Current.Log("Trying to start hashing service. Result : " + isSuccessfull, LogMessageLevel.Warning);
            });
            // The thread is never joined. If the service comes up later, ComputeHash and
            // ComputeChecksum connect to it on demand.
            taskThread.Start();
        }

        /// <summary>
        /// Получает данные из out-of-proc хеширующего процесса
        /// </summary>
        /// <param name="dataToMac">Данные для хеширования</param>
        /// <returns>Хешированные данные</returns>
        public Byte[] ComputeHash(Byte[] dataToMac, Byte[] initVector)
        {

            Boolean lockTaken = false;
            try
            {
                // An exclusive write lock is used rather than a read lock, so service calls never
                // overlap each other or device handling.
                mDeviceDictionaryLock.EnterWriteLock();
                lockTaken = true;

                // This connects lazily for the case where the service was not yet running when the
                // constructor probed it.
                if (!ServicesController.Instance.IsConnected())
                    ServicesController.Instance.Connect();

                return ServicesController.Instance.GetMacBytes(dataToMac, initVector);
            }
            finally
            {
                if (lockTaken)
                {
                    mDeviceDictionaryLock.ExitWriteLock();
                }
            }

        }
        /// <summary>
        /// Returns what the service's DecryptBytes produces for dataToDecrypt and initVector.
        /// Locking and lazy connection work the same as in ComputeHash.
        /// </summary>
        public Byte[] ComputeChecksum(Byte[] dataToDecrypt, Byte[] initVector)
        {

            Boolean lockTaken = false;
            try
            {
                mDeviceDictionaryLock.EnterWriteLock();
                lockTaken = true;

                if (!ServicesController.Instance.IsConnected())
                    ServicesController.Instance.Connect();

                return ServicesController.Instance.DecryptBytes(dataToDecrypt, initVector);
            }
            finally
            {
                if (lockTaken)
                {
                    mDeviceDictionaryLock.ExitWriteLock();
                }
            }

        }


        /// <summary>
        /// Subscribes to device connection and disconnection notifications
        /// </summary>
        /// <returns>True, if subscribed</returns>
        private Boolean ProcessAppSubscription()
        {
            var lockTaken = false;
            try
            {
                // The caller RefreshAvailability already holds this lock, and recursion lets it be
                // entered again.
                mDeviceDictionaryLock.EnterWriteLock();
                lockTaken = true;

                // If support is not installed, nothing is attached and the earlier value of
                // mIsAppSubscribed is returned.
                if (DeviceSupportLocator.IsAppleSupportInstalled())
                {
                    DeviceNotifier.DeviceConnected += OnAMDeviceConnected;
                    DeviceNotifier.DeviceDisconnected += OnAMDeviceDisconnected;
                    DeviceNotifier.Start();
                    mIsAppSubscribed = true;
                }
            }
            catch
            {
                // If Start throws, both handlers are detached so a later attempt does not attach
                // them twice. mIsAppSubscribed keeps its previous value.
                DeviceNotifier.DeviceConnected -= OnAMDeviceConnected;
                DeviceNotifier.DeviceDisconnected -= OnAMDeviceDisconnected;
            }
            finally
            {
                if (lockTaken)
                {
                    mDeviceDictionaryLock.ExitWriteLock();
                }
            }
            return mIsAppSubscribed;
        }

        /// <summary>
        /// Unsubscribes from device connection and disconnection notifications
        /// </summary>
        /// <returns>True, if unsubscribed</returns>
        private Boolean StopAppSubscription()
        {
            var lockTaken = false;
            try
            {
                mDeviceDictionaryLock.EnterWriteLock();
                lockTaken = true;

                // When RefreshAvailability calls this, mIsTransferPossible has just become false,
                // so Stop runs in the branch that swallows exceptions. Only a call made while
                // transfer is still possible lets a Stop failure escape.
                if (mIsTransferPossible)
                {
                    DeviceNotifier.Stop();
                }
                else
                {
                    try
                    {
                        DeviceNotifier.Stop();
                    }
                    catch
                    {
                    }
                }

                // The handlers are detached and the flag is cleared whatever Stop did, so the
                // method always returns true.
                DeviceNotifier.DeviceConnected -= OnAMDeviceConnected;
                DeviceNotifier.DeviceDisconnected -= OnAMDeviceDisconnected;
                mIsAppSubscribed = false;
                return !mIsAppSubscribed;
            }
            finally
            {
                if (lockTaken)
                {
                    mDeviceDictionaryLock.ExitWriteLock();
                }
            }
        }

        private bool IsDeviceValid(DeviceInfo device)
        {
            // The callback is copied to a local so that a concurrent reset to null cannot happen
            // between the check and the call.
            var callback = DeviceValidationCallback;
            if (callback != null)
                return callback(device);
            return true;
        }

        /// <summary>
        /// Subscribes or unsubscribes from device notifications when the availability changes
        /// </summary>
        internal void RefreshAvailability()
        {
            var lockTaken = false;
            try
            {
                mDeviceDictionaryLock.EnterWriteLock();
                lockTaken = true;

                var newIsTransferPossible = DeviceSupportLocator.IsAppleSupportInstalled();

                // Nothing happens unless support availability has changed. The field starts false,
                // so the constructor's call subscribes only when support is installed.
                if (newIsTransferPossible == mIsTransferPossible)
                    return;

                mIsTransferPossible = newIsTransferPossible;

                if (mIsTransferPossible)
                {
                    ProcessAppSubscription();
                }
                else
                {
                    StopAppSubscription();
                }

                // This reports whether the subscription succeeded, not whether support exists. It
                // can be false after a transition to available if Start threw.
                InvokeListeningChanged(IsSubscribed);
            }
            finally
            {
                if (lockTaken)
                {
                    mDeviceDictionaryLock.ExitWriteLock();
                }
            }
        }


        /// <summary>
        /// Вызывается, когда происходит событие AMDeviceConnect
        /// </summary>
        /// <param name="iOSDevice">Объект девайса, подключение которого произошло</param>
        private void OnAMDeviceConnected(DeviceNotification iOSDevice)
        {
            // Handling is delayed by 100 ms before the lock is taken.
            Thread.Sleep(100);

            var lockTaken = false;
            try
            {
                mDeviceDictionaryLock.EnterWriteLock();
                lockTaken = true;

                var pDevice = DeviceInfo.GetOrCreate(iOSDevice.AMDeviceHandle);


                ProgramBase.Current.Log("DevicesController OnAMDeviceConnected: " + pDevice.GetHashCode(), LogMessageLevel.Debug);

                // There are three cases. A paired device accepted by the validation callback is
                // registered. Otherwise a Waltr device is registered and polled for trust.
                // Anything else is released.
                if (pDevice.IsPaired() && IsDeviceValid(pDevice))
                {
                    PrepareDeviceUpdate(pDevice, iOSDevice);
                }
                else
                    if (pDevice.IsWaltrDevice)
                {
                    // PrepareDeviceUpdate releases pDevice when its phone is known already: poll the device kept for it
                    var udid = pDevice.Udid;
                    PrepareDeviceUpdate(pDevice, iOSDevice);
                    DeviceUploader known;
                    // For a new UDID the stored entry wraps pDevice itself. For a known UDID it is
                    // the DeviceInfo registered earlier, which now also holds the new handle.
                    if (udid != null && mDevicesDictionary.TryGetValue(udid, out known))
                    {
                        DeviceTrustPoller stale;
                        // Any earlier poller for the UDID is disposed before the new one replaces
                        // it, which keeps one poller per UDID.
                        if (mTrustPollers.TryGetValue(udid, out stale))
                            stale.Dispose();
                        DeviceTrustPoller poller = new DeviceTrustPoller(known.Device, this.OnDeviceTrusted);
                        mTrustPollers[udid] = poller;
                    }
                }
                else
                {
                    pDevice.Release();
                }

                ProgramBase.Current.Log("DevicesController OnAMDeviceConnected finished: " + pDevice.GetHashCode(), LogMessageLevel.Debug);
            }
            #region catch
            catch
            {
                // Exceptions are logged without their details and otherwise dropped. The finally
                // block still releases the lock.
                ProgramBase.Current.Log("DevicesController OnAMDeviceConnected caught exception.", LogMessageLevel.Debug);
            }
            #endregion
            finally
            {
                if (lockTaken)
                {
                    mDeviceDictionaryLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Callers must hold the write lock, because this method reads and writes
        /// mDevicesDictionary. Both call sites in OnAMDeviceConnected hold it.
        /// </summary>
        private void PrepareDeviceUpdate(DeviceInfo pDevice, DeviceNotification iOSDevice)
        {
            ProgramBase.Current.Log("DevicesController OnAMDeviceConnected device initialized", LogMessageLevel.Info);
            var deviceUDID = pDevice.Udid;
            // A device with a null UDID is released and never registered.
            if (deviceUDID != null)
            {
                ProgramBase.Current.Log("DevicesController OnAMDeviceConnected UDID: " + deviceUDID);

                IMeasurement measurement = new EventMeasurement("WALTR", "Actions", "Device connected", String.Format("{0};sync supported = {1}", pDevice.MachineName, pDevice.IsEnabled), SettingsController.Instance.GetProgramVersion()?.ToString(3), 0);
                WaltrApplication.CurrentApp.TrackMeasurement(measurement);

                DeviceUploader uploader;
                // For a known UDID the new handle is attached to the stored DeviceInfo, the
                // duplicate wrapper is released, and DeviceDisconnected is raised for the stored
                // device instead of DeviceAdded.
                if (mDevicesDictionary.TryGetValue(deviceUDID, out uploader))
                {
                    uploader.Device.SetActiveAMDeviceHandle(iOSDevice.AMDeviceHandle);
                    pDevice.Release();
                    InvokeDeviceDisconnected(uploader.Device);
                }
                else
                {
                    // The dictionary now owns pDevice through its uploader. The cache root is set
                    // and DeviceAdded is raised afterwards, all still under the lock.
                    mDevicesDictionary[deviceUDID] = new DeviceUploader(pDevice);
                    pDevice.CacheRoot = UpdateFolders.GetFullPath("TempDeviceFiles");

                    InvokeDeviceAdded(pDevice.Udid);
                }

            }
            else
            {
                pDevice.Release();
            }
        }


        /// <summary>
        /// Вызывается, когда происходит событие AMDeviceDisconnect
        /// </summary>
        /// <param name="iOSDevice">Объект девайса, отключение которого произошло</param>
        private void OnAMDeviceDisconnected(DeviceNotification iOSDevice)
        {
            var lockTaken = false;
            try
            {
                mDeviceDictionaryLock.EnterWriteLock();
                lockTaken = true;

                // The raw handle value is used only in log messages.
                var deviceHandle = iOSDevice.AMDeviceHandle.DangerousGetHandle().ToInt64();
                ProgramBase.Current.Log("DevicesController OnAMDeviceDisconnected: " + deviceHandle, LogMessageLevel.Debug);

                GoogleAnalytics.MeasurementProtocol.Measurements.EventMeasurement measurement = new EventMeasurement("WALTR", "Actions", "Device disconnected", "Device disconnected", SettingsController.Instance.GetProgramVersion()?.ToString(3), 0);
                WaltrApplication.CurrentApp.TrackMeasurement(measurement);

                String udid = null;
                DeviceUploader uploader = null;
                // This is a linear search over the registered devices for one that owns the
                // disconnected handle, and the first match wins.
                foreach (var entry in mDevicesDictionary)
                {
                    if (entry.Value.Device.IsHandleOwned(iOSDevice.AMDeviceHandle))
                    {
                        udid = entry.Key;
                        uploader = entry.Value;
                        break;
                    }
                }

                // A handle that no registered device owns produces only the log entries and the
                // analytics event.
                if (udid != null && uploader != null)
                {
                    ProgramBase.Current.Log("DevicesController OnAMDeviceDisconnected UDID: " + udid);
                    uploader.Device.RemoveActiveAMDeviceHandle(iOSDevice.AMDeviceHandle);

                    // An ordinary device is dropped. DeviceRemoved fires while the entry is still
                    // in the dictionary, then the device is released and removed. Waltr devices
                    // and update markers stay registered and raise DeviceDisconnected instead.
                    if (!uploader.Device.IsWaltrDevice && !uploader.Device.IsUpdateMarker)
                    {
                        InvokeDeviceRemoved(uploader.Device.Udid);
                        uploader.Device.Release();
                        mDevicesDictionary.Remove(udid);
                    }
                    else
                    {
                        InvokeDeviceDisconnected(uploader.Device);
                    }
                }

                ProgramBase.Current.Log("DevicesController OnAMDeviceDisconnected finished: " + deviceHandle, LogMessageLevel.Debug);
            }
            finally
            {
                if (lockTaken)
                {
                    mDeviceDictionaryLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Called back by DeviceTrustPoller. The work is queued to the thread pool, so the caller
        /// returns without waiting for the write lock.
        /// </summary>
        private void OnDeviceTrusted(String udid)
        {
            var waitCallback = new WaitCallback(delegate(Object state)
            {
                // the same lock as OnAMDeviceConnected, which adds the pollers
                var lockTaken = false;
                try
                {
                    mDeviceDictionaryLock.EnterWriteLock();
                    lockTaken = true;

                    DeviceTrustPoller poller;
                    // The poller is removed and disposed only if it is still registered. A
                    // repeated call for the same UDID finds nothing here, but it still raises
                    // DeviceTrusted.
                    if (mTrustPollers.TryGetValue(udid, out poller))
                    {
                        mTrustPollers.Remove(udid);
                        poller.Dispose();
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        mDeviceDictionaryLock.ExitWriteLock();
                    }
                }
                // This runs after the lock is released, so DeviceTrusted subscribers do not
                // execute under the lock.
                InvokeDeviceTrusted(udid);
            });
            ThreadPool.QueueUserWorkItem(waitCallback);
        }

        private void InvokeDeviceAdded(String udid)
        {
            // Each Invoke method copies the delegate to a local before the null check, so an
            // unsubscribe on another thread cannot null it between the check and the call.
            var handler = DeviceAdded;
            if (handler != null)
                handler(udid);
        }

        private void InvokeDeviceDisconnected(DeviceInfo dev)
        {
            var handler = DeviceDisconnected;
            if (handler != null)
                handler(dev);
        }

        private void InvokeDeviceTrusted(String udid)
        {
            var handler = DeviceTrusted;
            if (handler != null)
                handler(udid);
        }

        private void InvokeDeviceRemoved(String udid)
        {
            var handler = DeviceRemoved;
            if (handler != null)
                handler(udid);
        }

        private void InvokeListeningChanged(bool isListening)
        {
            var handler = ListeningChanged;
            if (handler != null)
                handler(isListening);
        }

        internal bool ContainsDevice(String udid)
        {
            // Unlike GetDevice, this takes no lock. A null udid makes Dictionary.ContainsKey throw
            // ArgumentNullException.
            return mDevicesDictionary.ContainsKey(udid);
        }

        /// <summary>
        /// An unknown UDID, or any exception such as a null udid, leaves both outputs false.
        /// </summary>
        internal void TryGetDeviceState(String udid, out bool isWaltrDevice, out bool isUpdateMarker)
        {
            var lockTaken = false;
            try
            {
                mDeviceDictionaryLock.EnterReadLock();
                lockTaken = true;

                DeviceUploader device;
                if (mDevicesDictionary.TryGetValue(udid, out device))
                {
                    isWaltrDevice = device.Device.IsWaltrDevice;
                    isUpdateMarker = device.Device.IsUpdateMarker;
                }
                else
                {
                    isWaltrDevice = false;
                    isUpdateMarker = false;
                }
            }
            catch
            {
                isWaltrDevice = false;
                isUpdateMarker = false;
            }
            finally
            {
                if (lockTaken)
                {
                    mDeviceDictionaryLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown UDID. A null udid makes TryGetValue throw
        /// ArgumentNullException, which is caught here and also yields null.
        /// </summary>
        internal DeviceUploader GetDevice(String udid)
        {
            var lockTaken = false;
            try
            {
                mDeviceDictionaryLock.EnterReadLock();
                lockTaken = true;

                DeviceUploader device;
                if (!mDevicesDictionary.TryGetValue(udid, out device))
                    return null;

                return device;
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            finally
            {
                if (lockTaken)
                {
                    mDeviceDictionaryLock.ExitReadLock();
                }
            }
        }

        protected internal DeviceFlags GetFlags(String udid)
        {
            // This treats the device as not current.
            return GetFlags(udid, false);
        }

        protected internal DeviceFlags GetFlags(String udid, bool isCurrent)
        {
            bool isWaltrDevice, isUpdateMarker;
            // The device state is read through the singleton, which is the same object as this,
            // under its read lock.
            Instance.TryGetDeviceState(udid, out isWaltrDevice, out isUpdateMarker);
            return GetFlags(isWaltrDevice, isUpdateMarker, isCurrent);
        }

        /// <summary>
        /// Each true argument adds one flag. For example, isWaltrDevice true, isUpdateMarker false
        /// and isCurrent true give Current | WaltrDevice, and all false gives None.
        /// </summary>
        protected internal DeviceFlags GetFlags(bool isWaltrDevice, bool isUpdateMarker, bool isCurrent)
        {
            var flags = DeviceFlags.None;
            if (isCurrent)
                flags |= DeviceFlags.Current;
            if (isWaltrDevice)
                flags |= DeviceFlags.WaltrDevice;
            if (isUpdateMarker)
                flags |= DeviceFlags.UpdateMarker;
            return flags;
        }
    }
}
#pragma warning restore 1591 // Missing XML comment for publicly visible type or member
#pragma warning restore 1573 // Missing XML comment for parameter
