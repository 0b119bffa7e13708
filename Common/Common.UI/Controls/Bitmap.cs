using System.Windows.Controls;

namespace Common.UI.Controls
{
    /// <summary>
    /// A picture of the programs' screens (an <see cref="Image"/>; empty while it has no Source).
    /// </summary>
    public class Bitmap : Image
    {
    }
}
