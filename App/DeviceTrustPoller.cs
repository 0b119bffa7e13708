/*
 * Polls a device on thread-pool threads until its pairing validates, then passes the device's Udid
 * to a callback. The constructor arms a one-shot timer for 2000 ms. Each tick queues CheckTrust,
 * which either invokes the callback or re-arms the timer for 200 ms. Polling stops once pairing
 * succeeds, or when the device is null, disposed or disconnected. Dispose and the re-arm step
 * share a lock on the instance, so a re-arm sees either the live timer or null, never a disposed
 * one.
 */
using System;
using App.Data;
using System.Threading;
namespace App
{
    internal sealed class DeviceTrustPoller : IDisposable
    {
        private DeviceInfo device;
        private System.Threading.Timer timer;
        private Action<string> trustTappedCallback;
        private DeviceInfo Device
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
        internal DeviceTrustPoller(DeviceInfo device, System.Action<string> trustTappedCallback)
        {
            Device = device;
            // The Timeout.Infinite period makes this a one-shot timer, so any later check happens
            // only if CheckTrust re-arms it.
            Timer = new System.Threading.Timer(OnTimerElapsed, null, 2000, Timeout.Infinite);
            TrustTappedCallback = trustTappedCallback;
        }
        private void OnTimerElapsed(object state)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(CheckTrust);
        }
        public void Dispose()
        {
            lock (this)
            {
                Timer.Dispose();
                Timer = null;
            }
            Device = null;
            TrustTappedCallback = null;
        }
        private void CheckTrust(object state)
        {
            // Dispose may run on another thread meanwhile: the check works on what it read first.
            var polledDevice = Device;
            var callback = TrustTappedCallback;
            if (polledDevice == null || polledDevice.IsDisposed || !polledDevice.IsConnected)
            {
                return;
            }
            // Success does not re-arm the timer, so the callback fires at most once per poller.
            if (polledDevice.ValidatePairing())
            {
                if (callback != null)
                {
                    callback.Invoke(polledDevice.Udid);
                }
            }
            else
            {
                lock (this)
                {
                    // Each failed check schedules exactly one more, 200 ms later. The
                    // null-conditional skips the re-arm if Dispose already cleared the timer.
                    Timer?.Change(200, Timeout.Infinite);
                }
            }
        }
    }
}
