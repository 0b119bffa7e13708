/*
 * Popup control whose button click sets the second popup visibility on the shared MainViewModel
 * instance to Collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using App;

namespace WALTR.Views
{
    public sealed partial class SecondW2Popup : UserControl
    {
        public SecondW2Popup()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.Current.SecondW2PopupVisibility = Visibility.Collapsed;
        }
    }
}
