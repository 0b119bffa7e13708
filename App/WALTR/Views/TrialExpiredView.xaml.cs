/*
 * Sets the shared MainViewModel's Activation object as DataContext for its XAML bindings.
 */
using System.Windows.Controls;
using App;

namespace WALTR.Views
{
    public sealed partial class TrialExpiredView : UserControl
    {
        public TrialExpiredView()
        {
            InitializeComponent();

            DataContext = MainViewModel.Current.Activation;
        }
    }
}
