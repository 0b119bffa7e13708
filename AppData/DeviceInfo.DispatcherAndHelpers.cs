using System;
using System.Threading;
using System.Windows.Threading;

namespace App.Data
{
    public sealed partial class DeviceInfo
    {
        sealed class DispatcherRunner
        {
            public AutoResetEvent Completion;
            public DeviceInfo Owner;

            public DispatcherRunner()
            {
            }

            public void RunDispatcher()
            {
                this.Owner.workerDispatcher = Dispatcher.CurrentDispatcher;
                this.Owner.workerDispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(this.Owner.OnDispatcherUnhandledException);
                this.Owner.workerDispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(this.SignalCompletion));
                Dispatcher.Run();
            }

            public void SignalCompletion()
            {
                this.Completion.Set();
            }
        }

        enum HandleSlot : int
        {
            Initial = 0,
            Running = 1,
            Finished = 2
        }

        private string ReadSerialNumber()
        {
            if (this.serialNumber == null && this.TryVerifyCore())
            {
                string value = null;

                try
                {
                    value = CoreFoundation.CFStringToString(DeviceInfo.AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(4683))), true);
                }
                catch
                {
                }

                if (!string.IsNullOrEmpty(value))
                    this.serialNumber = value;

                this.DisconnectCore();
            }

            return this.serialNumber;
        }

        private bool CheckConnected()
        {
            return this.isConnected;
        }

        private string GetCacheRoot()
        {
            return this.cacheRoot;
        }

        private void SetCacheRoot(string value)
        {
            this.cacheRoot = value;
        }

        private bool HasOpenSession()
        {
            return this.sessionDepth > 0;
        }
    }
}
