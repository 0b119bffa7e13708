/*
 * Sets the shared MainViewModel as DataContext for the bindings in its XAML.
 */
using System.Windows.Controls;
using App;

namespace WALTR.Views
{
    public sealed partial class iTunesRestrictions : UserControl
    {
        public iTunesRestrictions()
        {
            InitializeComponent();

            DataContext = MainViewModel.Current;
        }
    }
}
