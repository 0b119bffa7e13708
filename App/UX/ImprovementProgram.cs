using System;
using System.Windows;
using Common.WinInterop.Helpers;
using Microsoft.Win32;

namespace App.UX
{
    /// <summary>
    /// The user's choice whether anonymous reports are sent: the AllowAnonymousReport value that
    /// <see cref="WaltrApplication"/> reads at start.
    /// </summary>
    internal static class ImprovementProgram
    {
        private const string KeyPath = @"SOFTWARE\Dratedex\WALTR";
        private const string ValueName = "AllowAnonymousReport";

        public static bool IsParticipationDecided()
        {
            var key = RegistryHelper.SafeOpenSubKey(Registry.LocalMachine, KeyPath);
            return key != null && RegistryHelper.SafeGetValue(key, ValueName) != null;
        }

        /// <summary>Asks the user and stores the answer (the key is machine-wide, so this needs administrator rights).</summary>
        public static void RequestParticipation()
        {
            var answer = Application.Current.Dispatcher.Invoke(() => MessageBox.Show(
                "Help improve this program by sending anonymous usage and crash reports?",
                string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question));
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(KeyPath))
                {
                    key.SetValue(ValueName, (answer == MessageBoxResult.Yes).ToString());
                }
            }
            catch (Exception)
            {
                // No rights to write it: asked again at the next start.
            }
        }
    }
}
