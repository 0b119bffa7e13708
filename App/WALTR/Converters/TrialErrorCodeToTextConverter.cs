/*
 * Turns a numeric trial-request error code into the message shown to the user; ConvertBack throws,
 * so it works one way only.
 */
using System;
using System.Globalization;

namespace WALTR.Converters
{
	public sealed class TrialErrorCodeToTextConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string result;

			// value must be a boxed int; the unboxing cast throws for null or for any other type.
			int errorCode = (int)value;

			// Only codes 6 and 5 get their own messages; every other code, zero and negatives
			// included, gets the generic support message.
			if (errorCode == 6) result = "An error occurred. The e-mail address you specified has already been used.";
			else if (errorCode == 5) result = "An error occurred. You've reached the maximum amount of trial requests.";
			else result = "An unknown error occurred. Please try again later or contact our support team. To talk to a human – call 1-555-010-0199 or email support@vendor.example.";


			return result;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
