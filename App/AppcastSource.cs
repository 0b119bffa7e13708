/*
 * Points the appcast settings base at a release feed and a test feed, and reports the installed
 * version from the shared settings controller singleton.
 */
using System;

namespace App
{
    public sealed class AppcastSource : AppcastSettingsBase
    {
        public override string FeedUrl => "https://updates.example/waw/appcast.xml";

        public override string TestFeedUrl => "https://updates.example/waw/appcast.xml?status=test";

        public static Version CurrentVersion => SettingsController.Instance.GetProgramVersion();

        public override Version GetInstalledVersion()
        {
            return SettingsController.Instance.GetProgramVersion();
        }
    }
}
