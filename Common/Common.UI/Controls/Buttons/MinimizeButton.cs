using System.Windows;
using System.Windows.Controls;

namespace Common.UI.Controls.Buttons
{
    /// <summary>
    /// The minimize button of a window's title bar: a dash left of the close button.
    /// </summary>
    public class MinimizeButton : Button
    {
        public MinimizeButton()
        {
            Content = "\u2013";
            Width = Height = 24;
            Margin = new Thickness(0, 0, 24, 0);
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Top;
        }
    }
}
