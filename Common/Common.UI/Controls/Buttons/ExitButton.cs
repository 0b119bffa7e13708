using System.Windows;
using System.Windows.Controls;

namespace Common.UI.Controls.Buttons
{
    /// <summary>
    /// The close button of a window's title bar: a small cross in the top right corner.
    /// </summary>
    public class ExitButton : Button
    {
        public ExitButton()
        {
            Content = "\u2715";
            Width = Height = 24;
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Top;
        }
    }
}
