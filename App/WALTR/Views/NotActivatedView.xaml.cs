/*
 * Binds its XAML to the shared MainViewModel's Activation object by setting that object as
 * DataContext.
 */
using System.Windows.Controls;
using App;

namespace WALTR.Views
{
    public sealed partial class NotActivatedView : UserControl
    {
        public NotActivatedView()
        {
            InitializeComponent();

            DataContext = MainViewModel.Current.Activation;
        }
    }
}
