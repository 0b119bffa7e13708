using System;

namespace App
{
	/// <summary>
	/// This class <c>LicenseInfo</c> contains information about the user's licence
	/// </summary>
	public sealed class LicenseInfo
	{
		private LicenseKind licenseType;
		private string rawLicenseType;
		private Version expirationVersion;
		private DateTime? expirationData;
		private int daysLeft;
		private bool hasAlreadyExpiredByTime;
		private bool maxRunCountWithoutConnectionReached;
		private bool currentVersionAndLicenseCompatible;

		/// <summary>
		/// a <c>LicenseKind</c> value that represents the kind of the user's licence
		/// </summary>
		public LicenseKind LicenseType
		{
			get { return licenseType; }
			set { licenseType = value; }
		}

		/// <summary>
		/// a <c>string</c> variable contains the raw licence type
		/// </summary>
		public string RawLicenseType
		{
			get { return rawLicenseType; }
			set { rawLicenseType = value; }
		}

		/// <summary>
		/// a <c>System.Version</c> variable contains the program version the licence expires with.
		/// </summary>
		public Version ExpirationVersion
		{
			get { return expirationVersion; }
			set { expirationVersion = value; }
		}


		/// <summary>
		/// a <c>System.DateTime?</c> variable contains information about the user's trial period.
		/// </summary>
		public DateTime? ExpirationData
		{
			get { return expirationData; }
			set { expirationData = value; }
		}

		/// <summary>
		/// an  <c>integer</c> variable contains information about the days left before the end of the trial period.
		/// </summary>
		public int DaysLeft
		{
			get { return daysLeft; }
			set { daysLeft = value; }
		}

		/// <summary>
		/// a  <c>bool</c> variable contains information about the status of the trial period.
		/// </summary>
		public bool HasAlreadyExpiredByTime
		{
			get { return hasAlreadyExpiredByTime; }
			set { hasAlreadyExpiredByTime = value; }
		}

		/// <summary>
		/// a  <c>bool</c> variable contains information about the number of uses of the program.
		/// </summary>
		public bool MaxRunCountWithoutConnectionReached
		{
			get { return maxRunCountWithoutConnectionReached; }
			set { maxRunCountWithoutConnectionReached = value; }
		}

		/// <summary>
		/// a  <c>bool</c> variable contains information about whether the program version matches the user's licence.
		/// </summary>
		public bool CurrentVersionAndLicenseCompatible
		{
			get { return currentVersionAndLicenseCompatible; }
			set { currentVersionAndLicenseCompatible = value; }
		}
	}
}
