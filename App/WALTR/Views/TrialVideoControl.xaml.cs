/*
 * Plays a bundled trial video and, after its intro, loops a short closing segment while a final
 * panel stays shown. Play runs the clip from its current position and arms a one-shot timer for
 * 34.5 s. Each tick shows the panel, seeks back to 34.5 s and re-arms itself for 5.5 s, so the
 * 34.5 s–40 s stretch repeats. Skip enters that loop at once. GoToStore stops the timer chain,
 * opens the store link and plays from 44 s, after which the clip ending calls EndMediaPlayback
 * instead of looping. A change of State from TrialVideo to None also disposes the timer and ends
 * playback.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.Core;
using Common.WinInterop.Helpers;
using WALTR.Enums;
using App;
using Timer = System.Threading.Timer;
using Action = Common.Core.Action;

namespace WALTR.Views
{
    public partial class TrialVideoControl
    {

        /// <summary>
        /// One-shot timer shared by the play, skip, tick and store paths. Each arm replaces it, and
        /// only GoToStore and the State callback dispose it.
        /// </summary>
        private Timer _timer;


        /// <summary>
        /// Changes go to OnStatePropertyChanged, which acts only when the trial video is being
        /// left.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(WSStates), typeof(TrialVideoControl), new UIPropertyMetadata(OnStatePropertyChanged));
        public WSStates State
        {
            get
            {
                return (WSStates)GetValue(StateProperty);
            }
            set
            {
                SetValue(StateProperty, value);
            }
        }

        /// <summary>
        /// Reacts only to the TrialVideo to None transition; every other change returns early. A
        /// null or non-TrialVideoControl sender is ignored too.
        /// </summary>
        private static void OnStatePropertyChanged(DependencyObject obj,
        DependencyPropertyChangedEventArgs args)
        {
            var newState = (WSStates)args.NewValue;
            if (newState != WSStates.None)
                return;

            var prevState = (WSStates)args.OldValue;
            if (prevState != WSStates.TrialVideo)
                return;

            var curr = obj as TrialVideoControl;
            if (curr == null)
                return;
            // Disposing first keeps a pending tick from seeking back into the loop after playback
            // has been reset.
            if (curr._timer != null)
                curr._timer.Dispose();
            // Queued on the control's own dispatcher because EndMediaPlayback touches UI elements.
            var res = curr.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                curr.EndMediaPlayback(curr, null);
            }));
        }

        public TrialVideoControl()
        {
            InitializeComponent();
            DataContext = MainViewModel.Current;
            MediaPlayer.Source = new Uri("Resources\\buy-now-video.mp4", UriKind.Relative);
            MediaPlayer.IsEnabled = true;
            // When the clip ends on its own it restarts at the 34.5 s loop point rather than
            // stopping.
            MediaPlayer.MediaEnded += LoopPlayback;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so UI changes go through the application dispatcher.
        /// LoopPlayback also queues its own seek, so calling it from here is allowed.
        /// </summary>
        private void OnTimerTick(object sender)
        {
            var asyncDelegate = System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                               new Action(() =>
            {
                    finPanel.Visibility = Visibility.Visible;
            }));
            LoopPlayback(this, new RoutedEventArgs());
            // Arms the next tick 5.5 s out. From a seek to 34.5 s this fires near 40 s, which
            // keeps the chain going until the timer is disposed.
            _timer = new Timer(OnTimerTick, null, 5500, Timeout.Infinite);
        }

        private void LoopPlayback(object sender, RoutedEventArgs args)
        {
            var asyncDelegate = System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                               new Action(() =>
                                                                              {
                                                                                  // 34500 ms is 34.5 s, the same delay as the first
                                                                                  // timer in btnPlay_Click. After a full play from 0,
                                                                                  // the first tick lands about where this seek points.
                                                                                  MediaPlayer.Position = new TimeSpan(0, 0, 0, 0, 34500);
                                                                                  MediaPlayer.Play();
                                                                              }));

        }

        /// <summary>
        /// Reports None to the view model, rewinds to 0 and brings back the start/skip buttons, so
        /// a later Play starts the clip from the beginning.
        /// </summary>
        private void EndMediaPlayback(object sender, RoutedEventArgs args)
        {
            MainViewModel.Current.WSState = WSStates.None;
            MediaPlayer.Stop();
            MediaPlayer.Position = new TimeSpan(0, 0, 0, 0, 0);
            startSkipBtns.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the buttons and plays from the current position, then arms the first 34.5 s tick
        /// that starts the loop.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            var asyncDelegate = System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                               new Action(() =>
                                                                              {
                                                                                  startSkipBtns.Visibility = Visibility.Collapsed;
                                                                                  MediaPlayer.Play();
                                                                              }));

            _timer = new Timer(OnTimerTick, null, 34500, Timeout.Infinite);
        }

        /// <summary>
        /// Shows the final panel right away and enters the same 5.5 s loop chain that the timer
        /// would start, without playing the intro.
        /// </summary>
        private void btnSkip_Click(object sender, RoutedEventArgs args)
        {
            var asyncDelegate = System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                              new Action(() =>
                                                                              {
                                                                                  startSkipBtns.Visibility = Visibility.Collapsed;
                                                                                  finPanel.Visibility = Visibility.Visible;
                                                                              }));
            LoopPlayback(this, new RoutedEventArgs());
            _timer = new Timer(OnTimerTick, null, 5500, Timeout.Infinite);
        }

        /// <summary>
        /// Disposes the timer before anything else so no tick seeks back to 34.5 s after the jump
        /// to 44 s below.
        /// </summary>
        private void GoToStore(object sender, RoutedEventArgs args)
        {
            if (_timer != null)
                _timer.Dispose();
            ProcessHelper.SafeStartBrowserLink("http://store.example/store");
            var asyncDelegate = System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                               new Action(() =>
                                                                              {
                                                                                  finPanel.Visibility = Visibility.Collapsed;
                                                                                  MediaPlayer.Position = new TimeSpan(0, 0, 44);
                                                                                  MediaPlayer.Play();
                                                                                  // Swapping the MediaEnded handler makes the clip's
                                                                                  // end finish playback and reset the control instead
                                                                                  // of restarting the loop.
                                                                                  MediaPlayer.MediaEnded -= LoopPlayback;
                                                                                  MediaPlayer.MediaEnded += EndMediaPlayback;
                                                                              }));
        }
    }
}
