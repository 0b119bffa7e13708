using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using App;
using Common.Core;
using Common.WinInterop.Helpers;
using Xunit;

namespace App.Tests
{
    [Collection("stub server")]
    public class SettingsTests
    {
        [ModuleInitializer]
        internal static void UseOwnWorkFolder()
        {
            // the work folder (settings, licence, logs) lies under the user's data folder: one of its own for this run
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "app-tests-" + Environment.ProcessId));
        }

        [Fact]
        public void SettingsAreReadBackFromEncryptedFileAfterReload()
        {
            SettingsController settings = SettingsController.Instance;
            Assert.True(settings.SetProgramRunNumber(7));
            settings.SetLastActivatedKey("AAAAA-BBBBB-CCCCC-DDDDD");
            settings.SetProgramVersion(new Version(1, 2, 3));
            Assert.True(settings.Save());

            string text = Encoding.UTF8.GetString(File.ReadAllBytes(UpdateFolders.GetFullPath("Settings.dat")));
            Assert.DoesNotContain("AAAAA", text);
            Assert.DoesNotContain("Settings", text);

            // a new saver makes UserSettings read the file again
            Assert.NotNull(UserSettings.Load(PathResolver.CreateSettingsSaver("Settings.dat")));
            Assert.Equal(7, settings.GetProgramRunNumber());
            Assert.Equal("AAAAA-BBBBB-CCCCC-DDDDD", settings.GetLastActivatedKey());
            Assert.Equal(new Version(1, 2, 3), settings.GetProgramVersion());
        }

        [Fact]
        public void MissingOrUnreadableSettingsFileGivesDefaults()
        {
            string path = UpdateFolders.GetFullPath("Settings.dat");
            _ = SettingsController.Instance;
            try
            {
                File.WriteAllBytes(path, Encoding.UTF8.GetBytes("<Settings><ProgramRunNumber>9</ProgramRunNumber></Settings>"));
                Assert.Null(UserSettings.Load(PathResolver.CreateSettingsSaver("Settings.dat")));
                Assert.Equal(0, SettingsController.Instance.GetProgramRunNumber());

                File.Delete(path);
                Assert.Null(UserSettings.Load(PathResolver.CreateSettingsSaver("Settings.dat")));
            }
            finally
            {
                // as SettingsController does when there are none
                new UserSettings().Save(null);
            }
        }
    }
}
