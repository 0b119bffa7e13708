/*
 * Shows the product name, license status, version and credits in one reusable about window.
 * Current hands out a single instance and builds a fresh one once the previous window has closed.
 * The constructor reads the activation state, trial days and last activated key, loads the credits
 * as rich text into Discription, and sends hyperlink clicks in that text to the browser.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using App;
using Common.Core;
using Common.WinInterop.Helpers;
using WALTR.Controls;

namespace WALTR.Windows
{
	/// <summary>
	/// Interaction logic for AboutWindow.xaml
	/// </summary>
	public sealed partial class AboutWindow
	{
		#region Properties
		private static AboutWindow current;
		public static AboutWindow Current
		{
			get
			{
				// A closed WPF window cannot be shown again, so a closed instance is replaced
				// rather than reused.
				if (current == null || current.IsClosed)
					current = new AboutWindow();
				return current;
			}
		}
		#endregion

		#region Constructor
		private AboutWindow()
		{
			InitializeComponent();
			ProductName.Text = "WALTR";
			var state = MainViewModel.Current.Activation.CurrentActivationState;
			var daysLeft = MainViewModel.Current.Activation.TrialDaysLeft;
			var lastActivatedKey = SettingsController.Instance.GetLastActivatedKey();
			var licenseText = string.Empty;
			switch (state)
			{
				case ActivationState.Activated:
					licenseText = string.Format("Activated ({0})", lastActivatedKey);
					break;
				// A trial whose day count is -1 falls through to default and leaves the license
				// text empty; a trial with 5 days left shows "Trial license (5 days left)".
				case ActivationState.Trial when daysLeft != -1:
					licenseText = string.Format("Trial license ({0} days left)", daysLeft);
					break;
				case ActivationState.TrialExpired:
					licenseText = string.Format("Trial license expired");
					break;
				case ActivationState.NotActivated:
					licenseText = "Not activated";
					break;
				case ActivationState.TrialRunLimitReached:
					licenseText = "Exceeded the permitted amount of offline launches";
					break;
				default:
					break;
			}
			LicenseData.Text = licenseText;
			Version.Text = SettingsController.Instance.GetProgramVersion()?.ToString(3);

			// Hyperlinks inside the rich text raise a bubbling RequestNavigate event, which is
			// caught here on the container.
			Discription.AddHandler(Hyperlink.RequestNavigateEvent, new RoutedEventHandler(HandleRequestNavigate));

			// The credits are turned into bytes with the system default encoding and loaded as RTF
			// over the current selection.
			var s = new MemoryStream(System.Text.Encoding.Default.GetBytes(CreditsText.Credits));
			Discription.Selection.Load(s, DataFormats.Rtf);
		}
		#endregion

		#region Methods
		void HandleRequestNavigate(object sender, RoutedEventArgs args)
		{
			var eargs = args as RequestNavigateEventArgs;
			if (eargs != null)
			{
				ProcessHelper.SafeStartBrowserLink(eargs.Uri.ToString());
			}
		}
		#endregion

		private void controlBox_CloseInvoked()
		{
			Close();
		}

		/// <summary>
		/// Lets the user move the window by dragging its border.
		/// </summary>
		private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			DragMove();
		}
	}
}
