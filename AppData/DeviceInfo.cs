using System;
using Common.Core;
namespace App.Data {
	public sealed partial class DeviceInfo {
		/// <summary>
		/// Dispatcher that every Invoke call runs on. While it is null or its shutdown has started,
		/// Invoke throws InvalidOperationException instead of running the delegate.
		/// </summary>
		private System.Windows.Threading.Dispatcher workerDispatcher;
		private int retryCount;
		private bool isConnected;
		/// <summary>
		/// Invoke checks this first, so once it is set every dispatcher-routed call throws
		/// ObjectDisposedException. IsDisposed reads it directly without going through the
		/// dispatcher.
		/// </summary>
		private bool isDisposed;
		private int sessionDepth;
		private AfcFile currentState;
		private AfcFile indexFile;
		private Common.Core.Action connectedHandlers;
		private Common.Core.Action disconnectedHandlers;
		private Common.Core.Action onReady;
		private System.Collections.Generic.Dictionary<string, AppInfo> appCache;
		private Common.Core.Action<DeviceInfo, AppInfo> onItemChanged;
		private Common.Core.Action<DeviceInfo, AppInfo> onItemUpdated;
		private DeviceMonitor monitor;
		private bool? pairingResult;
		private System.Action<System.Exception> errorCallback;
		private int hashCode;
		private string deviceText00;
		private string deviceText01;
		private string deviceText02;
		private string deviceText03;
		private string deviceText04;
		private string deviceText05;
		private string deviceText06;
		private string deviceText07;
		private string deviceText08;
		private string deviceText09;
		private string deviceValue00;
		private string deviceValue01;
		private string deviceValue02;
		private string deviceValue03;
		private string deviceValue04;
		private string deviceValue05;
		private string deviceValue06;
		private string deviceValue07;
		private string deviceValue08;
		private string deviceValue09;
		private string deviceValue10;
		private string deviceValue11;
		private string deviceValue12;
		private string deviceValue13;
		private string deviceValue14;
		private string deviceValue15;
		private string deviceValue16;
		private string deviceValue17;
		private string deviceValue18;
		private string deviceValue19;
		private string deviceValue20;
		private string deviceValue21;
		private string deviceValue22;
		private string deviceValue23;
		private string errorText;
		private string infoText00;
		private string infoText01;
		private string infoText02;
		private string infoText03;
		private string infoText04;
		private string infoText05;
		private string infoText06;
		private string infoText07;
		private string infoText08;
		private string infoText09;
		private string infoText10;
		private string infoText11;
		private string infoText12;
		private string infoText13;
		private string infoText14;
		private string infoText15;
		private string infoText16;
		private string infoText17;
		private string infoText18;
		private string infoText19;
		private string infoText20;
		private string serialNumber;
		/// <summary>
		/// Cdecl P/Invoke bindings into iTunesMobileDevice.dll. Each is mapped by an explicit
		/// EntryPoint to the native export of the same name.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceConnect", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMDeviceConnect(DeviceHandle device);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceDisconnect", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMDeviceDisconnect(DeviceHandle device);
		/// <summary>
		/// With no MarshalAs attribute, the bool return is marshalled as a 4-byte Win32 BOOL, so
		/// the export is read as an int-sized value.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceIsPaired", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern bool AMDeviceIsPaired(DeviceHandle device);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDevicePair", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMDevicePair(DeviceHandle device);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceValidatePairing", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMDeviceValidatePairing(DeviceHandle device);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartSession", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMDeviceStartSession(DeviceHandle device);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStopSession", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMDeviceStopSession(DeviceHandle device);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceGetInterfaceType", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern HandleSlot AMDeviceGetInterfaceType(DeviceHandle device);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCopyValue", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern IntPtr AMDeviceCopyValue(DeviceHandle device, IntPtr domain, IntPtr key);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSetValue", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMDeviceSetValue(DeviceHandle device, IntPtr domain, IntPtr key, IntPtr value);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceLookupApplications", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMDeviceLookupApplications(DeviceHandle device, IntPtr options, out IntPtr result);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCreateWakeupToken", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMDeviceCreateWakeupToken(DeviceHandle device, int flags, out IntPtr token);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceWakeupUsingToken", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMDeviceWakeupUsingToken(IntPtr token, double timeout);
		[System.Runtime.InteropServices.DllImport("iTunesMobileDevice.dll", EntryPoint = "AMSInitialize", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern int AMSInitialize(DeviceHandle device);
		/// <summary>
		/// ActiveHandle prefers primaryHandle and falls back to secondaryHandle only when the
		/// primary is not valid. Both start as fresh DeviceHandle instances, so neither field is
		/// null after construction.
		/// </summary>
		private DeviceHandle primaryHandle = new DeviceHandle();
		private DeviceHandle secondaryHandle = new DeviceHandle();
		private System.Collections.Generic.Dictionary<int, string> errorMessages = new System.Collections.Generic.Dictionary<int, string>();
		/// <summary>
		/// Root of the per-device cache; the device folder is this path joined with CacheFolderName.
		/// </summary>
		private string cacheRoot = Common.WinInterop.Helpers.TempDirHelper.TempDirectoryPath;
		/// <summary>
		/// These nullable flags start as null, a third state distinct from true and false until
		/// code assigns them.
		/// </summary>
		private bool? primaryReady = default(System.Nullable<bool>);
		private bool? secondaryReady = default(System.Nullable<bool>);
		private bool? primaryPaired = default(System.Nullable<bool>);
		private bool? secondaryPaired = default(System.Nullable<bool>);
		private bool isEnabled = true;
		/// <summary>
		/// Holds no service yet, and a weak reference never keeps the service alive.
		/// </summary>
		private System.WeakReference uninstallServiceReference = new System.WeakReference(null);
		/// <summary>
		/// Creates the monitor before AssignHandleCore and starts the worker thread last. The
		/// constructor therefore returns only after the wait inside StartWorkerThread ends.
		/// </summary>
		private DeviceInfo(DeviceHandle handle) {
			this.monitor = new DeviceMonitor(this);
			this.AssignHandleCore(handle);
			this.StartWorkerThread();
		}
		/// <summary>
		/// Runs the runner's RunDispatcher on a dedicated thread and blocks the calling thread on
		/// the runner's AutoResetEvent. StartWorkerThread returns only once Completion is
		/// signalled; if it never is, construction does not return.
		/// </summary>
		private void StartWorkerThread() {
			DeviceInfo.DispatcherRunner runner = new DeviceInfo.DispatcherRunner() {
				Owner = this, 
				Completion = new System.Threading.AutoResetEvent(false)
			};
			System.Threading.Thread thread = new System.Threading.Thread(runner.RunDispatcher);
			// A background thread does not keep the process alive after all foreground threads
			// have ended.
			thread.IsBackground = true;
			thread.Name = StringTable.GetString(1);
			thread.Start();
			runner.Completion.WaitOne();
		}
		/// <summary>
		/// Runs a delegate synchronously on the worker dispatcher and returns its result. The typed
		/// Invoke overloads and the dispatcher-backed properties all funnel through here.
		/// </summary>
		public object Invoke(System.Delegate method, params object[] args) {
			if (isDisposed) {
				throw new System.ObjectDisposedException(StringTable.GetString(46) + this.GetHashCode() + StringTable.GetString(67));
			}
			// A missing dispatcher or one whose shutdown has started is rejected: Dispatcher.Invoke
			// would return null without running the delegate.
			if (workerDispatcher == null || workerDispatcher.HasShutdownStarted) {
				throw new System.InvalidOperationException(StringTable.GetString(70));
			}
			// On the dispatcher thread the delegate runs directly through DynamicInvoke, which
			// wraps any exception thrown by the target in TargetInvocationException. A null method
			// yields null without error.
			if (workerDispatcher.CheckAccess()) {
				if (method != null) {
					// Null and empty args are normalised to an empty array, so parameterless
					// delegates are called the same way in both cases.
					if (args == null || args.Length == 0) {
						return method.DynamicInvoke(new object[0]);
					}
					return method.DynamicInvoke(args);
				}
				return null;
			}
			// Off the dispatcher thread, args are mapped onto Dispatcher.Invoke overloads: no
			// argument, a single argument, or a first argument plus an array of the rest.
			if (args == null || args.Length == 0) {
				return workerDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, method);
			}
			if (args.Length == 1) {
				return workerDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, method, args[0]);
			}
			// Splits off the first argument. For example, args {a, b, c} becomes args[0] = a and
			// array {b, c}, which Dispatcher.Invoke recombines into a three-argument call.
			object[] array = new object[args.Length - 1];
			System.Array.Copy(args, 1, array, 0, array.Length);
			return workerDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, method, args[0], array);
		}
		/// <summary>
		/// Each typed overload packs its arguments into an object array for the core Invoke. Where
		/// a result is expected, the returned object is cast to TResult.
		/// </summary>
		public void Invoke(Common.Core.Action method) {
			this.Invoke(method, new object[0]);
		}
		/// <summary>
		/// The CacheRoot setter uses this overload to run SetCacheRoot with the new value on the
		/// worker.
		/// </summary>
		public void Invoke<T>(System.Action<T> method, T arg) {
			this.Invoke(method, new object[] {
				arg
			});
		}
		public TResult Invoke<TResult>(Common.Core.Func<TResult> method) {
			return (TResult)(this.Invoke(method, new object[0]));
		}
		public TResult Invoke<TResult, T>(Common.Core.Func<TResult, T> method, T arg) {
			return (TResult)(this.Invoke(method, new object[] {
				arg
			}));
		}
		public TResult Invoke<TResult, T1, T2>(Common.Core.Func<TResult, T1, T2> method, T1 arg1, T2 arg2) {
			return (TResult)(this.Invoke(method, new object[] {
				arg1,
				arg2
			}));
		}
		public TResult Invoke<TResult, T1, T2, T3>(Common.Core.Func<TResult, T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3) {
			return (TResult)(this.Invoke(method, new object[] {
				arg1,
				arg2,
				arg3
			}));
		}
		public TResult Invoke<TResult, T1, T2, T3, T4>(Common.Core.Func<TResult, T1, T2, T3, T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4) {
			return (TResult)(this.Invoke(method, new object[] {
				arg1,
				arg2,
				arg3,
				arg4
			}));
		}
		public TResult Invoke<TResult, T1, T2, T3, T4, T5>(Common.Core.Func<TResult, T1, T2, T3, T4, T5> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5) {
			return (TResult)(this.Invoke(method, new object[] {
				arg1,
				arg2,
				arg3,
				arg4,
				arg5
			}));
		}
		/// <summary>
		/// Unlike the public readiness properties, this is not routed through the dispatcher. It
		/// returns secondaryHandle whenever primaryHandle is invalid, even if secondaryHandle is
		/// invalid too.
		/// </summary>
		internal DeviceHandle ActiveHandle {
			get {
				if (!this.primaryHandle.IsValid) {
					return this.secondaryHandle;
				}
				return this.primaryHandle;
			}
		}
		/// <summary>
		/// IsPrimaryReady, IsSecondaryReady and IsConnected evaluate their checks on the worker
		/// thread via Invoke. They therefore throw once the object is disposed or the dispatcher is
		/// unavailable.
		/// </summary>
		public bool IsPrimaryReady {
			get {
				return this.Invoke<bool>(new Common.Core.Func<bool>(this.CheckPrimaryReady));
			}
		}
		private bool CheckPrimaryReady() {
			return this.primaryHandle.IsValid;
		}
		public bool IsSecondaryReady {
			get {
				return this.Invoke<bool>(new Common.Core.Func<bool>(this.CheckSecondaryReady));
			}
		}
		private bool CheckSecondaryReady() {
			return this.secondaryHandle.IsValid;
		}
		public bool IsConnected {
			get {
				return this.Invoke<bool>(new Common.Core.Func<bool>(this.CheckConnected));
			}
		}
		public bool IsDisposed {
			get {
				return this.isDisposed;
			}
		}
		public string CacheRoot {
			get {
				return this.Invoke<string>(new Common.Core.Func<string>(this.GetCacheRoot));
			}
			set {
				this.Invoke<string>(new System.Action<string>(this.SetCacheRoot), value);
			}
		}
		/// <summary>
		/// Resolves the device folder on the worker thread and creates it if it is missing. The
		/// result is null when creation fails or the path is empty.
		/// </summary>
		public System.IO.DirectoryInfo GetDeviceDirectory() {
			return this.Invoke<System.IO.DirectoryInfo>(new Common.Core.Func<System.IO.DirectoryInfo>(this.ResolveDeviceDirectory));
		}
		private System.IO.DirectoryInfo ResolveDeviceDirectory() {
			// Path.Combine yields CacheFolderName alone when that name is a rooted path; otherwise
			// it is appended to cacheRoot.
			string text = System.IO.Path.Combine(this.cacheRoot, this.CacheFolderName);
			return DeviceInfo.EnsureDirectory(text, true);
		}
		/// <summary>
		/// Returns the directory when it exists, or creates it first when create is true. It
		/// returns null for a null or empty path, for a missing directory when create is false, and
		/// for any exception raised along the way, such as invalid path characters or denied
		/// access.
		/// </summary>
		private static System.IO.DirectoryInfo EnsureDirectory(string path, bool create) {
			System.IO.DirectoryInfo result;
			try {
				if (!string.IsNullOrEmpty(path)) {
					System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(path);
					if (directoryInfo.Exists) {
						result = directoryInfo;
					} else {
						if (create) {
							directoryInfo.Create();
							result = directoryInfo;
						} else {
							result = null;
						}
					}
				} else {
					result = null;
				}
			} catch {
				result = null;
			}
			return result;
		}
	}
}
