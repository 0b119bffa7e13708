/*
 * Moves the four corner paws of the drop zone between two margin sets: StretchAnimation slides
 * them to 15 and DragLeaveAnimation slides them back to 30. Both handlers take the same write
 * lock, so one call starts all four of its animations before another call can begin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.Core;
using Common.UI.Animations;
using Common.UI.Animations.Easing;
using System.Threading;
using App;

namespace WALTR.Views
{
	/// <summary>
	/// Заключает в себе логику представления DropZone.
	/// </summary>
	public sealed partial class DropZone
	{
		// Сихронизирует состояние объекта DropZone
		private readonly ReaderWriterLockSlim _dataLocker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

		/// <summary>
		/// Реализация конструктора объекта DropZone. 
		/// </summary>
		public DropZone()
		{
			InitializeComponent();
			// Bindings in the view resolve against the shared MainViewModel.Current instance.
			DataContext = MainViewModel.Current;
			PreviewDragLeave += DragLeaveAnimation;
		}

		/// <summary>
		/// Установка Margin-ов лапкам dropZone.
		/// </summary>
		public void StretchAnimation(object sender, System.Windows.DragEventArgs args)
		{
			// The lock does not allow recursion, so if the same thread enters either handler while
			// it holds the lock, it throws LockRecursionException instead of waiting.
			_dataLocker.EnterWriteLock();
			try
			{
				// Invoke blocks until the top-left animation has started on the dispatcher thread;
				// the other three then start on the calling thread.
				Application.Current.Dispatcher.Invoke(
				  DispatcherPriority.Normal,
				  new Common.Core.Action(() =>
				  {
					  // Each paw is nonzero only in the two positions that match its corner, for
					  // example top-left (15, 15, 0, 0) and bottom-right (0, 0, 15, 15).
					  lapki_left_top.CreateAnimationList(this).EasingMarginSlideTo(200,
						  15, 15, 0, 0, new CircleEase(),
						  System.Windows.Media.Animation.FillBehavior.HoldEnd).BeginSequential();
				  })
				  );


				lapki_left_bottom.CreateAnimationList(this).EasingMarginSlideTo(200,
				  15, 0, 0, 15, new CircleEase(),
				  System.Windows.Media.Animation.FillBehavior.HoldEnd).BeginSequential();
				lapki_right_top.CreateAnimationList(this).EasingMarginSlideTo(200,
				  0, 15, 15, 0, new CircleEase(),
				  System.Windows.Media.Animation.FillBehavior.HoldEnd).BeginSequential();
				// Only the bottom-right list adds a Wait(500) step after its slide.
				lapki_right_bottom.CreateAnimationList(this).EasingMarginSlideTo(200,
				  0, 0, 15, 15, new CircleEase(),
				  System.Windows.Media.Animation.FillBehavior.HoldEnd).Wait(500, System.Windows.Media.Animation.FillBehavior.HoldEnd).BeginSequential();

			}
			finally
			{
				_dataLocker.ExitWriteLock();
			}
		}

		/// <summary>
		/// Установка Margin-ов лапкам dropZone при Drag&amp;Drop.
		/// </summary>
		public void DragLeaveAnimation(object sender, System.Windows.DragEventArgs args)
		{
			_dataLocker.EnterWriteLock();
			try
			{
				Application.Current.Dispatcher.Invoke(
				  DispatcherPriority.Normal,
				  new Common.Core.Action(() =>
				  {
					  // Same pattern with 30 in place of 15, for example top-left (30, 30, 0, 0).
					  lapki_left_top.CreateAnimationList(this).EasingMarginSlideTo(200,
						  30, 30, 0, 0, new CircleEase(),
						  System.Windows.Media.Animation.FillBehavior.HoldEnd).BeginSequential();
				  })
				  );


				lapki_left_bottom.CreateAnimationList(this).EasingMarginSlideTo(200,
				  30, 0, 0, 30, new CircleEase(),
				  System.Windows.Media.Animation.FillBehavior.HoldEnd).BeginSequential();
				lapki_right_top.CreateAnimationList(this).EasingMarginSlideTo(200,
				  0, 30, 30, 0, new CircleEase(),
				  System.Windows.Media.Animation.FillBehavior.HoldEnd).BeginSequential();
				lapki_right_bottom.CreateAnimationList(this).EasingMarginSlideTo(200,
				  0, 0, 30, 30, new CircleEase(),
				  System.Windows.Media.Animation.FillBehavior.HoldEnd).BeginSequential();

			}
			finally
			{
				// The lock is released in finally, so an exception thrown during an animation
				// cannot leave it held and block every later drag event.
				_dataLocker.ExitWriteLock();
			}
		}
	}
}
