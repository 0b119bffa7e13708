using System.Windows.Controls;

namespace Common.UI.Controls
{
    /// <summary>
    /// A flat button of the programs' look.
    /// </summary>
    public class MetroButton : Button
    {
    }
}
