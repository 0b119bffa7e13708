/*
 * Runs at each launch or relaunch with its arguments. It shows or activates the main window on the
 * UI dispatcher, and asks for improvement-program consent while that choice is undecided. It then
 * checks the first argument for an activation link. When the link holds a key made of four
 * five-character groups, the key is put into the activation window and activated before that
 * window is shown.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using WALTR.Windows;

namespace App
{
    /// <summary>
    /// Handles startup arguments and activation links
    /// </summary>
    public sealed class StartupHandler
    {
        private const string ActivationLinkPrefix = "WALTR://";
        /// <summary>
        /// Built on first need and reused each time a new main window has to be created.
        /// </summary>
        private static Action createMainWindowAction;

        /// <summary>
        /// Activates main window if it is open or creates a new one
        /// </summary>
        public static void HandleStartupArguments(params string[] args)
        {
            var mainWindow = MainWindow.Current;
            if (mainWindow == null || mainWindow.IsClosed)
            {
                                // Dispatcher.Invoke is synchronous, so the window exists before
                                // the consent and activation steps below run.
                                Application.Current.Dispatcher
                    .Invoke(DispatcherPriority.Normal, createMainWindowAction ?? (createMainWindowAction = new Action(delegate
                            {
                                var window = new MainWindow { };
                                Application.Current.MainWindow = window;
                                window.DataContext = MainViewModel.Current;
                                window.Show();
                            })));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() => mainWindow.Activate()));
            }

            // User Experience Improvement Program
            if (!UX.ImprovementProgram.IsParticipationDecided())
            {
                UX.ImprovementProgram.RequestParticipation();
            }

            // Activation link here
            if (args.Length == 0 ||
                !args[0].StartsWith(ActivationLinkPrefix,
                    StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            var activationKey =
                System.Text.RegularExpressions.Regex.Match(args[0],
                    @"Activation=\w{5}-\w{5}-\w{5}-\w{5}").Value;
            // The matched text starts with the 11-character "Activation=" prefix, so
            // "Activation=ABCDE-FGHIJ-KLMNO-PQRST" becomes "ABCDE-FGHIJ-KLMNO-PQRST". When nothing
            // matches, the value is empty, its length is 0 and activation is skipped.
            if (activationKey.Length > 11)
            {
                activationKey = activationKey.Substring(11);
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // ShowDialog blocks until the window closes, so the key is put in and activated first.
                    ActivationWindow.Current.activationKey.Text = activationKey;
                    MainViewModel.Current.Activation.ActivateCommand.Execute(activationKey);
                    ActivationWindow.Current.ShowDialog();
                }));
            }
        }
    }
}
