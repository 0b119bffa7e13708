/*
 * Holds a device description and a native connection handle, and declares cdecl entry points in
 * iTunesMobileDevice.dll that derived classes can call with that state. The constructor is
 * protected, so instances exist only through derived types, which must supply both values when
 * they are built.
 */
namespace App.Data {
	using System.Runtime.InteropServices;
	public class DeviceServiceBase {
		[DllImport("iTunesMobileDevice.dll", EntryPoint="AMDeviceStartService", CallingConvention=CallingConvention.Cdecl)]
		protected static extern int AMDeviceStartService(DeviceHandle deviceHandle,nint serviceName,out nint serviceConnection);
		[DllImport("iTunesMobileDevice.dll", EntryPoint="AMDeviceSecureStartService", CallingConvention=CallingConvention.Cdecl)]
		protected static extern int AMDeviceSecureStartService(DeviceHandle deviceHandle,nint serviceName,int flags,out nint serviceConnection);
		[DllImport("iTunesMobileDevice.dll", EntryPoint="AMDServiceConnectionGetSocket", CallingConvention=CallingConvention.Cdecl)]
		protected static extern int AMDServiceConnectionGetSocket(nint serviceConnection);
		[DllImport("iTunesMobileDevice.dll", EntryPoint="AMDServiceConnectionGetSecureIOContext", CallingConvention=CallingConvention.Cdecl)]
		protected static extern nint AMDServiceConnectionGetSecureIOContext(nint serviceConnection);
		[DllImport("iTunesMobileDevice.dll", EntryPoint="AFCConnectionSetSecureContext", CallingConvention=CallingConvention.Cdecl)]
		protected static extern int AFCConnectionSetSecureContext(nint afcConnection,nint secureContext);
		protected DeviceInfo device;
		public DeviceInfo Device {
			get {
				return device;
			}
			// The constructor writes the field directly and this setter is private, so Device
			// changes only when derived code assigns the protected field.
			private set {
				device = value;
			}
		}
		/// <summary>
		/// The Zero initializer is always replaced by the constructor argument.
		/// </summary>
		protected nint connectionHandle = System.IntPtr.Zero;
		protected DeviceServiceBase(DeviceInfo device,nint connectionHandle) {
			this.device = device;
			this.connectionHandle = connectionHandle;
		}
	}
}
