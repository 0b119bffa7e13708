/*
 * Chooses whether an activation button is shown from the bound ActivationState and the button name
 * given as ConverterParameter; ConvertBack throws, so it works one way only.
 */
using App;

namespace WALTR.Converters
{
    public sealed class ActivationStateToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string cmd = parameter.ToString();
            ActivationState cVal = (ActivationState)value;
            System.Windows.Visibility result = System.Windows.Visibility.Visible;
            // Any other name leaves the result Visible; parameter must be non-null and value a
            // boxed ActivationState, or the first lines throw.
            if (cmd.Equals("registerBtn"))
            {
                result = cVal != ActivationState.Activated ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            else if (cmd.Equals("requestTrialBtn"))
            {
                result = (cVal != ActivationState.NotActivated) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
            else if (cmd.Equals("daysLeftBtn"))
            {
                // The days count is read from MainViewModel.Current, not from the binding, so a
                // Trial state with TrialDaysLeft of -1 still collapses this button.
                result = (cVal == ActivationState.Trial && MainViewModel.Current.Activation.TrialDaysLeft != -1) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            return result;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
