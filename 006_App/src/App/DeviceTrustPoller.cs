using System;
using System.Threading;
namespace App
{
    internal sealed class DeviceTrustPoller : IDisposable
    {
        private MobileDevice device;
        private System.Threading.Timer timer;
        private Action<string> trustTappedCallback;
        private MobileDevice Device
        {
            get
            {
                return device;
            }
            set
            {
                device = value;
            }
        }
        private System.Threading.Timer Timer
        {
            get
            {
                return timer;
            }
            set
            {
                timer = value;
            }
        }
        private System.Action<string> TrustTappedCallback
        {
            get
            {
                return trustTappedCallback;
            }
            set
            {
                trustTappedCallback = value;
            }
        }
        internal DeviceTrustPoller(MobileDevice device, System.Action<string> trustTappedCallback)
        {
            Device = device;
            Timer = new System.Threading.Timer(OnTimerElapsed, null, 2000, -1);
            TrustTappedCallback = trustTappedCallback;
        }
        private void OnTimerElapsed(object state)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(CheckTrust);
        }
        public void Dispose()
        {
            Timer.Dispose();
            Timer = null;
            Device = null;
            TrustTappedCallback = null;
        }
        private void CheckTrust(object state)
        {
            if (Device == null || Device.IsDisconnected)
            {
                return;
            }
            if (Device.ValidatePairing())
            {
                if (TrustTappedCallback != null)
                {
                    TrustTappedCallback.Invoke(Device.DeviceId);
                }
            }
            else
            {
                Timer.Change(200, -1);
            }
        }
    }
}
