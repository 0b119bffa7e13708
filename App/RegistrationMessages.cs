/*
 * Turns a packed activation result code into a message for the user. The top byte selects a
 * general message from ErrorCodes, and the low 24 bits select a detail from SpecificCodes, which
 * holds details only for general code 6. GetErrorMessage joins the two, or appends the whole code
 * when no detail exists.
 */
using System;
using System.Collections.Generic;

namespace App
{
	public sealed class RegistrationMessages
	{
		private const string BadCode = "Unknown error occurred";

		private static readonly Dictionary<Int32, string> ErrorCodes = new Dictionary<int, string>
		{
			// the codes of LicenseManager.EncodeActivationResult, and the program's own 20
			{1, "Product has been successfully registered."},
			{2, "Product has already been registered with this code."},
			{3, "Registration code is invalid."},
			{4, "Registration code has expired."},
			{5, "Registration code has been blocked."},
			{6, "Registration server failed to process the request."},
			{7, "Maximum users for this serial number reached"},
			{8, "Registration code is for another product."},
			{9, "Registration server does not respond. Try again later or contact support."},
			{10, "Registration was cancelled."},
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
			// This is an arithmetic shift, so a negative code gives a negative part1 that matches
			// no entry and falls back to BadCode.
			var part1 = fullErrorCode >> 24;
			var part2 = fullErrorCode & 0x00FFFFFF;

			string baseError = null;
			if (!ErrorCodes.TryGetValue(part1, out baseError))
			{
				baseError = BadCode;
			}
			Dictionary<int, string> errCodesSet;
			string specificError;
			// Example: 0x06000002 gives part1 6 and part2 2, so the result is the server-failure
			// line, a line break and "Application not found". 0x03000000 has no detail table, so
			// it gives "Registration code is invalid. (Error code: 50,331,648)", with separators
			// from the current culture.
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
