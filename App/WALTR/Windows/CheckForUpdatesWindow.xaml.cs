using System.Windows;
using App;

namespace WALTR.Windows
{
	public enum CheckingWindowsStates
	{
		NeedUpdate,
		NoUpdate,
		Downloading,
		ErrorOccurred
	}

	/// <summary>
	/// The update window; <see cref="CurrentState"/> picks the part it shows.
	/// </summary>
	public sealed partial class CheckForUpdatesWindow
	{
		private CheckingWindowsStates currentState;

		public CheckForUpdatesWindow()
		{
			InitializeComponent();
			DataContext = MainViewModel.Current.UpdatingViewModel;
			CurrentState = CheckingWindowsStates.NoUpdate;
		}

		public static CheckForUpdatesWindow Current { get; set; }

		public CheckingWindowsStates CurrentState
		{
			get { return currentState; }
			set
			{
				currentState = value;
				NeedUpdate.Visibility = value == CheckingWindowsStates.NeedUpdate ? Visibility.Visible : Visibility.Collapsed;
				NoUpdate.Visibility = value == CheckingWindowsStates.NoUpdate ? Visibility.Visible : Visibility.Collapsed;
				DownloadingUpdates.Visibility = value == CheckingWindowsStates.Downloading ? Visibility.Visible : Visibility.Collapsed;
				ErrorOccurred.Visibility = value == CheckingWindowsStates.ErrorOccurred ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private void controlBox_CloseInvoked()
		{
			Close();
		}

		private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			DragMove();
		}
	}
}
