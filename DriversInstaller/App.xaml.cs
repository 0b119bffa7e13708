using System.Windows;

namespace DriversInstaller
{
    /// <summary>
    /// The drivers installer: opens MainWindow, which starts the download and installation by itself.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // the first window becomes Application.MainWindow, which MainWindow's handlers use
            new MainWindow().Show();
        }
    }
}
