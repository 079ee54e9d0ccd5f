/*
 * Small helpers for the Bluetooth service: a scan lasts between one second and half a minute.
 */
using System;

namespace Common.Bluetooth.Util
{
    public static class BleAppUtils
    {
        public const double MinScanSeconds = 1;
        public const double MaxScanSeconds = 30;

        public static double ClampSeconds(double seconds)
        {
            return Math.Max(MinScanSeconds, Math.Min(MaxScanSeconds, seconds));
        }
    }
}
