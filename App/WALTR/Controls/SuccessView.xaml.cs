/*
 * Code-behind for a sealed WPF user control whose only work is loading its XAML markup.
 */
#region using

using System.Windows.Controls;

#endregion

namespace WALTR.Controls
{
    /// <summary>
    /// Interaction logic for SuccessView.xaml
    /// </summary>
    public sealed partial class SuccessView : UserControl
    {
        #region Constructors

        public SuccessView ()
        {
            // Builds the content defined in the XAML; without this call the control shows nothing.
            InitializeComponent ();
        }

        #endregion
    }
}
