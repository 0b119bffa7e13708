/*
 * Binds its XAML to the Activation object of the shared MainViewModel by setting it as
 * DataContext.
 */
using System.Windows.Controls;
using App;

namespace WALTR.Views
{
    public sealed partial class NotVerifiedActivationView : UserControl
    {
        public NotVerifiedActivationView()
        {
            InitializeComponent();

            DataContext = MainViewModel.Current.Activation;
        }
    }
}
