using System.Windows;
using System.Windows.Shell;

namespace Common.UI.Helpers
{
    /// <summary>
    /// Taskbar button progress of a window, through WPF's own <see cref="TaskbarItemInfo"/>.
    /// </summary>
    public static class WPFExtensions
    {
        public static void SetTaskbarProgressState(Window window, Windows7Taskbar.ThumbnailProgressState state)
        {
            GetTaskbarItemInfo(window).ProgressState = (TaskbarItemProgressState)state;
        }

        /// <summary>Sets the progress shown on the taskbar button, in percent (0 to 100).</summary>
        public static void SetTaskbarProgress(Window window, float percent)
        {
            GetTaskbarItemInfo(window).ProgressValue = percent / 100;
        }

        private static TaskbarItemInfo GetTaskbarItemInfo(Window window)
        {
            return window.TaskbarItemInfo ?? (window.TaskbarItemInfo = new TaskbarItemInfo());
        }
    }

    public static class Windows7Taskbar
    {
        /// <summary>The states of the taskbar button's progress, valued as WPF's own.</summary>
        public enum ThumbnailProgressState
        {
            NoProgress = TaskbarItemProgressState.None,
            Indeterminate = TaskbarItemProgressState.Indeterminate,
            Normal = TaskbarItemProgressState.Normal,
            Error = TaskbarItemProgressState.Error
        }
    }
}
