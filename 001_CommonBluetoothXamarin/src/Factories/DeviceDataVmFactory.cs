/*
 * Builds one logged reading from a trip packet's two bytes: signed tenths, high byte first
 * (0x00, 0xF5 give 24.5). The logger marks an empty slot with 0x8000, which is declined.
 */
using System;
using DeviceCloud.Domain;

namespace Common.Bluetooth.Xamarin.Factories
{
    public static class DeviceDataVmFactory
    {
        public static bool TryCreate(long accountId, string serialNumber, string channel, DateTime timestamp, byte msb, byte lsb, out DeviceDataVm data)
        {
            data = null;
            var tenths = (short)((msb << 8) | lsb);
            if (tenths == short.MinValue)
                return false;

            data = new DeviceDataVm
            {
                AccountId = accountId,
                SerialNumber = serialNumber,
                Channel = channel,
                Timestamp = timestamp,
                Data = tenths / 10.0
            };
            return true;
        }
    }
}
