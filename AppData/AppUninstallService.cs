/*
 * Starts a device service by name and uses its connection handle to remove an installed
 * application by bundle identifier through a native call. Creation and reopening run through the
 * device's Invoke. Results come back as success flags or null rather than raw status codes.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace App.Data;

public sealed class AppUninstallService : DeviceServiceBase
{
    private AppUninstallService(DeviceInfo device, IntPtr connectionHandle) : base(device, connectionHandle)
    {
    }

    public static string ServiceName = StringTable.GetString(21933);

    /// <summary>
    /// A null device throws ArgumentNullException and a disconnected one throws ArgumentException.
    /// Otherwise StartService runs through device.Invoke and its result, which may be null, is
    /// returned.
    /// </summary>
    internal static AppUninstallService Create(DeviceInfo device)
    {
        if (device == null)
        {
            throw new ArgumentNullException(StringTable.GetString(21536));
        }
        if (!device.IsConnected)
        {
            throw new ArgumentException(StringTable.GetString(21549), StringTable.GetString(21536));
        }
        return device.Invoke(new Common.Core.Func<AppUninstallService, DeviceInfo>(StartService), device);
    }

    private static AppUninstallService StartService(DeviceInfo device)
    {
        AppUninstallService result;
        // Zero is the only success status. Any other value yields null, so callers must test the
        // result.
        if (DeviceServiceBase.AMDeviceStartService(device.ActiveHandle,
        CoreFoundation.CreateCFStringFromString(AppUninstallService.ServiceName), out var handle) == 0)
        {
            result = new AppUninstallService(device, handle);
        }
        else
        {
            result = null;
        }
        return result;
    }

    internal bool TryOpen()
    {
        return device.Invoke(new Common.Core.Func<bool>(Reopen));
    }

    /// <summary>
    /// The handle is cleared first, so a failed restart leaves it at zero. On success the fresh
    /// instance's handle is copied in and that instance is dropped.
    /// </summary>
    private bool Reopen()
    {
        ResetHandle();
        var service = StartService(device);
        if (service != null)
        {
            connectionHandle = service.connectionHandle;
            return true;
        }
        return false;
    }

    internal void ReleaseDevice()
    {
        device.Invoke(new Common.Core.Action(ResetHandle));
    }

    /// <summary>
    /// This only zeroes the stored handle, so UninstallApplication passes a zero handle until
    /// TryOpen succeeds.
    /// </summary>
    private void ResetHandle()
    {
        if (connectionHandle != IntPtr.Zero)
        {
            connectionHandle = IntPtr.Zero;
        }
    }

    internal bool UninstallApplication(string bundleIdentifier, StatusCallback callback)
    {
        // Options and context are passed as zero, and only a native result of zero counts as
        // success.
        return AppUninstallService.AMDeviceUninstallApplication(connectionHandle, CoreFoundation.CreateCFStringFromString(bundleIdentifier), IntPtr.Zero, callback, IntPtr.Zero) == 0;
    }

    [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceUninstallApplication", CallingConvention = CallingConvention.Cdecl)]
    private static extern int AMDeviceUninstallApplication(nint connectionHandle, nint bundleIdentifier, nint options, AppUninstallService.StatusCallback callback, nint context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void StatusCallback(nint statusCFDictPtr, nint state);
}
