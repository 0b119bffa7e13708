/*
 * Single-instance window where the user enters an email address to request a trial key, with its
 * look driven by the CurrentState dependency property. Pressing Enter in the field or pasting text
 * validates the address; if it is valid, the Activation view model's RequestTrialCommand runs with
 * it. ChangeStateView restyles and animates the forms as the state moves between entering,
 * processing, error and success, but only along transitions that CanDoChange allows. Editing the
 * text after an error returns the state to EnteringEmail. Instances are obtained through Current,
 * which builds a new window once the previous one has closed.
 */
using System;
using System.Windows;
using App;
using Common.UI;
using Common.UI.Animations;
using Common.UI.Controls;
using Common.UI.Helpers;

namespace WALTR.Windows
{
	public sealed partial class RequestTrialWindow
	{
		#region Static variables

		// ReSharper disable once InconsistentNaming
		private static RequestTrialWindow current;

		#endregion

		#region Ctor

		/// <summary>
		/// Private, so instances come only from Current; the window binds to the shared Activation
		/// view model, whose trial command the handlers execute.
		/// </summary>
		private RequestTrialWindow()
		{
			// Initialize win
			this.InitializeComponent();

			// Set data context
			this.DataContext = MainViewModel.Current.Activation;

			// The window icon is loaded only on Windows 7 or later, and any failure while loading
			// it is swallowed so the window still opens.
			if (Common.WinInterop.Helpers.SystemInfo.OsVersion >= Common.WinInterop.Helpers.OsVersion.Seven)
			{
				try
				{
					var uriSource = new Uri("pack://application:,,,/WALTR;component/WALTR.ico",
						UriKind.RelativeOrAbsolute);
					this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(uriSource);
				}
				catch
				{
					// ignored
				}
			}

			// Hooks pasting into the field so that pasted text is submitted at once, without
			// pressing Enter.
			DataObject.AddPastingHandler(this.activationKey, this.OnPaste);
			this.activationKey.Focus();
		}

		#endregion

		#region Dependency properties

		/// <summary>
		/// Defaults to EnteringEmail, and every change of value runs ChangeStateView, which is the
		/// only place in this class that switches the forms.
		/// </summary>
		public static DependencyProperty CurrentStateProperty =
			DependencyProperty.Register("CurrentState", typeof(TrialWindowState), typeof(RequestTrialWindow),
				new FrameworkPropertyMetadata(TrialWindowState.EnteringEmail, ChangeStateView));

		#endregion

		#region Public properties

		/// <summary>
		///     Gets window instace
		/// </summary>
		public static RequestTrialWindow Current
		{
			get
			{
				// A closed WPF window cannot be shown again, so a fresh one is built once IsClosed
				// is set.
				if (current == null || current.IsClosed)
				{
					current = new RequestTrialWindow();
				}

				return current;
			}
		}

		public TrialWindowState CurrentState
		{
			get { return (TrialWindowState) this.GetValue(CurrentStateProperty); }
			set { this.SetValue(CurrentStateProperty, value); }
		}

		#endregion


		#region Handlers

		private void OnPaste(object sender, DataObjectPastingEventArgs e)
		{
			// Only text data is handled, and the paste is not cancelled. The pasted text alone,
			// not the field's combined contents, is validated and submitted.
			var isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
			if (!isText) return;

			var text = e.SourceDataObject.GetData(DataFormats.Text) as string;

			if (this.ValidateEmail(text))
				MainViewModel.Current.Activation.RequestTrialCommand.Execute(text);
		}

		public bool ValidateEmail(string email)
		{
			var validation = new Common.UI.ValidationRules.EmailValidationRule();

			// Passes only if the email rule accepts the text and it is not the literal placeholder
			// address; otherwise the field is restyled to mark the error and false is returned.
			if (validation.Validate(email, System.Globalization.CultureInfo.CurrentCulture) ==
			    System.Windows.Controls.ValidationResult.ValidResult && email.Equals("your@email.com") == false)
			{
				return true;
			}

			this.activationKey.BorderBrush =
				(System.Windows.Media.Brush)
				new System.Windows.Media.BrushConverter().ConvertFromString("#d23600");
			this.activationKey.RealTextForeground =
				(System.Windows.Media.Brush)
				(System.Windows.Media.Brush)
				new System.Windows.Media.BrushConverter().ConvertFromString("#d23600");
			this.activationKey.Background =
				(System.Windows.Media.Brush)
				new System.Windows.Media.BrushConverter().ConvertFromString("#3E181E");

			return false;
		}

		private void activationKey_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Both keys are tested, though Return and Enter share one value in WPF's Key enum.
			if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Enter)
			{
				if (this.ValidateEmail(this.activationKey.Text))
					MainViewModel.Current.Activation.RequestTrialCommand.Execute(this.activationKey.Text);
			}
		}

		private void activationKey_RealTextChached(object sender, StringEventArgs e)
		{
			// Any edit after an error clears the error state; in other states, a text change does
			// nothing.
			if (this.CurrentState == TrialWindowState.ErrorCode) this.CurrentState = TrialWindowState.EnteringEmail;
		}

		/// <summary>
		/// Allowed moves: EnteringEmail from Processing or ErrorCode, Processing from EnteringEmail
		/// or ErrorCode, ErrorCode from Processing or EnteringEmail, and SuccessCode only from
		/// Processing. Nothing leaves SuccessCode.
		/// </summary>
		private static bool CanDoChange(TrialWindowState oldVal, TrialWindowState newVal)
		{
			switch (newVal)
			{
				case TrialWindowState.EnteringEmail:
					return oldVal == TrialWindowState.Processing || oldVal == TrialWindowState.ErrorCode;
				case TrialWindowState.Processing:
					return oldVal == TrialWindowState.EnteringEmail || oldVal == TrialWindowState.ErrorCode;
				case TrialWindowState.ErrorCode:
					return oldVal == TrialWindowState.Processing || oldVal == TrialWindowState.EnteringEmail;
				case TrialWindowState.SuccessCode:
					return oldVal == TrialWindowState.Processing;
				default:
					return false;
			}
		}

		private static void ChangeStateView(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var wnd = sender as RequestTrialWindow;
			if (wnd == null) return;
			// The callback runs after the property already holds the new value, so a rejected
			// transition leaves CurrentState changed while the controls keep their previous look.
			if (!CanDoChange((TrialWindowState) e.OldValue, (TrialWindowState) e.NewValue)) return;

			switch ((TrialWindowState) e.NewValue)
			{
				case TrialWindowState.EnteringEmail:
					{
						wnd.activationKey.BorderBrush =
							(System.Windows.Media.Brush)
							new System.Windows.Media.BrushConverter().ConvertFromString("#5e5e5e");
						wnd.activationKey.RealTextForeground =
							(System.Windows.Media.Brush)
							(System.Windows.Media.Brush)
							new System.Windows.Media.BrushConverter().ConvertFromString("#333333");

						wnd.activationKey.IsEnabled = true;
						wnd.activationKey.Focus();

						wnd.congratsForm.Visibility = Visibility.Collapsed;
						wnd.enterKeyForm.Visibility = Visibility.Visible;
						wnd.animPrgrs.Visibility = Visibility.Collapsed;
					}
					wnd.activateBtn.Content = "Request Trial";
					wnd.activateBtn.IsEnabled = true;
					break;
				case TrialWindowState.Processing:
					{
						// The field is disabled and the progress indicator shown while a request
						// is pending; EnteringEmail re-enables the field and hides the indicator.
						wnd.activationKey.IsEnabled = false;
						wnd.animPrgrs.Visibility = Visibility.Visible;
					}
					wnd.activateBtn.Content = "Please wait...";
					wnd.activateBtn.IsEnabled = false;
					break;
				case TrialWindowState.ErrorCode:
					{
						// Brings the window to the front so the result is seen.
						wnd.Topmost = true;
						wnd.Activate();

						const int duration = 300;

						wnd.buttonsForm.CreateAnimationList(wnd)
							.EasingRenderTranslationSlideTo(duration, -20)
							.EasingFadeOut(duration).Begin();


						// Both forms slide toward -20 and fade out. When the entry form's
						// animation completes, it and the buttons are collapsed, and congratsForm
						// starts at opacity 0 with an X offset of 20, then slides to 0 and fades
						// in.
						wnd.enterKeyForm.CreateAnimationList(wnd)
							.EasingRenderTranslationSlideTo(duration, -20)
							.EasingFadeOut(duration).Begin((s, ee) =>
							{
								wnd.congratsForm.Opacity = 0;
								wnd.congratsForm.Visibility = Visibility.Visible;
								wnd.enterKeyForm.Visibility = wnd.buttonsForm.Visibility = Visibility.Collapsed;

								wnd.congratsForm
									.FindOrAddRenderTransform<System.Windows.Media.TranslateTransform>().X = 20;

								wnd.congratsForm.CreateAnimationList(wnd)
									.EasingRenderTranslationSlideTo(duration, 0)
									.EasingFadeIn(duration).Begin();
							});
					}
					break;
				case TrialWindowState.SuccessCode:
					{
						wnd.Topmost = true;
						wnd.Activate();

						const int duration = 300;

						// Same sequence as the error case, but only here is the message text set
						// before the form is revealed.
						wnd.congratsText1.Text =
							"Your trial activation key has been processed successfully. Please check your inbox.";

						wnd.buttonsForm.CreateAnimationList(wnd)
							.EasingRenderTranslationSlideTo(duration, -20)
							.EasingFadeOut(duration).Begin();

						wnd.enterKeyForm.CreateAnimationList(wnd)
							.EasingRenderTranslationSlideTo(duration, -20)
							.EasingFadeOut(duration).Begin((s, ee) =>
							{
								wnd.congratsForm.Opacity = 0;
								wnd.congratsForm.Visibility = Visibility.Visible;
								wnd.enterKeyForm.Visibility = wnd.buttonsForm.Visibility = Visibility.Collapsed;

								wnd.congratsForm
									.FindOrAddRenderTransform<System.Windows.Media.TranslateTransform>().X = 20;

								wnd.congratsForm.CreateAnimationList(wnd)
									.EasingRenderTranslationSlideTo(duration, 0)
									.EasingFadeIn(duration).Begin();
							});
					}
					break;
			}
		}

		private void controlBox_CloseInvoked()
		{
			this.Close();
		}

		private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		/// <summary>
		/// Both the OK button and the control box close the window; a later Current call then
		/// builds a new one.
		/// </summary>
		private void OkBtn_OnClick(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		#endregion


		public enum TrialWindowState
		{
			EnteringEmail = 0,
			Processing = 1,
			ErrorCode = 2,
			SuccessCode = 3
		}
	}
}
