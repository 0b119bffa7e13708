using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace DriversInstaller
{
    /// <summary>
    /// A step of the driver job (download, install): its settings, its lock and its error report.
    /// </summary>
    internal abstract class InstallJobBase
    {
        protected InstallJobBase(InstallJobContext context)
        {
            InstallerSettings = context;
        }

        /// <summary>Raised with the errors to show, the exception, and whether to offer Send Report and Try Again.</summary>
        public event Action<List<Error>, Exception, bool, bool> ExceptionOccurs;

        protected InstallJobContext InstallerSettings { get; private set; }

        protected ReaderWriterLockSlim LockSlim { get; } = new ReaderWriterLockSlim();

        protected void HandleException(List<Error> errors, Exception exception, bool isCritical, bool hasRecovery)
        {
            var handler = ExceptionOccurs;
            if (handler != null) handler(errors, exception, isCritical, hasRecovery);
        }

        /// <summary>Deletes the files in the cache folder; false if one could not be deleted.</summary>
        internal bool CleanDriversFolder()
        {
            try
            {
                foreach (string file in Directory.GetFiles(InstallerSettings.DriversInstallCacheDir))
                    File.Delete(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
