namespace DriversInstaller
{
    internal static class ConstStrings
    {
        public const string DriversCacheDataDirName = "DriversCache";
        public const string DriversTempFileName = "DriversPackage.tmp";
        public const string LoadedDriverName = "DriversPackage.exe";
    }
}
