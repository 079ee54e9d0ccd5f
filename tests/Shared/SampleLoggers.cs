// The sample datalogger, in the stand-in adapter's file format, that the BLE and app tests start from.
namespace Tests.Shared
{
    public static class SampleLoggers
    {
        public const string Logger = @"
[logger]
name = CC6537-123456
address = C4:7C:8D:6A:21:F0
serial = 123456
product = 2
battery = 87
temperature = 21.5
humidity = 45.2
start = immediate
stop = never
memory = wrap
unit = C
alarm = on
interval = 0 15
ch1 = 30 60
ch2 = 2 8
";
    }
}
