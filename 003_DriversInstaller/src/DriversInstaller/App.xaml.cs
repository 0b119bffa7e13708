using System.Windows;

namespace DriversInstaller
{
    /// <summary>
    /// The drivers installer: opens MainWindow, which starts the download and installation by itself.
    /// </summary>
    public partial class App : Application
    {
    }
}
