/*
 * Stand-in for the platform's nexus.protocols.ble adapter: a Bluetooth adapter whose state and
 * dataloggers come from a plain datalogger file (see dataloggers.txt beside this file for the
 * keys). Load(path) or Parse(text) builds it; the file's location grant is handed to the
 * Plugin.Permissions stand-in. A scan reports the loggers in range about once a second until its
 * token is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using nexus.protocols.ble.scan;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace nexus.protocols.ble
{
    public class DataloggerFileAdapter : IBluetoothLowEnergyAdapter
    {
        private readonly AdapterState _state = new AdapterState();

        public IObservableValue<EnabledDisabledState> CurrentState => _state;
        /// <summary>Whether EnableAdapter can switch an adapter that is off on.</summary>
        public bool CanEnable { get; set; }
        public bool ScanFails { get; set; }
        public List<StandInDatalogger> Loggers { get; } = new List<StandInDatalogger>();

        public bool IsEnabled
        {
            get => _state.Value == EnabledDisabledState.Enabled;
            set => _state.Value = value ? EnabledDisabledState.Enabled : EnabledDisabledState.Disabled;
        }

        public static DataloggerFileAdapter Load(string path)
        {
            return Parse(File.ReadAllText(path));
        }

        /// <summary>Lines "key = value", "#" starts a comment, each "[logger]" starts a logger.</summary>
        public static DataloggerFileAdapter Parse(string text)
        {
            var adapter = new DataloggerFileAdapter { IsEnabled = true };
            var location = PermissionStatus.Granted;
            StandInDatalogger logger = null;
            var lineNumber = 0;
            foreach (var rawLine in text.Split('\n'))
            {
                lineNumber++;
                var line = rawLine.Split('#')[0].Trim();
                if (line.Length == 0)
                    continue;
                if (line == "[logger]")
                {
                    logger = new StandInDatalogger();
                    logger.Configuration[15] = 204;
                    adapter.Loggers.Add(logger);
                    continue;
                }
                var split = line.IndexOf('=');
                if (split < 0)
                    throw new FormatException($"Line {lineNumber}: expected key = value.");
                var key = line.Substring(0, split).Trim().ToLowerInvariant();
                var value = line.Substring(split + 1).Trim();
                var words = value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (logger == null)
                        SetAdapter(adapter, key, value, ref location);
                    else
                        SetLogger(logger, key, value, words);
                }
                catch (Exception e) when (!(e is FormatException))
                {
                    throw new FormatException($"Line {lineNumber}: bad value for {key}.", e);
                }
            }
            CrossPermissions.Current.Grant(Permission.Location, location);
            return adapter;
        }

        private static void SetAdapter(DataloggerFileAdapter adapter, string key, string value, ref PermissionStatus location)
        {
            switch (key)
            {
                case "bluetooth": adapter.IsEnabled = value == "on"; break;
                case "enable": adapter.CanEnable = value == "yes"; break;
                case "location": location = (PermissionStatus)Enum.Parse(typeof(PermissionStatus), value, true); break;
                case "scan": adapter.ScanFails = value == "fail"; break;
                default: throw new FormatException($"Unknown adapter key {key}.");
            }
        }

        private static void SetLogger(StandInDatalogger logger, string key, string value, string[] words)
        {
            var config = logger.Configuration;
            switch (key)
            {
                case "name": logger.DeviceName = value.Length == 0 ? null : value; break;
                case "address": logger.Address = value; break;
                case "inrange": logger.InRange = value == "yes"; break;
                case "connects": logger.Connects = value == "yes"; break;
                case "serial": logger.SerialNumber = int.Parse(value); break;
                case "product": logger.ProductId = byte.Parse(value); break;
                case "battery": logger.Battery = byte.Parse(value); break;
                case "temperature": logger.Temperature = Number(value); break;
                case "humidity": logger.Humidity = Number(value); break;
                case "start": SetBits(config, 0, 3, Array.IndexOf(new[] { "immediate", "pushbutton", "delayed" }, value)); break;
                case "memory": SetBits(config, 2, 1, Array.IndexOf(new[] { "wrap", "stop" }, value)); break;
                case "unit": SetBits(config, 3, 1, Array.IndexOf(new[] { "F", "C" }, value)); break;
                case "alarm": SetBits(config, 4, 1, Array.IndexOf(new[] { "off", "on" }, value)); break;
                case "stop": SetBits(config, 5, 1, Array.IndexOf(new[] { "never", "pushbutton" }, value)); break;
                case "delay":
                    var days = int.Parse(words[0]);
                    config[1] = (byte)(days >> 8);
                    config[2] = (byte)days;
                    config[3] = byte.Parse(words[1]);
                    config[4] = byte.Parse(words[2]);
                    break;
                case "interval":
                    config[5] = byte.Parse(words[0]);
                    config[6] = byte.Parse(words[1]);
                    break;
                case "ch1": SetLimits(config, 7, words); break;
                case "ch2": SetLimits(config, 11, words); break;
                case "reading":
                    logger.Readings.Add((Time(words), Tenths(words[2]), Tenths(words[3])));
                    break;
                case "event":
                    logger.AlarmEvents.Add((Time(words), byte.Parse(words[2]), byte.Parse(words[3]), Tenths(words[4])));
                    break;
                case "runtime": logger.RunTime = words.Select(int.Parse).ToArray(); break;
                case "alarmtime1": logger.Ch1AlarmTime = words.Select(int.Parse).ToArray(); break;
                case "alarmtime2": logger.Ch2AlarmTime = words.Select(int.Parse).ToArray(); break;
                case "wrapped": logger.AlarmWrapped = value == "yes"; break;
                default: throw new FormatException($"Unknown logger key {key}.");
            }
        }

        private static void SetBits(byte[] config, int shift, int mask, int value)
        {
            if (value < 0)
                throw new ArgumentException();
            config[0] = (byte)((config[0] & ~(mask << shift)) | (value << shift));
        }

        private static void SetLimits(byte[] config, int offset, string[] words)
        {
            for (var i = 0; i < 2; i++)
            {
                var tenths = Tenths(words[i]);
                config[offset + 2 * i] = (byte)(tenths >> 8);
                config[offset + 2 * i + 1] = (byte)tenths;
            }
        }

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>"-" is no reading.</summary>
        private static short Tenths(string text) => text == "-" ? short.MinValue : (short)Math.Round(Number(text) * 10);

        private static DateTime Time(string[] words) =>
            DateTime.ParseExact(words[0] + " " + words[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

        public Task<bool> EnableAdapter()
        {
            if (CanEnable)
                IsEnabled = true;
            return Task.FromResult(IsEnabled);
        }

        public Task<bool> DisableAdapter()
        {
            IsEnabled = false;
            return Task.FromResult(true);
        }

        public async Task ScanForBroadcasts(Action<IBlePeripheral> advertisementDiscovered, CancellationToken ct)
        {
            if (ScanFails)
                throw new InvalidOperationException("The Bluetooth scan failed");
            while (IsEnabled && !ct.IsCancellationRequested)
            {
                foreach (var logger in Loggers.Where(l => l.InRange).ToList())
                    advertisementDiscovered(logger);
                try
                {
                    await Task.Delay(1000, ct);
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// The timeout argument is ignored in this stub. The result comes back at once from the
        /// logger's InRange and Connects flags, while the library's adapter waits up to the timeout
        /// for the device to answer.
        /// </summary>
        public Task<BlePeripheralConnectionRequest> ConnectToDevice(IBlePeripheral device, TimeSpan timeout, Action<ConnectionProgress> progress)
        {
            progress?.Invoke(ConnectionProgress.SearchingForDevice);
            var logger = device as StandInDatalogger;
            if (!IsEnabled || logger == null || !Loggers.Contains(logger) || !logger.InRange)
            {
                progress?.Invoke(ConnectionProgress.Failed);
                return Task.FromResult(new BlePeripheralConnectionRequest(BleConnectionResult.DeviceNotFound, null));
            }
            progress?.Invoke(ConnectionProgress.Connecting);
            if (!logger.Connects)
            {
                progress?.Invoke(ConnectionProgress.Failed);
                return Task.FromResult(new BlePeripheralConnectionRequest(BleConnectionResult.ConnectionFailed, null));
            }
            progress?.Invoke(ConnectionProgress.Connected);
            return Task.FromResult(new BlePeripheralConnectionRequest(BleConnectionResult.Success, new LoggerConnection(logger)));
        }

        private class AdapterState : IObservableValue<EnabledDisabledState>
        {
            public EnabledDisabledState Value { get; set; }
        }
    }
}
