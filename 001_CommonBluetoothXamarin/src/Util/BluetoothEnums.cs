/*
 * What the scan page is opened for, and the scan states it shows.
 */
namespace Common.Bluetooth.Util
{
    public enum BluetoothDeviceMode
    {
        ConfigureDevice,
        UploadDeviceData
    }

    public enum BluetoothServiceState
    {
        BluetoothNotOn,
        LocationPermission,
        NoDevices,
        DevicesInRange,
        Scanning,
        NotScanning
    }
}
