using System.IO;
using System.Windows;
using System.Windows.Threading;
using BraveLia;

namespace Support
{
    public partial class Launcher
    {
        private static bool IsFirstRun = true;
        private static string AllPassedLogs = "";

        public static void RunCrashReport(string[] args)
        {
            bool silentMode;
            string crashLogPath = ReadArguments(args, out silentMode);

            bool pathExists = false;

            try
            {
                pathExists = crashLogPath != null && File.Exists(crashLogPath);

                if (silentMode && IsFirstRun && !pathExists && Utilities.GetFileSizeInMBytesApprox(PathBuilder.GetPath(@"WALTRWin")) <= 0)
                {
                    Application.Current.Shutdown();
                    return;
                }
            }
            catch
            {
            }

            MainWindow mainWindow = null;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(
                ()
                    => { mainWindow = Application.Current.MainWindow as MainWindow; }));

            if (mainWindow != null)
            {
                try
                {
                    var crashText = crashLogPath != null ? Utilities.LoadTextFromFile(crashLogPath) : null;

                    if (crashText == null)
                        crashText = "";

                    crashText = AllPassedLogs = crashText + AllPassedLogs;

                    crashText += Utilities.GetAllLogs(PathBuilder.GetPath(@"WALTRWin"));

                    var logsText = Utilities.ReadLogFile(PathBuilder.GetPath(@"logs"));

                    mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(
                    () =>
                    {
                        mainWindow.CrashText = crashText;
                        mainWindow.LogsText = logsText;

                        if (IsFirstRun)
                            mainWindow.SysInfoText = Utilities.GetSystemInfoText();

                        if (pathExists)
                            mainWindow.CustomErrorLocations.Add(crashLogPath);
                    }));
                }
                catch
                {
                }

                mainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Common.Core.Action(() => mainWindow.Activate()));
            }

            IsFirstRun = false;
        }
    }
}
