/*
 * Gives the update core its temporary folder and file name, a silent no-restart installer launch,
 * and a key provider.
 */
namespace App
{
    public sealed class UpdateHost : UpdaterEnvironmentBase
    {
        public override string TempDirectory => UpdateFolders.GetFullPath("Update");

        public override string TempExecutableName => "WALTRUpdateTemp.exe";
        
        public override void LaunchInstaller(string temporaryPath)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(temporaryPath, "/silent /norestart") { UseShellExecute = true });
        }

        public override KeyProviderBase KeyProvider => new PublicKeyProvider2();
    }
}
