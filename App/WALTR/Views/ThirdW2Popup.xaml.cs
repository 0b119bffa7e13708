/*
 * Popup bound to the shared MainViewModel; its button click sets that view model's third popup
 * visibility to Collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using App;

namespace WALTR.Views
{
    public sealed partial class ThirdW2Popup : UserControl
    {
        public ThirdW2Popup()
        {
            InitializeComponent();

            DataContext = MainViewModel.Current;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.Current.ThirdW2PopupVisibility = Visibility.Collapsed;
        }
    }
}
