/*
 * Shows the trust restrictions view against the shared main view model and moves its arrow back
 * and forth for as long as the view exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.Core;
using Common.UI.Animations;
using Common.UI.Animations.Easing;
using Common.UI.Controls;
using App;
using Action = Common.Core.Action;

namespace WALTR.Views
{
	public partial class TrustRestrictions
	{
		public TrustRestrictions()
		{
			InitializeComponent();
            DataContext = MainViewModel.Current;
			AnimateArrow();
		}

		/// <summary>
		/// Queues two sine-eased margin slides to be run one after the other. The completion
		/// callback calls AnimateArrow again, and that call queues a new sequence through the
		/// dispatcher, so the motion repeats without ending.
		/// </summary>
		private void AnimateArrow()
		{
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
			                                                                new Action(() => Arrow.CreateAnimationList()
				                                                                               .EasingMarginSlideTo(300, 83.2, 225, 0, 0, new SineEase())
				                                                                               .EasingMarginSlideTo(300, 83.2, 212.5, 0, 0, new SineEase())
				                                                                               .BeginSequential((s, e) => AnimateArrow())
				                                                                               ));
		}
	}
}
