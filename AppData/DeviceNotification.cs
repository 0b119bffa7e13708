/*
 * Holds a device handle and a numeric state, both set once by the constructor. Their private
 * setters keep other code from changing them afterwards.
 */
namespace App.Data;

public sealed class DeviceNotification
{
    public DeviceNotification(DeviceHandle deviceHandle, uint state)
    {
        AMDeviceHandle = deviceHandle;
        State = state;
    }

    public DeviceHandle AMDeviceHandle
    {
        get
        {
            return deviceHandle;
        }
        private set
        {
            deviceHandle = value;
        }
    }

    public uint State
    {
        get
        {
            return state;
        }
        private set
        {
            state = value;
        }
    }

    private DeviceHandle deviceHandle;

    private uint state;
}
