using System.Windows;
using Support;

namespace WALTRCrashReporter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            MainWindow = new BraveLia.MainWindow();
            MainWindow.Show();

            Launcher.RunCrashReport(e.Args);
        }
    }
}
