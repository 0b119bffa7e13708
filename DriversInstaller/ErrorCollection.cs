using System.Collections.Generic;

namespace DriversInstaller
{
    public sealed class Error
    {
        public string Title { get; set; }

        public string Discription { get; set; }
    }

    /// <summary>
    /// The errors a driver job can show: [0] the download failed, [1] anything else failed.
    /// </summary>
    internal sealed class ErrorCollection : List<Error>
    {
        public ErrorCollection()
        {
            Add(new Error { Title = Globals.GetString("DownloadFailedTitle"), Discription = Globals.GetString("DownloadFailedMessage") });
            Add(new Error { Title = Globals.GetString("InstallFailedTitle"), Discription = Globals.GetString("InstallFailedMessage") });
        }
    }
}
