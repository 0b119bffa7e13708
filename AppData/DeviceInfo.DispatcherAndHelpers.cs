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
                this.Owner.uiDispatcher = Dispatcher.CurrentDispatcher;
                this.Owner.uiDispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(this.Owner.OnDispatcherUnhandledException);
                this.Owner.uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Common.Core.Action(this.SignalCompletion));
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
                    value = CoreFoundation.CFStringToString(DeviceInfo.AMDeviceCopyValue(this.Connection2, IntPtr.Zero, CoreFoundation.CreateCFStringFromString(StringTable.Get(4683))), true);
                }
                catch
                {
                }

                if (!string.IsNullOrEmpty(value))
                    this.serialNumber = value;

                this.RefreshCore();
            }

            return this.serialNumber;
        }

        private bool IsLoaded()
        {
            return this.isConnected;
        }

        private string GetStatusText()
        {
            return this.statusText;
        }

        private void SetStatusText(string value)
        {
            this.statusText = value;
        }

        private bool HasReferences()
        {
            return this.deviceId > 0;
        }
    }
}
