/*
 * Turns clicks on a title bar's close and minimize buttons into CloseInvoked and MinimizeInvoked
 * events for the hosting code to handle. Two bool dependency properties, both false by default,
 * can be set from XAML: ShowMinimizeButton and UseWhiteButtons. Moving the mouse over either
 * button changes the two buttons' z-order so that the hovered button is drawn on top.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common.Core;

namespace Shell {
    public sealed partial class TopBarView : UserControl {
        public TopBarView() {
            InitializeComponent();
        }

        public event Action CloseInvoked;
        public event Action MinimizeInvoked;

        public static readonly DependencyProperty ShowMinimizeButtonProperty = DependencyProperty.Register("ShowMinimizeButton", typeof(bool), typeof(TopBarView), new UIPropertyMetadata(false));
        public static readonly DependencyProperty UseWhiteButtonsProperty = DependencyProperty.Register("UseWhiteButtons", typeof(bool), typeof(TopBarView), new UIPropertyMetadata(false));

        /// <summary>
        /// Public, so code can raise the same notification that a click raises. It does nothing
        /// when no handler is attached.
        /// </summary>
        public void RaiseMinimizeInvoked() {
            if (MinimizeInvoked != null) {
                MinimizeInvoked();
            }
        }

        public void RaiseCloseInvoked() {
            if (CloseInvoked != null) {
                CloseInvoked();
            }
        }

        public bool ShowMinimizeButton {
            get { return (bool)GetValue(ShowMinimizeButtonProperty); }
            set { SetValue(ShowMinimizeButtonProperty, value); }
        }

        public bool UseWhiteButtons {
            get { return (bool)GetValue(UseWhiteButtonsProperty); }
            set { SetValue(UseWhiteButtonsProperty, value); }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e) {
            RaiseCloseInvoked();
        }

        private void minimizeBtn_Click(object sender, RoutedEventArgs e) {
            RaiseMinimizeInvoked();
        }

        private void minimizeBtn_MouseMove(object sender, MouseEventArgs e) {
            // Index 1 versus 0 draws the hovered minimize button above the close button in their
            // shared panel.
            Panel.SetZIndex(closeButton, 0);
            Panel.SetZIndex(minimizeButton, 1);
        }

        private void closeBtn_MouseMove(object sender, MouseEventArgs e) {
            // The z-order is swapped only while the minimize button is shown; otherwise both
            // indices stay as they are.
            if (ShowMinimizeButton) {
                Panel.SetZIndex(minimizeButton, 0);
                Panel.SetZIndex(closeButton, 1);
            }
        }
    }
}
