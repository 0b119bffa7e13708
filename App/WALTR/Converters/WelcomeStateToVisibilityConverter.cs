/*
 * Shows a view only when the bound WSStates value matches the state named by the
 * ConverterParameter; ConvertBack throws, so it works one way only.
 */
using WALTR.Enums;
using System;
using System.Globalization;

namespace WALTR.Converters
{
	public sealed class WelcomeStateToVisibilityConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string cmd = parameter.ToString();
			WSStates state = (WSStates)value;
			System.Windows.Visibility result = System.Windows.Visibility.Collapsed;
			// Each name checks one state and otherwise keeps Collapsed, so an unknown or misspelt
			// parameter collapses the view in every state.
			if (cmd.Equals("welcome")) result = state == WSStates.WelcomeVideo ? System.Windows.Visibility.Visible : result;
			else if (cmd.Equals("trial")) result = state == WSStates.TrialVideo ? System.Windows.Visibility.Visible : result;
			else if (cmd.Equals("none")) result = state == WSStates.None ? System.Windows.Visibility.Visible : result;

			return result;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
