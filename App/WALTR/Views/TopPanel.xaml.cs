/*
 * Top panel bound to the shared MainViewModel; pressing the left mouse button on its drag border
 * lets the user drag the main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App;
using WALTR.Windows;

namespace WALTR.Views
{
    public sealed partial class TopPanel : UserControl
    {
        public TopPanel()
        {
            InitializeComponent();

            DataContext = MainViewModel.Current;
        }

        private void DragBorder_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Current.DragMove();
        }
    }
}
