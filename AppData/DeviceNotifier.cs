using System.Runtime.InteropServices;
using System;
using Common.Core.Logging;

namespace App.Data
{
    /// <summary>
    /// Класс для работы с событиями по подключению / отключению устройства
    /// </summary>
    public sealed class DeviceNotifier
    {
        /// <summary>
        /// Класс для синхронизации потоков. Используем standard lock pattern
        /// </summary>
        private sealed class SubscriptionState
        {
            /// <summary>
            /// Возвращает значение, которое указывает, подписаны мы или нет
            /// </summary>
            public bool IsSubscribed
            {
                // Locks the same object that Start, Stop and OnNotification lock, so access from
                // inside those blocks re-enters the monitor already held instead of blocking.
                get { lock (this) { return isSubscribed; } }
                set { lock (this) { isSubscribed = value; } }
            }

            /// <summary>
            /// Возвращает указатель на объект, который описывает подписку
            /// </summary>
            public nint NotificationHandle
            {
                get { lock (this) { return notificationHandle; } }
                set { lock (this) { notificationHandle = value; } }
            }

            private bool isSubscribed;
            private nint notificationHandle = IntPtr.Zero;			// указатель на объект подписки, который исползуется в функции AMDeviceNotificationUnsubscribe для отписки от событий
        }

        /// <summary>
        /// Created once in the static constructor and used as the shared lock object, so every path
        /// locks the same instance.
        /// </summary>
        private static SubscriptionState state;

        /// <summary>
        /// Делегат на обработчик событий, который передаётся в AMDeviceNotificationSubscribe
        /// </summary>
        private static readonly NotificationCallback callback;

        /// <summary>
        /// Тип события по работе с устройством
        /// </summary>
        private enum NotificationCode : uint
        {
            Connected = 1,									// устройство подключили
            Disconnected = 2,									// устройство отключили
            Unknown = 3,									// событие, которое не обрабатывается
        }

        /// <summary>
        /// Структура, передаваемая внутрь callback в функции AMDeviceNotificationSubscribe. В этой структуре есть подключенное устройство и тип подключения (подключили / отключили)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct CallbackInfo
        {
            /// <summary>
            /// Возвращает подключенное устройство
            /// </summary>
            internal nint Handle;

            /// <summary>
            /// Возвращает тип события
            /// </summary>
            internal NotificationCode Code;
        }

        /// <summary>
        /// Структура, которую нужно передать в params у AMDeviceNotificationSubscribe, для полной совместимости классов
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct NativeNotification
        {
            internal uint Reserved1;
            internal uint Reserved2;
            internal uint Reserved3;
            internal NotificationCallback Callback;
            internal uint Cookie;
        }

        /// <summary>
        /// Читабельный тип, который используется для delegate'а на callback
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NotificationCallback(ref CallbackInfo callbackInfo, uint cookie);

        /// <summary>
        /// Возбуждается, когда к компьютеру было подключено устройство. В параметре содержится подключенное устройство
        /// </summary>
        public static event Action<DeviceNotification> DeviceConnected;

        /// <summary>
        /// Возбуждается, когда от компьютера было отключено устройство. В параметре содержится отключенное устройство
        /// </summary>
        public static event Action<DeviceNotification> DeviceDisconnected;

        /// <summary>
        /// Перегруженный вариант функции AMDSetLogLevel (значение - это int)
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDSetLogLevel", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetLogLevel(int level);

        /// <summary>
        /// Перегруженный вариант функции AMDSetLogLevel (значение - это long)
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDSetLogLevel", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 SetLogLevel(long level);

        /// <summary>
        /// Подписываемся на все события, которые посылает iTunesMobileDevice о подключении / отключении устройства от компьютера
        /// </summary>
        /// <param name="callback">Делегат, который будет вызван в дальнейшем при подключении / отключении устройств</param>
        /// <param name="reserved1">Зарезервирован</param>
        /// <param name="reserved2">Зарезервирован</param>
        /// <param name="cookie">Зарезервирован, требуется заполнить константой 0x0C49</param>
        /// <param name="notificationHandle">Возвращаем объект, который описывает подписку, его необходимо передать в AMDeviceNotificationUnsubscribe для отписки от событий</param>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceNotificationSubscribe", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int NotificationSubscribe(NotificationCallback callback, uint reserved1, uint reserved2, uint cookie, out nint notificationHandle);

        /// <summary>
        /// Отписывается от событий, подписку на которые мы делаем в AMDeviceNotificationSubscribe
        /// </summary>
        /// <param name="notificationHandle">Указатель на объект подписки</param>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceNotificationUnsubscribe", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern int NotificationUnsubscribe(nint notificationHandle);

        // конструктор класса
        static DeviceNotifier()
        {
            state = new SubscriptionState();
            // The delegate lives in a static readonly field so it stays reachable while the native
            // library may still call it; a temporary delegate could be collected while native code
            // holds its function pointer.
            callback = OnNotification;

            // перед использованием нативной библиотеки добавляем пути к драйверам в переменные окружения
            DeviceSupportLocator.TryAddDriverPathsToEnvironment();
        }

        /// <summary>
        /// Инициализировать модуль мониторинга событий подключения / отключения устройств к компьютеру
        /// </summary>
        public static void Start()
        {
            lock (state)
            {
                // если подписка уже была кем-то выполнена, то больше ничего делать не нужно
                if (state.IsSubscribed)
                    return;

                // выполняем подписку и запоминаем объект подписки, который в дальнейшем нужно будет передать в AMDeviceNotificationUnsubscribe для отписки
                nint notificationHandle;
                // The handle returned here is the only way to unsubscribe later.
                int result = NotificationSubscribe(callback, 0, 0, 0x0C49, out notificationHandle);
                if (result != 0)
                    throw new ApplicationException(StringTable.Get(24939)); // ошибка AMDeviceNotificationSubscribe.

                // The flag and handle are recorded only after a zero result; on failure Start
                // throws with nothing stored, so a later Start subscribes again.
                state.IsSubscribed = true;
                state.NotificationHandle = notificationHandle;
                HostConnection.CanRun();
            }
        }

        /// <summary>
        /// Данный метод обрабатывает событие по подключению / отключению устройства
        /// </summary>
        /// <param name="info">Информация о событии</param>
        /// <param name="cookie">Зарезервирован</param>
        private static void OnNotification(ref CallbackInfo info, uint cookie)
        {
            // Handling runs under the same lock as Start and Stop, so handlers run while it is
            // held: a handler may call Start or Stop on this thread, since Monitor is reentrant,
            // but another thread calling them waits until the handler returns.
            lock (state)
            {
                // залогируем то, что случилось событие
                Logger.DebugLog(String.Format(StringTable.Get(25018), info.Code, info.Handle));

                // Handler exceptions are only logged, so none unwinds back into the native caller
                // of this callback.
                try
                {
                    // Any code other than the three listed falls through the switch and is
                    // ignored, like Unknown.
                    switch (info.Code)
                    {
                        case NotificationCode.Connected:
                            RaiseDeviceConnected(DeviceHandle.Retain(info.Handle), (uint)info.Code);
                            break;

                        case NotificationCode.Disconnected:
                            RaiseDeviceDisconnected(DeviceHandle.Retain(info.Handle), (uint)info.Code);
                            break;

                        case NotificationCode.Unknown:
                            // событие не обрабатывается
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.DebugLog(String.Format(StringTable.Get(25184), info.Code, info.Handle, ex));
                }
            }
        }

        /// <summary>
        /// Деинициализировать модуль мониторинга событий подключения / отключения устройств к компьютеру
        /// </summary>
        public static void Stop()
        {
            lock (state)
            {
                // если нет подписки, то отписываться не нужно
                if (!state.IsSubscribed)
                    return;

                // On a nonzero result the flag and handle stay as they are, so the subscription
                // still counts as active and Stop can retry with the same handle.
                int result = NotificationUnsubscribe(state.NotificationHandle);
                if (result == 0)
                {
                    // выполняем отписку
                    state.IsSubscribed = false;
                    state.NotificationHandle = IntPtr.Zero;
                }
            }
        }

        // вызов обработчика события по подключению устройства
        private static void RaiseDeviceConnected(DeviceHandle device, uint connectionState)
        {
            // Copying the event to a local first means removing the last handler between the check
            // and the call cannot cause a NullReferenceException.
            Action<DeviceNotification> handler = DeviceConnected;
            if (handler != null)
                handler(new DeviceNotification(device, connectionState));
        }

        // вызов обработчика события по отключению устройства
        private static void RaiseDeviceDisconnected(DeviceHandle device, uint connectionState)
        {
            Action<DeviceNotification> handler = DeviceDisconnected;
            if (handler != null)
                handler(new DeviceNotification(device, connectionState));
        }
    }
}
