/*
 * Wraps a device notification service. Create starts the service on a connected device and
 * registers a native listener, and after that the object can post four named notifications, ask
 * the device to observe twenty-five others, and raise NotificationReceived when the device reports
 * one. Each enum value is paired with a string in a static dictionary: posting and observing look
 * up that string and send it, and incoming callbacks do the reverse lookup. Native calls are
 * routed through device.Invoke, and Shutdown ends the service and clears the connection handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Common.Core.Logging;

namespace App.Data
{
    public sealed class NotificationProxy : DeviceServiceBase
    {
        #region Native definitions
        public static string NotificationNamespace = StringTable.Get(22116);

        /// <summary>
        /// Marshalled as a cdecl function pointer so native code can call back into
        /// InternalCallback with the notification name.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NotificationCallback(IntPtr notificationCFStringPtr, IntPtr state);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDPostNotification(IntPtr port, IntPtr notificationCFStringPtr,
            IntPtr notificationContext);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDSecurePostNotification(IntPtr port, IntPtr notificationCFStringPtr,
            IntPtr notificationContext);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDObserveNotification(IntPtr port, IntPtr notificationCFStringPtr);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDSecureObserveNotification(IntPtr port, IntPtr notificationCFStringPtr);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDListenForNotifications(IntPtr port, NotificationCallback callbackPrt,
            IntPtr notificationContext);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDSecureListenForNotifications(IntPtr port, NotificationCallback callbackPrt,
            IntPtr notificationContext);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDShutdownNotificationProxy(IntPtr port);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDSecureShutdownNotificationProxy(IntPtr port);
        #endregion

        /// <summary>
        /// Kept in a field so the delegate stays reachable for as long as native code may call the
        /// function pointer made from it. A delegate referenced only by the P/Invoke argument could
        /// be collected once the listen call returns.
        /// </summary>
        private readonly NotificationCallback _nativeCallback;

        #region Events
        /// <summary>
        /// Values start at 1, so default(PostedNotification), which is 0, has no entry in
        /// PostNotifications, and PostNotification returns false for it.
        /// </summary>
        public enum PostedNotification
        {
            Post01 = 1,
            Post02 = 2,
            Post03 = 3,
            Post04 = 4
        }

        /// <summary>
        /// Also starts at 1, so the 0 that TryGetNotification returns on a miss is not a named
        /// member.
        /// </summary>
        public enum DeviceNotification
        {
            Event01 = 1,
            Event02 = 2,
            Event03 = 3,
            Event04 = 4,
            Event05 = 5,
            Event06 = 6,
            Event07 = 7,
            Event08 = 8,
            Event09 = 9,
            Event10 = 10,
            Event11 = 11,
            Event12 = 12,
            Event13 = 13,
            Event14 = 14,
            Event15 = 15,
            Event16 = 16,
            Event17 = 17,
            Event18 = 18,
            Event19 = 19,
            Event20 = 20,
            Event21 = 21,
            Event22 = 22,
            Event23 = 23,
            Event24 = 24,
            Event25 = 25
        }

        /// <summary>
        /// Only these four values can be posted; any other cast value fails the lookup in
        /// PostNotification.
        /// </summary>
        private static readonly Dictionary<PostedNotification, string> PostNotifications =
            new Dictionary<PostedNotification, string>
            {
                {PostedNotification.Post01, StringTable.Get(22187)},
                {PostedNotification.Post02, StringTable.Get(22262)},
                {PostedNotification.Post03, StringTable.Get(22335)},
                {PostedNotification.Post04, StringTable.Get(22410)}
            };

        /// <summary>
        /// Used in both directions: ObserveNotification reads it by key, and InternalCallback
        /// matches incoming names against its values.
        /// </summary>
        private static readonly Dictionary<DeviceNotification, string> DeviceNotifications =
            new Dictionary<DeviceNotification, string>
            {
                {DeviceNotification.Event01, StringTable.Get(22489)},
                {DeviceNotification.Event02, StringTable.Get(22572)},
                {DeviceNotification.Event03, StringTable.Get(22657)},
                {DeviceNotification.Event04, StringTable.Get(22740)},
                {DeviceNotification.Event05, StringTable.Get(22819)},
                {DeviceNotification.Event06, StringTable.Get(22912)},
                {DeviceNotification.Event07, StringTable.Get(23003)},
                {DeviceNotification.Event08, StringTable.Get(23088)},
                {DeviceNotification.Event09, StringTable.Get(23183)},
                {DeviceNotification.Event10, StringTable.Get(23262)},
                {DeviceNotification.Event11, StringTable.Get(23341)},
                {DeviceNotification.Event12, StringTable.Get(23432)},
                {DeviceNotification.Event13, StringTable.Get(23517)},
                {DeviceNotification.Event14, StringTable.Get(23592)},
                {DeviceNotification.Event15, StringTable.Get(23681)},
                {DeviceNotification.Event16, StringTable.Get(23764)},
                {DeviceNotification.Event17, StringTable.Get(23841)},
                {DeviceNotification.Event18, StringTable.Get(23918)},
                {DeviceNotification.Event19, StringTable.Get(23999)},
                {DeviceNotification.Event20, StringTable.Get(24088)},
                {DeviceNotification.Event21, StringTable.Get(24169)},
                {DeviceNotification.Event22, StringTable.Get(24248)},
                {DeviceNotification.Event23, StringTable.Get(24325)},
                {DeviceNotification.Event24, StringTable.Get(24378)},
                {DeviceNotification.Event25, StringTable.Get(24457)}
            };

        /// <summary>
        /// Does a reverse lookup by scanning all 25 entries and comparing with string ==, which is
        /// ordinal and case-sensitive. A name that differs from a table entry only in letter case
        /// returns false.
        /// </summary>
        private static bool TryGetNotification(string name, out DeviceNotification notification)
        {
            foreach (var pair in DeviceNotifications)
            {
                if (pair.Value == name)
                {
                    notification = pair.Key;
                    return true;
                }
            }

            notification = default(DeviceNotification);
            return false;
        }

        #endregion

        /// <summary>
        /// Private, so instances come only from TryCreateInstance, which also registers the
        /// listener.
        /// </summary>
        private NotificationProxy(DeviceInfo device, IntPtr connectionHandle) : base(device, connectionHandle)
        {
            // Created once per instance so that the same delegate object is handed to native code
            // and held by the field.
            _nativeCallback = InternalCallback;
        }

        /// <summary>
        /// Throws for a null or disconnected device. Otherwise it returns null when starting the
        /// service or registering the listener fails, so callers must check the result.
        /// </summary>
        internal static NotificationProxy Create(DeviceInfo device)
        {
            if (device == null)
                throw new ArgumentNullException(StringTable.Get(21536));
            if (!device.IsConnected) throw new ArgumentException(StringTable.Get(21549), StringTable.Get(21536));

            return device.Invoke<NotificationProxy, DeviceInfo>(
                new Common.Core.Func<NotificationProxy, DeviceInfo>(TryCreateInstance), device);
        }

        private static NotificationProxy TryCreateInstance(DeviceInfo device)
        {
            IntPtr port;
            // A zero result is treated as success, with port as the connection. Any other result
            // skips straight to returning null.
            if (AMDeviceSecureStartService(device.ActiveHandle,
                    CoreFoundation.CreateCFStringFromString(NotificationNamespace), 0, out port) == 0)
            {
                var proxy = new NotificationProxy(device, port);
                // The listener can only be registered after the proxy exists, because the callback
                // passed in is the proxy's own delegate.
                var listenResult = AMDSecureListenForNotifications(port, proxy._nativeCallback, IntPtr.Zero);

                if (listenResult == 0)
                    return proxy;
            }

            return null;
        }

        internal void Shutdown()
        {
            device.Invoke(new Common.Core.Action(InternalShutdown));
        }

        private void InternalShutdown()
        {
            // Zeroing the handle after shutdown makes a second Shutdown call do nothing.
            if (connectionHandle != IntPtr.Zero)
            {
                AMDSecureShutdownNotificationProxy(connectionHandle);
                connectionHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// For a value missing from PostNotifications it returns false without touching the device.
        /// Otherwise it returns true only when the native post returns 0.
        /// </summary>
        public bool PostNotification(PostedNotification notification)
        {
            string data;
            if (PostNotifications.TryGetValue(notification, out data))
                return device.Invoke<bool, string>(new Common.Core.Func<bool, string>(InternalPostNotification), data);

            return false;
        }

        private bool InternalPostNotification(string data)
        {
            return AMDSecurePostNotification(connectionHandle, CoreFoundation.CreateCFStringFromString(data),
                IntPtr.Zero) == 0;
        }

        /// <summary>
        /// Unmapped values give false without a native call. The enum value and the outcome are
        /// logged in either case.
        /// </summary>
        public bool ObserveNotification(DeviceNotification notification)
        {
            string data;
            bool result;
            if (DeviceNotifications.TryGetValue(notification, out data))
                result = device.Invoke<bool, string>(new Common.Core.Func<bool, string>(InternalObserveNotification), data);
            else
                result = false;

            Logger.Log(string.Concat(new object[]
            {
                StringTable.Get(22004), notification, StringTable.Get(22097), result
            }));

            return result;
        }

        private bool InternalObserveNotification(string data)
        {
            return AMDSecureObserveNotification(connectionHandle, CoreFoundation.CreateCFStringFromString(data)) == 0;
        }

        #region Callback handling
        /// <summary>
        /// Runs when native code reports a notification. Names that are null after conversion, or
        /// that are not in DeviceNotifications, are dropped without notice, so subscribers only
        /// ever see the 25 known values.
        /// </summary>
        private void InternalCallback(IntPtr notificationCFStringPtr, IntPtr state)
        {
            var notification = CoreFoundation.CFStringToString(notificationCFStringPtr, false);

            DeviceNotification deviceNotification;
            if (notification != null && TryGetNotification(notification, out deviceNotification))
            {
                InvokeEvent(deviceNotification);
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Raised from InternalCallback with the enum value that matched the incoming name.
        /// </summary>
        public event Action<DeviceNotification> NotificationReceived;

        private void InvokeEvent(DeviceNotification e)
        {
            // The null-conditional call does nothing when there are no subscribers. It reads the
            // delegate once, so an unsubscribe between the check and the call cannot cause a
            // NullReferenceException.
            NotificationReceived?.Invoke(e);
        }
        #endregion
    }
}
