using System;
using System.Runtime.InteropServices;

using Microsoft.Win32.SafeHandles;

namespace App.Data {

    /// <summary>
    /// Owns one native device reference and releases it when the handle is closed. Zero and -1
    /// count as invalid.
    /// </summary>
    public sealed class DeviceHandle : SafeHandleZeroOrMinusOneIsInvalid {

        #region Native definitions
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AMDeviceRetain(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AMDeviceRelease(IntPtr device);
        #endregion

        public DeviceHandle() : base(true) {
        }

        /// <summary>
        /// Takes over an existing reference without retaining it, so closing the handle drops that
        /// reference.
        /// </summary>
        public DeviceHandle(IntPtr preexistingHandle) : base(true) {
            handle = preexistingHandle;
        }

        /// <summary>
        /// Exceptions from the native release are swallowed. Returning true means a failure is
        /// never reported as a release error.
        /// </summary>
        protected override bool ReleaseHandle() {
            // The runtime marks the handle closed before it calls this, so IsClosed is not checked.
            if (!IsInvalid) {
                try {
                    AMDeviceRelease(handle);
                } catch {
                }

                handle = IntPtr.Zero;
            }

            return true;
        }

        /// <summary>
        /// Wraps a pointer the native side lends to a callback: retained here, released by this handle.
        /// </summary>
        public static DeviceHandle Retain(IntPtr device) {
            AMDeviceRetain(device);
            return new DeviceHandle(device);
        }

        public bool IsValid => !IsInvalid && !IsClosed;
    }
}
