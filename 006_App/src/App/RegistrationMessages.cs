using System;
using System.Collections.Generic;

namespace App
{
	public sealed class RegistrationMessages
	{
		private const string BadCode = "Unknown error occurred";

		private static readonly Dictionary<Int32, string> ErrorCodes = new Dictionary<int, string>
		{
			{0, "Product has been successfully registered."},
			{1, "Registration code has incorrect format."},
			{2, "Internet connection is required for registration."},
			{3, "Error occurred while communicating with the server."},
			{4, "Registration server does not respond. Try again later or contact support."},
			{5, "Registration server response has invalid format."},
			{6, "Registration server failed to process the request."},
			{7, "License data cannot be parsed."},
			{8, "License data integrity violated."},
			{9, "License data cannot be saved."},
			{20, "Key was already used"}
		};

		private static readonly Dictionary<Int32, Dictionary<Int32, String>> SpecificCodes =
			new Dictionary<Int32, Dictionary<int, string>>
		{
			{6, new Dictionary<int, string>
				{
					{1, "Empty request data"},
					{2, "Application not found"},
					{3, "Incorrect data"},
					{4, "Database error"},
					{5, "Maximum users for this serial number reached"},
					{6, "License was deactivated"},
					{7, "Wrong serial number"}
				}}
		};

		public static string GetErrorMessage(Int32 fullErrorCode)
		{
			var part1 = fullErrorCode >> 24;
			var part2 = fullErrorCode & 0x00FFFFFF;

			string baseError = null;
			if (!ErrorCodes.TryGetValue(part1, out baseError))
			{
				baseError = BadCode;
			}
			Dictionary<int, string> errCodesSet;
			string specificError;
			if (!SpecificCodes.TryGetValue(part1, out errCodesSet) ||
			    !errCodesSet.TryGetValue(part2, out specificError))
			{
				baseError = string.Format("{0} (Error code: {1:N0})", baseError, fullErrorCode);
			}
			else
			{
				baseError = string.Format("{0}\r\n{1}", baseError, specificError);
			}

			return baseError;
		}
	}
}
