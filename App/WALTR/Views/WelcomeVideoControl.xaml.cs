/*
 * Plays the bundled welcome video with start and skip buttons. Play starts playback and arms a
 * one-shot 43 s timer that shows the final panel. Whenever the clip ends, it seeks to 47 s and
 * plays again, so the tail past 47 s loops. Skip hides the buttons, jumps straight into that loop
 * and shows the panel. ClosePlayer stops and closes the media.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.Core;
using Common.WinInterop.Helpers;
using App;
using Timer = System.Threading.Timer;
using Action = Common.Core.Action;

namespace WALTR.Views
{
    public partial class WelcomeVideoControl
    {

        /// <summary>
        /// One-shot timer armed by btnPlay_Click; the tick disposes it itself.
        /// </summary>
        private Timer _timer;

        public WelcomeVideoControl()
        {
            InitializeComponent();
            DataContext = MainViewModel.Current;

            MediaPlayer.Source = new Uri("Resources\\Welcome Screen WIN.mp4", UriKind.Relative);
            MediaPlayer.IsEnabled = true;
            MediaPlayer.MediaEnded += OnMediaEnded;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the panel change is marshalled through the application
        /// dispatcher. The timer is disposed because it fires only once.
        /// </summary>
        private void OnTimerTick(object sender)
        {
            if (_timer != null)
                _timer.Dispose();
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                               new Action(() =>
            {
                finPanel.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Invoke runs the seek synchronously, so when btnSkip_Click calls this on the UI thread,
        /// the seek to 47 s is done before the panel is queued.
        /// </summary>
        private void OnMediaEnded(object sender, RoutedEventArgs args)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                         new Action(() =>
                         {
                             MediaPlayer.Position = new TimeSpan(0, 0, 0, 47);
                             MediaPlayer.Play();
                         }));
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                               new Action(() =>
                                                                              {
                                                                                  startSkipBtns.Visibility = Visibility.Collapsed;
                                                                              }));

            MediaPlayer.Play();
            // 43000 ms makes the panel appear at about 43 s, a little before the 47 s loop point.
            _timer = new Timer(OnTimerTick, null, 43000, Timeout.Infinite);
        }

        private void btnSkip_Click(object sender, RoutedEventArgs args)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                              new Action(() =>
                                                                              {
                                                                                  startSkipBtns.Visibility = Visibility.Collapsed;
                                                                              }));
            // Reuses the end-of-clip handler to jump to 47 s. No timer is armed, because the panel
            // is shown directly below.
            OnMediaEnded(this, new RoutedEventArgs());
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                         new Action(() =>
                         {
                             finPanel.Visibility = Visibility.Visible;
                         }));
        }

        /// <summary>
        /// Stop and then Close are queued together on the dispatcher, so playback halts before the
        /// media is released.
        /// </summary>
        private void ClosePlayer(object sender, RoutedEventArgs args)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                                                              new Action(() =>
                                                                              {
                                                                                  MediaPlayer.Stop();
                                                                                  MediaPlayer.Close();
                                                                              }));
        }
    }

}
