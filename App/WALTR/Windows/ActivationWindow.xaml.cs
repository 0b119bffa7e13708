/*
 * Collects an activation key and shows the progress of activating it through four view states kept
 * in the CurrentState dependency property. Every state change passes through ChangeStateView,
 * which applies only the transitions CanDoChange allows and restyles the controls for the new
 * state. A key is sent to the shared activation view model's ActivateCommand when Return is
 * pressed, or right away when a paste yields a full-length key. The same view model is the
 * DataContext, and Current keeps a single live window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using App;
using Common.UI.Animations;
using Common.UI.Animations.Easing;
using Common.WinInterop.Helpers;
using Common.Core;
using Common.UI.Helpers;
using Common.UI.Controls;

namespace WALTR.Windows
{
	/// <summary>
	/// Interaction logic for ActivationWindow.xaml
	/// </summary>
	public sealed partial class ActivationWindow
	{
		public enum ActivationWindowState { EnteringNumber, Activating, ErrorCode, SuccessCode }
		#region Properties
		/// <summary>
		/// WPF calls ChangeStateView only when the value actually changes, so setting the current
		/// state again does nothing.
		/// </summary>
		public static DependencyProperty CurrentStateProperty = DependencyProperty.Register("CurrentState", typeof(ActivationWindowState), typeof(ActivationWindow), new FrameworkPropertyMetadata(ActivationWindowState.EnteringNumber, ChangeStateView));

		private static ActivationWindow current;
		public static ActivationWindow Current
		{
			get
			{
				if (current == null || current.IsClosed)
					current = new ActivationWindow();
				return current;
			}
		}

		public ActivationWindowState CurrentState
		{
			get { return (ActivationWindowState)GetValue(CurrentStateProperty); }
			set { SetValue(CurrentStateProperty, value); }
		}
		#endregion

		#region Constructor
		private ActivationWindow()
		{
			InitializeComponent();
			DataContext = MainViewModel.Current.Activation;

			// The icon is set only on Windows 8 or later, and any failure to load it is swallowed
			// so the window still opens.
			if (SystemInfo.OsVersion >= OsVersion.Windows8)
				try
				{
					Icon = BitmapFrame.Create(new Uri("pack://application:,,,/WALTR;component/WALTR.ico", UriKind.RelativeOrAbsolute));
				}
				catch {}
			// The paste handler replaces the default paste so pasted text can be trimmed and
			// formatted first.
			DataObject.AddPastingHandler(activationKey, OnPaste);
			activationKey.Focus();
		}
		#endregion

		#region Event handling

		private void OnPaste(object sender, DataObjectPastingEventArgs e)
		{
			var isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
			if (!isText) return;

			// Get the text data object from the operation and check that is 
			// is fixed length and in a valid format.

			var text = e.SourceDataObject.GetData(DataFormats.Text) as string;

			// Pasted text is cut to 50 characters, the default paste is cancelled, and the
			// formatted text is written into the box through the dispatcher. When the formatted
			// key is exactly 23 characters, activation is queued after that write at the same
			// priority, so the box shows the key before the command runs.
			if (text.Length > 50)
				text = text.Substring(0, 50);
			e.CancelCommand();
			text = ActivationKeyFormatter.Format(text, true);
			var op = Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
				new System.Action(() => { activationKey.Text = text; }));
			if (text != string.Empty && text.Length == 23)
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					new System.Action(
						() => { MainViewModel.Current.Activation.ActivateCommand.Execute(text); }));
		}

		private void activationKey_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				MainViewModel.Current.Activation.ActivateCommand.Execute(activationKey.Text);
		}

		/// <summary>
		/// Any edit made after an error returns the window to the entering state and removes the
		/// error styling.
		/// </summary>
		private void activationKey_RealTextChached(object sender, StringEventArgs e)
		{
			if (CurrentState == ActivationWindowState.ErrorCode)
				CurrentState = ActivationWindowState.EnteringNumber;
		}

		/// <summary>
		/// Allowed transitions: EnteringNumber from Activating or ErrorCode, Activating from
		/// EnteringNumber or ErrorCode, ErrorCode from Activating or EnteringNumber, and
		/// SuccessCode only from Activating. For example, EnteringNumber to SuccessCode is
		/// rejected.
		/// </summary>
		private static bool CanDoChange(ActivationWindowState oldVal, ActivationWindowState newVal)
		{
			switch (newVal)
			{
				case ActivationWindowState.EnteringNumber:
					return oldVal == ActivationWindowState.Activating || oldVal == ActivationWindowState.ErrorCode;
				case ActivationWindowState.Activating:
					return oldVal == ActivationWindowState.EnteringNumber || oldVal == ActivationWindowState.ErrorCode;
				case ActivationWindowState.ErrorCode:
					return oldVal == ActivationWindowState.Activating || oldVal == ActivationWindowState.EnteringNumber;
				case ActivationWindowState.SuccessCode:
					return oldVal == ActivationWindowState.Activating;
				default:
					return false;
			}
		}

		private static void ChangeStateView(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var wnd = sender as ActivationWindow;
			// On a rejected transition the property still holds the new value; only the view stays
			// unchanged.
			if (wnd == null || !CanDoChange((ActivationWindowState)e.OldValue, (ActivationWindowState)e.NewValue))
				return;

			switch ((ActivationWindowState)e.NewValue)
			{
				case ActivationWindowState.EnteringNumber:
					wnd.infoText.Foreground = (Brush)new BrushConverter().ConvertFromString("#333333");
					wnd.infoText.Text = "Enter your activation key";
					wnd.activationKey.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#5e5e5e");
					wnd.activationKey.RealTextForeground = (Brush)new BrushConverter().ConvertFromString("#333333");
					wnd.activationKey.IsEnabled = true;
					wnd.activationKey.Focus();
					wnd.congratsForm.Visibility = Visibility.Hidden;
					wnd.enterKeyForm.Visibility = Visibility.Visible;
					wnd.animPrgrs.Visibility = Visibility.Hidden;
					wnd.activateBtn.Content = "Register";
					wnd.activateBtn.IsEnabled = true;
					wnd.buyBtn.IsEnabled = true;
					break;
				case ActivationWindowState.Activating:
					wnd.activationKey.IsEnabled = false;
					wnd.buyBtn.IsEnabled = false;
					wnd.animPrgrs.Visibility = Visibility.Visible;
					wnd.activateBtn.Content = "Please wait...";
					wnd.activateBtn.IsEnabled = false;
					break;
				case ActivationWindowState.ErrorCode:
					wnd.infoText.Foreground = (Brush)new BrushConverter().ConvertFromString("#d23600");
					// The message comes from the view model's ErrorCode, so that code has to be
					// set before the state switches to ErrorCode.
					wnd.infoText.Text = RegistrationMessages.GetErrorMessage(MainViewModel.Current.Activation.ErrorCode);
					wnd.activationKey.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#d23600");
					wnd.activationKey.RealTextForeground = (Brush)new BrushConverter().ConvertFromString("#d23600");
					wnd.activationKey.IsEnabled = true;
					wnd.activationKey.Focus();
					wnd.activateBtn.IsEnabled = true;
					wnd.activateBtn.Content = "Register";
					wnd.buyBtn.IsEnabled = true;
					wnd.animPrgrs.Visibility = Visibility.Hidden;
					break;
				case ActivationWindowState.SuccessCode:
					// Brings the window to the front before the success animation plays.
					wnd.Topmost = true;
					wnd.Activate();
					const int duration = 300;
					// The button and key-entry forms slide to an offset of -20 and fade out over
					// the same duration.
					wnd.buttonsForm.CreateAnimationList(wnd)
						.EasingRenderTranslationSlideTo(duration, -20, null, new CubicEase())
						.EasingFadeOut(duration, new CubicEase())
						.Begin(null);
					// Once the key form has faded, the congratulations form starts transparent at
					// an X offset of 20, replaces the hidden forms, then slides to 0 and fades in.
					wnd.enterKeyForm.CreateAnimationList(wnd)
						.EasingRenderTranslationSlideTo(duration, -20, null, new CubicEase())
						.EasingFadeOut(duration, new CubicEase())
						.Begin((s, ee) =>
					 {
						 // A trial activation replaces the default congratulations text.
						 if (MainViewModel.Current.Activation.CurrentActivationState == ActivationState.Trial)
							 wnd.congratsText1.Text = "Your 14-day trial has been successfully activated.";
						 wnd.congratsForm.Opacity = 0;
						 wnd.congratsForm.Visibility = Visibility.Visible;
						 wnd.enterKeyForm.Visibility = Visibility.Hidden;
						 wnd.buttonsForm.Visibility = Visibility.Hidden;
						 wnd.congratsForm.FindOrAddRenderTransform<TranslateTransform>().X = 20;
						 wnd.congratsForm.CreateAnimationList(wnd).EasingRenderTranslationSlideTo(duration, 0, null, new CubicEase()).
							EasingFadeIn(duration, new CubicEase()).Begin(null);
					 });
					break;
			}
		}
		#endregion

		private void controlBox_CloseInvoked()
		{
			// Hiding is queued on the dispatcher, so it runs after Close has returned.
			var op = Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Common.Core.Action(() => { Visibility = Visibility.Hidden; }));
			Close();
		}

		private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			DragMove();
		}

		/// <summary>
		/// The OK button on the congratulations form closes the window.
		/// </summary>
		private void OkBtn_OnClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
