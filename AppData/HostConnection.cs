namespace App.Data
{
	/// <summary>
	/// The second link to the phone (progress shown on the phone, keep-alive) through AirTrafficHost.dll.
	/// DeviceSupportLocator locates that library, but this source calls none of its functions, so the link
	/// reports itself unsupported and every request on it fails.
	/// </summary>
	public class HostConnection
	{
		public static bool IsSupported => false;

		public static bool CanRun()
		{
			return IsSupported;
		}

		public bool IsConnected => false;

		public bool Connect()
		{
			return false;
		}

		public bool SendFileProgress(double progress, string fileName, string message)
		{
			return false;
		}

		public bool SuspendKeepAlive()
		{
			return false;
		}

		public void ResumeKeepAlive()
		{
		}
	}

	public sealed class DeviceMonitor : HostConnection
	{
		public DeviceMonitor(DeviceInfo device)
		{
		}
	}
}
