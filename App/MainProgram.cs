/*
 * Hooks the application into a single-instance launcher base: Main picks the WCF-based
 * implementation and hands control to the base Run, which calls back into the overrides below. The
 * first process builds and runs WaltrApplication, and arguments arriving from other launches go to
 * StartupHandler. An unhandled exception is sent as an analytics measurement, written to a crash
 * report under the workspace and handed to a separate crash reporter process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using GoogleAnalytics.MeasurementProtocol;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using Common.Core;
using Common.Core.WCFHelpers;
using Common.WinInterop.Helpers;
using Common.WinInterop.ManagedProgram;
using Common.WinInterop.SingleInstance;
using Common.Core.Serialization;
using System.Xml.Serialization;

namespace App
{
    public sealed class MainProgram : SingleInstanceProgramBase
    {
        #region Ctor
        public MainProgram()
        {
        }
        #endregion

        #region BaseClass Overrides
        [STAThread]
        public static int Main(string[] args)
        {
            var programBase = new MainProgram
                                  {
                                      ImplementationUsed =
                                          SingleInstanceImplementation.WCFUseExistingProcessIfFound
                                  };

            return programBase.Run(args);
        }

        public override string ProgramId
        {
            get
            {
                return "WALTR";
            }

            set
            {
                throw new NotSupportedException("Can't set program Id.");
            }
        }

        public override string OtherProcessesExecutionLockingSemaphoreName
        {
            get
            {
                return "WALTRSemaphore";
            }

            set
            {
                throw new NotSupportedException("Can't set semaphore name.");
            }
        }

        public override string ForceFirstInstanceCommandLineArgument
        {
            get
            {
                return "/restart";
            }
        }

        public override int RunFirstInstance(System.Collections.Generic.List<String> argsList)
        {
            var app = new App.WaltrApplication();
            app.InitializeComponent();
            return app.Run();
        }

        public override void OnExternalArgumentsArrived(String[] args)
        {
            StartupHandler.HandleStartupArguments(args);
        }

        public override int RunSecondInstance(System.Collections.Generic.List<String> argsList)
        {
            return GetStandardSuccessExitCode();
        }
                
        public override WCFUriBase GetSingleInstanceWcfUri(Int32 processId)
        {
            // The endpoint is keyed by the decimal process id, so process 4120 gives the string
            // "4120".
            return SingleInstanceUri.Create(processId.ToString());
        }
        
        public override Boolean OnUnhandledException(Exception ex)
        {
            IMeasurement measurement;
            measurement = new Exceptions(ex.Message, true, "WALTR", SettingsController.Instance.GetProgramVersion()?.ToString(3));
            // Skipped silently when no application object exists yet, for example a crash before
            // RunFirstInstance builds one.
            App.WaltrApplication.CurrentApp?.TrackMeasurement(measurement);

            // Crash reports go into a Crash folder under the workspace, created on first use.
            string directoryPath = Path.Combine(Workspace.WorkDirectoryPath, "Crash");
            if (!Directory.Exists(directoryPath))
	        {
                Directory.CreateDirectory(directoryPath);
            }

            string crashFileName = CrashReportWriter.WriteReport(directoryPath, ex.Message);
            

            // A null name means no report was written, so no reporter is launched and the method
            // returns true.
            if (crashFileName != null)
            {
                bool success = ProcessHelper.SafeStartProcess(new Process
                {
                    StartInfo = new ProcessStartInfo(ExecutablePaths.GetFullPath("WALTRCrashReporter.exe"), String.Format("{0} \"{1}\"", "--path", crashFileName))

                });
                return !success;
            }

            return true;
        }
        
        #endregion
    }
}
