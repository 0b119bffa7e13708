/*
 * Chooses the visibility of several panels from the shared MainViewModel.Current state, picking
 * the panel by the string ConverterParameter. The values array from the MultiBinding is never
 * read, so its bindings only decide when WPF runs Convert again. Device panels need the right
 * device state and an activation state other than NotVerified, TrialExpired and
 * LicenseIncompatible, while each activation panel matches a single state. Any other parameter
 * gives Collapsed, and ConvertBack throws.
 */
using App;
using System.Windows.Data;

namespace WALTR.Converters
{
    public sealed class MultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Visibility result = System.Windows.Visibility.Collapsed;

            // When parameter is a string this compares by value; a null parameter throws before
            // any branch is chosen.
            if (parameter.Equals("itunesRestrictions"))
            {
                // Visible only when a device view model exists and ItunesLoaded is exactly true,
                // so a null ItunesLoaded hides it.
                if (MainViewModel.Current.CurrentDeviceViewModel != null && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.NotVerified) && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.TrialExpired) && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.LicenseIncompatible))
                {
                    result = MainViewModel.Current.CurrentDeviceViewModel.ErrorViewModelInstanse.ItunesLoaded == true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
            else if (parameter.Equals("trustRestrictions"))
            {
                // This branch needs ItunesLoaded to be false, so it is never shown with the iTunes
                // panel; a TrustedDevice of false or null shows it.
                if (MainViewModel.Current.CurrentDeviceViewModel != null && MainViewModel.Current.CurrentDeviceViewModel.ErrorViewModelInstanse.ItunesLoaded == false && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.NotVerified) && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.TrialExpired) && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.LicenseIncompatible))
                {
                    result = MainViewModel.Current.CurrentDeviceViewModel.TrustedDevice == true ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                }
            }
            else if (parameter.Equals("notConnected"))
            {
                // Only this branch needs CurrentDeviceViewModel to be null, which keeps it apart
                // from the three device panels.
                if (MainViewModel.Current.CurrentDeviceViewModel == null && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.NotVerified) && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.TrialExpired) && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.LicenseIncompatible))
                {
                    result = System.Windows.Visibility.Visible;
                }
            }
            else if (parameter.Equals("dropZone"))
            {
                // This branch needs TrustedDevice true and ItunesLoaded false, the opposite of the
                // trust case, so at most one of the iTunes, trust and drop zone panels is visible.
                if (MainViewModel.Current.CurrentDeviceViewModel != null && MainViewModel.Current.CurrentDeviceViewModel.TrustedDevice == true && MainViewModel.Current.CurrentDeviceViewModel.ErrorViewModelInstanse.ItunesLoaded == false && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.NotVerified) && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.TrialExpired) && !MainViewModel.Current.Activation.CurrentActivationState.Equals(ActivationState.LicenseIncompatible))
                {
                    result = System.Windows.Visibility.Visible;
                }
            }
            else if (parameter.Equals("notVerifiedActivation"))
            {
                result = MainViewModel.Current.Activation.CurrentActivationState != ActivationState.NotVerified
                    ? System.Windows.Visibility.Collapsed
                    : System.Windows.Visibility.Visible;
            }
            else if (parameter.Equals("notActivated"))
            {
                // NotActivated does not block the device panels, so with NotActivated and a
                // trusted device whose ItunesLoaded is false, this panel and dropZone are both
                // Visible.
                result = MainViewModel.Current.Activation.CurrentActivationState !=
                         ActivationState.NotActivated
                    ? System.Windows.Visibility.Collapsed
                    : System.Windows.Visibility.Visible;
            }
            else if (parameter.Equals("trialExpired"))
            {
                result = MainViewModel.Current.Activation.CurrentActivationState !=
                         ActivationState.TrialExpired
                             ? System.Windows.Visibility.Collapsed
                             : System.Windows.Visibility.Visible;
            }


            return result;

        }
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
