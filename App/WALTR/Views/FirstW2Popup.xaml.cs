/*
 * Popup control whose button click sets the first popup visibility on the shared MainViewModel
 * instance to Collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using App;

namespace WALTR.Views
{
    public sealed partial class FirstW2Popup : UserControl
    {
        public FirstW2Popup()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.Current.FirstW2PopupVisibility = Visibility.Collapsed;
        }
    }
}
