namespace DriversInstaller
{
    /// <summary>
    /// What runs a driver job (DriversInstallationManager); nothing calls it through this interface.
    /// </summary>
    public interface IDriverManager
    {
    }
}
