using System.Windows;
using System.Windows.Data;
using App;
using WALTR.Converters;

namespace WALTR.Windows
{
	/// <summary>
	/// The main window: the top panel and, by licence and device state, the screen that applies.
	/// </summary>
	public sealed partial class MainWindow
	{
		#region Properties
		private static volatile MainWindow current;

		/// <summary>The window last created (null before the first); read from any thread.</summary>
		public static MainWindow Current
		{
			get { return current; }
		}
		#endregion

		#region Constructor
		public MainWindow()
		{
			current = this;
			InitializeComponent();
			BindScreen(NotConnectedView, "notConnected");
			BindScreen(DropZoneView, "dropZone");
			BindScreen(ITunesRestrictionsView, "itunesRestrictions");
			BindScreen(TrustRestrictionsView, "trustRestrictions");
			BindScreen(NotVerifiedActivationView, "notVerifiedActivation");
			BindScreen(NotActivatedView, "notActivated");
			BindScreen(TrialExpiredView, "trialExpired");
		}
		#endregion

		#region Methods
		/// <summary>
		/// Shows the screen when MultiConverter says so. The converter reads the view model itself; the bindings
		/// only make it run again when one of the states it reads changes.
		/// </summary>
		private static void BindScreen(FrameworkElement screen, string name)
		{
			var binding = new MultiBinding { Converter = new MultiConverter(), ConverterParameter = name };
			foreach (var path in new[] { "CurrentDeviceViewModel", "Activation.CurrentActivationState", "CurrentDeviceViewModel.TrustedDevice", "CurrentDeviceViewModel.ErrorViewModelInstanse.ItunesLoaded" })
				binding.Bindings.Add(new Binding(path) { Source = MainViewModel.Current });
			screen.SetBinding(VisibilityProperty, binding);
		}

		private void controlBox_CloseInvoked()
		{
			Close();
		}

		private void controlBox_MinimizeInvoked()
		{
			WindowState = WindowState.Minimized;
		}
		#endregion
	}
}
