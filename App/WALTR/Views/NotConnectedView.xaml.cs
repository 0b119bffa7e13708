/*
 * Runs the not-connected screen's animations, moving the Cable, Phone and Text elements through
 * chained animation lists. The constructor sets the shared MainViewModel as DataContext and starts
 * the cable shake at once. AnimateDeviceConnected and AnimateDeviceDisconnected switch between the
 * two layouts. All three methods take the same write lock, so calls from different threads run one
 * at a time. Each method then starts its animations through a synchronous Dispatcher.Invoke, which
 * runs them on the UI thread.
 */
using System.Windows.Controls;
using App;
using Common.Core;
using Common.UI.Animations;
using Common.UI.Animations.Easing;
using System.Threading;

namespace WALTR.Views
{
    public sealed partial class NotConnectedView : UserControl
    {
        /// <summary>
        /// Write lock shared by the three animation methods, which use only its write side. With
        /// NoRecursion, a thread that already holds the lock and tries to enter it again gets a
        /// LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim _dataLocker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        public NotConnectedView()
        {
            InitializeComponent();

            DataContext = MainViewModel.Current;
            // Starts the idle shake as soon as the view is built, before either public animation
            // method can be called.
            ShakeCable();
        }

        private void ShakeCable()
        {
            // lockTaken stops the finally block from releasing a lock that EnterWriteLock never
            // acquired.
            bool lockTaken = false;
            try
            {
                _dataLocker.EnterWriteLock();
                lockTaken = true;
                // Four steps run in sequence, each with duration 1000, and the last margin
                // argument goes -275, -250, -275, -250. The shake ends at -250, the same value
                // AnimateDeviceDisconnected slides the cable back to.
                System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, new Action(() => Cable
                        .CreateAnimationList(this)
                        .EasingMarginSlideTo(1000, 0, 0, 0, -275, new CubicEase())
                        .EasingMarginSlideTo(1000, 0, 0, 0, -250, new CubicEase())
                        .EasingMarginSlideTo(1000, 0, 0, 0, -275, new CubicEase())
                        .EasingMarginSlideTo(1000, 0, 0, 0, -250, new CubicEase())
                        .BeginSequential()));
            }
            finally
            {
                if (lockTaken)
                {
                    _dataLocker.ExitWriteLock();
                }
            }
        }

        public void AnimateDeviceConnected()
        {
            bool lockTaken = false;
            try
            {
                _dataLocker.EnterWriteLock();
                lockTaken = true;
                // Three separate single-step lists, each with duration 800 and each started with
                // Begin inside its own Invoke: the text fades out, and the cable and phone slide
                // to their connected margins.
                System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, new Action(() => Text
                        .CreateAnimationList(this)
                        .EasingFadeOut(800, new CubicEase())
                        .Begin()));

                System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, new Action(() => Cable
                        .CreateAnimationList(this)
                        .EasingMarginSlideTo(800, 0, 157, 0, -175, new CubicEase())
                        .Begin()));

                System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, new Action(() => Phone
                        .CreateAnimationList(this)
                        .EasingMarginSlideTo(800, 0, 0, 0, 21, new CubicEase())
                        .Begin()));
            }
            finally
            {
                if (lockTaken)
                {
                    _dataLocker.ExitWriteLock();
                }
            }
        }

        public void AnimateDeviceDisconnected()
        {
            bool lockTaken = false;
            try
            {
                _dataLocker.EnterWriteLock();
                lockTaken = true;
                // Reverses AnimateDeviceConnected: the text fades back in, and the cable returns
                // to a last margin value of -250, the resting value of the shake.
                System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, new Action(() => Text
                        .CreateAnimationList(this)
                        .EasingFadeIn(800, new CubicEase())
                        .Begin()));

                System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, new Action(() => Cable
                        .CreateAnimationList(this)
                        .EasingMarginSlideTo(800, 0, 0, 0, -250, new CubicEase())
                        .Begin()));

                System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, new Action(() => Phone
                        .CreateAnimationList(this)
                        .EasingMarginSlideTo(800, 0, -55, 0, 0, new CubicEase())
                        .Begin()));

                // After the return slides are started, this repeats ShakeCable's four-step
                // sequence so the disconnected layout resumes the idle shake.
                System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal, new Action(() => Cable
                        .CreateAnimationList(this)
                        .EasingMarginSlideTo(1000, 0, 0, 0, -275, new CubicEase())
                        .EasingMarginSlideTo(1000, 0, 0, 0, -250, new CubicEase())
                        .EasingMarginSlideTo(1000, 0, 0, 0, -275, new CubicEase())
                        .EasingMarginSlideTo(1000, 0, 0, 0, -250, new CubicEase())
                        .BeginSequential()));
            }
            finally
            {
                if (lockTaken)
                {
                    _dataLocker.ExitWriteLock();
                }
            }
        }
    }
}
