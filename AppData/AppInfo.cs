namespace App.Data
{
	/// <summary>
	/// One app installed on the device, as the device's app list describes it.
	/// </summary>
	public sealed class AppInfo
	{
		private readonly DeviceInfo device;
		private bool isRemoved;

		public AppInfo(DeviceInfo device, string appId)
		{
			this.device = device;
			this.AppIdentifier = appId;
		}

		public DeviceInfo Device => device;
		public string AppIdentifier { get; }
		public string DisplayName { get; set; }
		public string Version { get; set; }
		public string ShortVersion { get; set; }
		public string Name { get; set; }
		public string[] Tags { get; set; }

		/// <summary>
		/// Set once the app has gone from the device's list.
		/// </summary>
		public bool IsRemoved => isRemoved;

		public void MarkRemoved()
		{
			isRemoved = true;
		}
	}
}
