/*
 * Uses the shared MainViewModel's Activation object as DataContext for the bindings in its XAML.
 */
using System.Windows.Controls;
using App;

namespace WALTR.Views
{
    public sealed partial class SubscriptionExpiredView : UserControl
    {
        public SubscriptionExpiredView()
        {
            InitializeComponent();

            DataContext = MainViewModel.Current.Activation;
        }
    }
}
