using System.Windows.Controls;

namespace Common.UI.Controls
{
    /// <summary>
    /// The "please wait" marker: a progress bar that runs without end.
    /// </summary>
    public class IndeterminateProgressImage : ProgressBar
    {
        public IndeterminateProgressImage()
        {
            IsIndeterminate = true;
            Height = 4;
        }
    }
}
