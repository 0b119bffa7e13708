/*
 * Handles application startup and anonymous usage tracking, plus two static helpers for embedded
 * resources and the file version. OnStartup registers services, then tries to create the analytics
 * tracker. Only if a tracker exists does it read the opt-in flag from the registry, and last it
 * passes the command-line arguments to the startup handler. TrackMeasurement sends data only when
 * that flag is true. ExtractEmbeddedFiles copies matching compiled resources to a folder, and
 * GetFileVersion reads the executable's file version.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using Common.Core.Logging;
using Common.WinInterop.Helpers;
using GoogleAnalytics.MeasurementProtocol;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using Microsoft.Win32;

namespace App
{
    public sealed partial class WaltrApplication : Application
    {
        public WaltrApplication()
        {
        }

        public static WaltrApplication CurrentApp
        {
            get { return Application.Current as WaltrApplication; }
        }

        /// <summary>
        /// Returns false without sending anything when tracking is off. Otherwise it queues the
        /// measurement and returns the tracker's send result. In this code the flag is only set
        /// after a tracker was created, so CurrentTracker is not null here.
        /// </summary>
        public bool TrackMeasurement(IMeasurement measurement)
        {
            bool result = false;
            if (AllowAnalyticsTracking)
            {
                CurrentTracker.AddMeasurement(measurement);
                result = CurrentTracker.Track();
                if (!result)
                    Logger.Log("Application crashes track is not sent");
            }

            return result;
        }

        public GoogleAnalytics.MeasurementProtocol.Tracker CurrentTracker { get; private set; }

        public bool AllowAnalyticsTracking { get; private set; }


        /// <summary>
        /// The base startup runs first, and services and the tracker are set up before the startup
        /// arguments are handled.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            TypeRegistry.RegisterSingleton<IDialogService, DialogService>();
            TypeRegistry.RegisterSingleton<IViewModelTypeMapper, ViewModelTypeMapper>();
            TypeRegistry.Register<IOpenFileDialogSettings, OpenFileDialogSettings>();

            try
            {
                CurrentTracker = new Tracker(new GeneralMeasurements("UA-XXXXXXXX-X", "1", @"SOFTWARE\Dratedex\WALTR"));
            }
            catch (ArgumentException ex)
            {
                // The tracking id in this source is a placeholder, which the analytics library refuses: no tracking.
                Logger.Log("Analytics tracker not created: " + ex.Message);
            }

            // With no tracker the opt-in flag keeps its default of false, so tracking stays off.
            if (CurrentTracker != null)
                InitializeAnalyticsTrackingAvailability();

            StartupHandler.HandleStartupArguments(e.Args);
        }

        private void InitializeAnalyticsTrackingAvailability()
        {
            Logger.Log("InitializeAnalyticsTrackingAvailability called");
            // Reset to false first, so a missing key or any exception while reading or converting
            // leaves tracking off.
            AllowAnalyticsTracking = false;
            try
            {
                var key = RegistryHelper.SafeOpenSubKey(Registry.LocalMachine, @"SOFTWARE\Dratedex\WALTR");
                if (key != null)
                {
                    // Convert.ToBoolean turns a null value into false and the string "True" into
                    // true. A non-boolean string throws a FormatException, which the catch below
                    // logs.
                    AllowAnalyticsTracking = Convert.ToBoolean(RegistryHelper.SafeGetValue(key, "AllowAnonymousReport"));
                }
            }
            catch (Exception ex)              
            {
                Logger.Log(string.Format("InitializeAnalyticsTrackingAvailability failed : \n {0} \n", ex.Message));
            }
        }

        public static void ExtractEmbeddedFiles(string namePart, string targetDirectory)
        {
            UnmanagedMemoryStream stream = null;

            try
            {

                var curAssembly = Assembly.GetExecutingAssembly();
                var curCulture = Thread.CurrentThread.CurrentCulture;
                // WPF stores compiled XAML and resources in a resource set named after the
                // assembly plus ".g".
                var resourceName = curAssembly.GetName().Name + ".g";
                var resourceManager = new ResourceManager(resourceName, curAssembly);
                var resourceSet = resourceManager.GetResourceSet(curCulture, true, true);

                foreach (DictionaryEntry resource in resourceSet)
                {
                    // The ordinal search runs on the lowercased key, and each key that contains
                    // namePart is written out.
                    if (resource.Key.ToString().ToLower().IndexOf(namePart, StringComparison.Ordinal) >= 0)
                    {
                        stream = resource.Value as UnmanagedMemoryStream;
                        var buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, buffer.Length);
                        var resourceKey = resource.Key.ToString();
                        // For "images/logo.png", the last slash is at index 6, so nameStart is 7,
                        // len is 8 and the file name is "logo.png". A key without a slash gives
                        // nameStart 0 and keeps the whole key.
                        var nameStart = resourceKey.LastIndexOf("/") + 1;
                        var len = resourceKey.Length - nameStart;
                        var path = resource.Key.ToString().Substring(nameStart, len);

                        var fs = new FileStream(targetDirectory + "\\" + path, FileMode.Create);
                        fs.Write(buffer, 0, buffer.Length);
                        fs.Close();
                        stream.Close();
                    }
                }
            }
            finally
            {
                // Closes the last opened resource stream when the loop exits early through an
                // exception.
                if (stream != null)
                    stream.Close();
            }

        }

        public static string GetFileVersion()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Reads version information from the assembly's file on disk, not from its assembly
            // attributes.
            var myFileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            return myFileVersionInfo.FileVersion;
        }
    }
}
