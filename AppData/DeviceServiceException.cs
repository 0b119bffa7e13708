namespace App.Data
{
    /// <summary>
    /// https://forums.developer.apple.com/message/11068#11068
    /// https://www.theiphonewiki.com/wiki/MobileDevice_Library
    /// 0xFFFFFFA0 = -96
    /// 0xE8000007 = -402653177
    /// 0xE8000015 = -402653163
    /// 0xFFFFFFA2 = -94
    /// 0xFFFFFFA3 = -93
    /// 0xE8000084 = -402653052
    /// 0xE8000059 = -402653095
    /// 0xE6000030 = -436207568
    /// 0xE800003E = -402653122
    /// 0xFFFFFC1B = -997
    /// </summary>
    public sealed class DeviceServiceException : DirectoryNode
    {
        public DeviceServiceException() { }
        /// <summary>
        /// The message goes to the base unchanged; no source, detail or code is extracted from it.
        /// </summary>
        public DeviceServiceException(string message) : base(message) { }
        protected override string GetDefaultName() => StringTable.Get(17461);
    }
}
