using System;

namespace App
{
    [Flags]
    internal enum DeviceFlags
    {
        None = 0,
        Current = 1,
        WaltrDevice = 2,
        UpdateMarker = 4
    }
}
