/*
 * Plain window bound to the shared MainViewModel, which can be closed from its control box,
 * dragged by a border and reused through Current.
 */
using System.Windows;
using App;
using Common.UI;

namespace WALTR.Windows
{
	public sealed partial class TrialExpiredWindow
	{
		#region Static variables

		// ReSharper disable once InconsistentNaming
		private static TrialExpiredWindow current;

		#endregion

		#region Ctor

		public TrialExpiredWindow()
		{
			// Initialize win
			this.InitializeComponent();

			// Set data context
			this.DataContext = MainViewModel.Current;
		}

		#endregion


		#region Public properties

		/// <summary>
		///     Gets window instace
		/// </summary>
		public static TrialExpiredWindow Current
		{
			get
			{
				// Rebuilt once closed, since a closed WPF window cannot be shown again; the
				// constructor is public, so callers can also create instances outside this cache.
				if (current == null || current.IsClosed)
				{
					current = new TrialExpiredWindow();
				}

				return current;
			}
		}

		#endregion

		#region Handlers

		private void controlBox_CloseInvoked()
		{
			this.Close();
		}

		private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		#endregion
	}
}
