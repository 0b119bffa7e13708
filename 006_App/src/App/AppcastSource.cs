using System;

namespace App
{
    public sealed class AppcastSource : AppcastSettingsBase
    {
        public override string FeedUrl => "http://updates.example/waw/appcast.xml";

        public override string TestFeedUrl => "http://updates.example/waw/appcast.xml?status=test";

        public static Version CurrentVersion => SettingsController.Instance.GetProgramVersion();

        public override Version GetInstalledVersion()
        {
            return SettingsController.Instance.GetProgramVersion();
        }
    }
}
