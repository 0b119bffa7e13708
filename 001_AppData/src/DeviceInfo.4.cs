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

        sealed class ActionArgClosure
        {
            public Common.Core.Action<DeviceInfo, ProgressInfo> Action;
            public DeviceInfo Owner;
            public ProgressInfo Value;

            public ActionArgClosure()
            {
            }

            public void InvokeAction()
            {
                this.Action(this.Owner, this.Value);
            }
        }

        sealed class ActionArgSecondClosure
        {
            public Common.Core.Action<DeviceInfo, ProgressInfo> Action;
            public DeviceInfo Owner;
            public ProgressInfo Value;

            public ActionArgSecondClosure()
            {
            }

            public void InvokeSecondAction()
            {
                this.Action(this.Owner, this.Value);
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

        public string BuildReport()
        {
            var parts = new string[96];
            parts[0] = StringTable.Get(4706).PadLeft(40);
            parts[1] = this.DeviceInfo01 ?? StringTable.Get(4729);
            parts[2] = StringTable.Get(4738);
            parts[3] = StringTable.Get(4743).PadLeft(40);
            parts[4] = this.DeviceInfo02 ?? StringTable.Get(4729);
            parts[5] = StringTable.Get(4738);
            parts[6] = StringTable.Get(4768).PadLeft(40);
            parts[7] = this.DeviceInfo03 ?? StringTable.Get(4729);
            parts[8] = StringTable.Get(4738);
            parts[9] = StringTable.Get(4793).PadLeft(40);
            parts[10] = this.DeviceInfo04 ?? StringTable.Get(4729);
            parts[11] = StringTable.Get(4738);
            parts[12] = StringTable.Get(4820).PadLeft(40);
            parts[13] = this.DeviceInfo05 ?? StringTable.Get(4729);
            parts[14] = StringTable.Get(4738);
            parts[15] = StringTable.Get(4849).PadLeft(40);
            parts[16] = this.DeviceInfo06 ?? StringTable.Get(4729);
            parts[17] = StringTable.Get(4738);
            parts[18] = StringTable.Get(4884).PadLeft(40);
            parts[19] = this.DeviceInfo07 ?? StringTable.Get(4729);
            parts[20] = StringTable.Get(4738);
            parts[21] = StringTable.Get(4917).PadLeft(40);
            parts[22] = this.DeviceInfo08 ?? StringTable.Get(4729);
            parts[23] = StringTable.Get(4738);
            parts[24] = StringTable.Get(4944).PadLeft(40);
            parts[25] = this.DeviceInfo09 ?? StringTable.Get(4729);
            parts[26] = StringTable.Get(4738);
            parts[27] = StringTable.Get(4969).PadLeft(40);
            parts[28] = this.CacheVersion ?? StringTable.Get(4729);
            parts[29] = StringTable.Get(4738);
            parts[30] = StringTable.Get(5000).PadLeft(40);
            parts[31] = this.DeviceInfo11 ?? StringTable.Get(4729);
            parts[32] = StringTable.Get(4738);
            parts[33] = StringTable.Get(5025).PadLeft(40);
            parts[34] = this.DeviceInfo12 ?? StringTable.Get(4729);
            parts[35] = StringTable.Get(4738);
            parts[36] = StringTable.Get(5046).PadLeft(40);
            parts[37] = this.DeviceInfo13 ?? StringTable.Get(4729);
            parts[38] = StringTable.Get(4738);
            parts[39] = StringTable.Get(5071).PadLeft(40);
            parts[40] = this.DeviceInfo14 ?? StringTable.Get(4729);
            parts[41] = StringTable.Get(4738);
            parts[42] = StringTable.Get(5102).PadLeft(40);
            parts[43] = this.DeviceInfo15 ?? StringTable.Get(4729);
            parts[44] = StringTable.Get(4738);
            parts[45] = StringTable.Get(5155).PadLeft(40);
            parts[46] = this.DeviceInfo16 ?? StringTable.Get(4729);
            parts[47] = StringTable.Get(4738);
            parts[48] = StringTable.Get(5188).PadLeft(40);
            parts[49] = this.DeviceInfo17 ?? StringTable.Get(4729);
            parts[50] = StringTable.Get(4738);
            parts[51] = StringTable.Get(5219).PadLeft(40);
            parts[52] = this.DeviceInfo18 ?? StringTable.Get(4729);
            parts[53] = StringTable.Get(4738);
            parts[54] = StringTable.Get(5254).PadLeft(40);
            parts[55] = this.DeviceInfo19 ?? StringTable.Get(4729);
            parts[56] = StringTable.Get(4738);
            parts[57] = StringTable.Get(5287).PadLeft(40);
            parts[58] = this.DeviceInfo20 ?? StringTable.Get(4729);
            parts[59] = StringTable.Get(4738);
            parts[60] = StringTable.Get(5320).PadLeft(40);
            parts[61] = this.DeviceInfo21 ?? StringTable.Get(4729);
            parts[62] = StringTable.Get(4738);
            parts[63] = StringTable.Get(5345).PadLeft(40);
            parts[64] = this.DeviceInfo22 ?? StringTable.Get(4729);
            parts[65] = StringTable.Get(4738);
            parts[66] = StringTable.Get(5406).PadLeft(40);
            parts[67] = this.DeviceInfo23 ?? StringTable.Get(4729);
            parts[68] = StringTable.Get(4738);
            parts[69] = StringTable.Get(5481).PadLeft(40);
            parts[70] = this.DeviceInfo24 ?? StringTable.Get(4729);
            parts[71] = StringTable.Get(4738);
            parts[72] = StringTable.Get(5558).PadLeft(40);
            parts[73] = this.DeviceInfo25 ?? StringTable.Get(4729);
            parts[74] = StringTable.Get(4738);
            parts[75] = StringTable.Get(5591).PadLeft(40);
            parts[76] = this.DeviceInfo26 ?? StringTable.Get(4729);
            parts[77] = StringTable.Get(4738);
            parts[78] = StringTable.Get(5648).PadLeft(40);
            parts[79] = this.DeviceInfo27 ?? StringTable.Get(4729);
            parts[80] = StringTable.Get(4738);
            parts[81] = StringTable.Get(5705).PadLeft(40);
            parts[82] = this.DeviceInfo28 ?? StringTable.Get(4729);
            parts[83] = StringTable.Get(4738);
            parts[84] = StringTable.Get(5734).PadLeft(40);
            parts[85] = this.DeviceInfo29 ?? StringTable.Get(4729);
            parts[86] = StringTable.Get(4738);
            parts[87] = StringTable.Get(5757).PadLeft(40);
            parts[88] = this.DeviceInfo30 ?? StringTable.Get(4729);
            parts[89] = StringTable.Get(4738);
            parts[90] = StringTable.Get(5802).PadLeft(40);
            parts[91] = this.DeviceInfo31 ?? StringTable.Get(4729);
            parts[92] = StringTable.Get(4738);
            parts[93] = StringTable.Get(5821).PadLeft(40);
            parts[94] = this.DeviceInfo32 ?? StringTable.Get(4729);
            parts[95] = StringTable.Get(4738);
            var report = string.Concat(parts);
            return report;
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
