/*
 * Stand-in for a Bluetooth datalogger reached through nexus.protocols.ble: one logger read from a
 * datalogger file, with its GATT services and the byte protocol its controller speaks. Reads give
 * the device information (humidity and temperature in tenths, high byte first, battery, serial
 * number high byte first, product ID) and the 16-byte configuration. Writes to the configuration
 * characteristic are frames ending in the security byte 204: a 16-byte configuration (kept), a
 * 9-byte clock frame starting with 64 (kept), or a command {128, 49, code, 204}: 11 notifies the
 * configuration, 10 streams the logged trip on the reading characteristic as packets 0-4, 12
 * stops that stream. Anything else gets no answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using nexus.protocols.ble.scan;

namespace nexus.protocols.ble
{
    public class StandInDatalogger : IBlePeripheral, IBleAdvertisement
    {
        public static readonly Guid ConfigService = Guid.Parse("4aeab230-9aa6-4ca8-9329-1154c1d88d51");
        public static readonly Guid ReadingCharacteristic = Guid.Parse("4aeab231-9aa6-4ca8-9329-1154c1d88d51");
        public static readonly Guid ConfigCharacteristic = Guid.Parse("4aeab232-9aa6-4ca8-9329-1154c1d88d51");
        public static readonly Guid InfoService = Guid.Parse("4aeab240-9aa6-4ca8-9329-1154c1d88d51");
        public static readonly Guid InfoCharacteristic = Guid.Parse("4aeab241-9aa6-4ca8-9329-1154c1d88d51");
        private const byte Security = 204;

        public string DeviceName { get; set; }
        public string Address { get; set; } = "00:00:00:00:00:00";
        public Guid DeviceId => Guid.Parse("00000000-0000-0000-0000-" + Address.Replace(":", "").PadLeft(12, '0'));
        public IBleAdvertisement Advertisement => this;
        public bool InRange { get; set; } = true;
        public bool Connects { get; set; } = true;

        public int SerialNumber { get; set; }
        public byte ProductId { get; set; }
        public byte Battery { get; set; }
        public double Temperature { get; set; }
        public double Humidity { get; set; }

        /// <summary>The 16-byte configuration as the controller reads and writes it.</summary>
        public byte[] Configuration { get; set; } = new byte[16];
        /// <summary>Set by the last clock frame written.</summary>
        public DateTime? Clock { get; set; }

        /// <summary>Logged readings, channel one (humidity) and two (temperature) in tenths; short.MinValue is no reading.</summary>
        public List<(DateTime Time, short Ch1, short Ch2)> Readings { get; } = new List<(DateTime, short, short)>();
        /// <summary>Alarm events: channel 1 or 2, the state code, the value in tenths.</summary>
        public List<(DateTime Time, byte Channel, byte Code, short Value)> AlarmEvents { get; } = new List<(DateTime, byte, byte, short)>();
        /// <summary>Run time and the time each channel spent in alarm, as days, hours, minutes.</summary>
        public int[] RunTime { get; set; } = new int[3];
        public int[] Ch1AlarmTime { get; set; } = new int[3];
        public int[] Ch2AlarmTime { get; set; } = new int[3];
        public bool AlarmWrapped { get; set; }

        private volatile bool _streaming;

        public byte[] InformationBytes()
        {
            var humidity = (short)Math.Round(Humidity * 10);
            var temperature = (short)Math.Round(Temperature * 10);
            return new[]
            {
                (byte)(humidity >> 8), (byte)humidity, (byte)(temperature >> 8), (byte)temperature, Battery,
                (byte)(SerialNumber >> 24), (byte)(SerialNumber >> 16), (byte)(SerialNumber >> 8), (byte)SerialNumber, ProductId
            };
        }

        /// <summary>Handles one frame written to the configuration characteristic.</summary>
        internal void Receive(byte[] frame, LoggerConnection connection)
        {
            if (frame.Length == 0 || frame[frame.Length - 1] != Security)
                return;
            if (frame.Length == 4 && frame[0] == 128 && frame[1] == 49)
            {
                switch (frame[2])
                {
                    case 11:
                        var configuration = (byte[])Configuration.Clone();
                        Task.Run(() => connection.Notify(ConfigCharacteristic, configuration));
                        break;
                    case 10:
                        _streaming = true;
                        Task.Run(() => StreamTrip(connection));
                        break;
                    case 12:
                        _streaming = false;
                        break;
                }
            }
            else if (frame.Length == 9 && frame[0] == 64)
            {
                try
                {
                    Clock = new DateTime((frame[1] << 8) | frame[2], frame[3], frame[4], frame[5], frame[6], 0);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
            }
            else if (frame.Length == 16 && (frame[0] >> 6) == 0)
            {
                Configuration = (byte[])frame.Clone();
            }
        }

        private async Task StreamTrip(LoggerConnection connection)
        {
            foreach (var packet in TripPackets())
            {
                await Task.Delay(10);
                if (!_streaming || connection.State != ConnectionState.Connected)
                    return;
                connection.Notify(ReadingCharacteristic, packet);
            }
            _streaming = false;
        }

        /// <summary>
        /// Readings newest first: each run of readings one logging interval apart starts with a
        /// timestamped packet (type 0), the older ones follow four to a packet without timestamp
        /// (type 1); then one packet per alarm event (2), also newest first, the run time packet (3) and the end (4).
        /// </summary>
        public List<byte[]> TripPackets()
        {
            var packets = new List<byte[]>();
            var interval = TimeSpan.FromMinutes(Configuration[5] * 60 + Configuration[6]);
            var pending = new List<byte> { 1 };
            DateTime? previous = null;
            foreach (var reading in Readings.OrderByDescending(r => r.Time))
            {
                var values = new[] { (byte)reading.Ch1, (byte)(reading.Ch1 >> 8), (byte)reading.Ch2, (byte)(reading.Ch2 >> 8) };
                if (previous.HasValue && interval > TimeSpan.Zero && reading.Time == previous.Value - interval)
                {
                    pending.AddRange(values);
                }
                else
                {
                    Flush(packets, pending);
                    packets.Add(new byte[] { 0 }.Concat(values).Concat(Timestamp(reading.Time)).ToArray());
                }
                if (pending.Count == 17)
                    Flush(packets, pending);
                previous = reading.Time;
            }
            Flush(packets, pending);

            foreach (var alarm in AlarmEvents.OrderByDescending(a => a.Time))
                packets.Add(new byte[] { 2, (byte)(alarm.Channel - 1), alarm.Code, (byte)(alarm.Value >> 8), (byte)alarm.Value }
                    .Concat(Timestamp(alarm.Time)).ToArray());

            var count = Readings.Count;
            packets.Add(new[]
            {
                (byte)3, (byte)(RunTime[0] >> 8), (byte)RunTime[0], (byte)RunTime[1], (byte)RunTime[2],
                (byte)Ch1AlarmTime[0], (byte)(Ch1AlarmTime[0] >> 8), (byte)Ch1AlarmTime[1], (byte)Ch1AlarmTime[2],
                (byte)Ch2AlarmTime[0], (byte)(Ch2AlarmTime[0] >> 8), (byte)Ch2AlarmTime[1], (byte)Ch2AlarmTime[2],
                (byte)(count >> 24), (byte)(count >> 16), (byte)(count >> 8), (byte)count,
                (byte)(AlarmWrapped ? 1 : 0), (byte)AlarmEvents.Count
            });
            packets.Add(new byte[] { 4 });
            return packets;
        }

        private static void Flush(List<byte[]> packets, List<byte> pending)
        {
            if (pending.Count > 1)
                packets.Add(pending.ToArray());
            pending.RemoveRange(1, pending.Count - 1);
        }

        private static byte[] Timestamp(DateTime time)
        {
            return new[] { (byte)(time.Year >> 8), (byte)time.Year, (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute };
        }
    }

    /// <summary>The GATT connection to one stand-in datalogger.</summary>
    internal class LoggerConnection : IBleGattServerConnection
    {
        private readonly StandInDatalogger _logger;
        private readonly List<IObserver<ConnectionState>> _observers = new List<IObserver<ConnectionState>>();
        private readonly List<(Guid Characteristic, Action<byte[]> OnNotify)> _listeners = new List<(Guid, Action<byte[]>)>();

        public LoggerConnection(StandInDatalogger logger)
        {
            _logger = logger;
        }

        public ConnectionState State { get; private set; } = ConnectionState.Connected;

        public IDisposable Subscribe(IObserver<ConnectionState> observer)
        {
            lock (_observers)
                _observers.Add(observer);
            return new Unsubscriber(() => { lock (_observers) _observers.Remove(observer); });
        }

        public Task Disconnect()
        {
            if (State != ConnectionState.Disconnected)
            {
                State = ConnectionState.Disconnected;
                List<IObserver<ConnectionState>> observers;
                lock (_observers)
                    observers = _observers.ToList();
                foreach (var observer in observers)
                    observer.OnNext(State);
            }
            return Task.CompletedTask;
        }

        public Task<IEnumerable<Guid>> ListAllServices()
        {
            return Task.FromResult<IEnumerable<Guid>>(new[] { StandInDatalogger.ConfigService, StandInDatalogger.InfoService });
        }

        public Task<IEnumerable<Guid>> ListServiceCharacteristics(Guid service)
        {
            if (service == StandInDatalogger.ConfigService)
                return Task.FromResult<IEnumerable<Guid>>(new[] { StandInDatalogger.ReadingCharacteristic, StandInDatalogger.ConfigCharacteristic });
            if (service == StandInDatalogger.InfoService)
                return Task.FromResult<IEnumerable<Guid>>(new[] { StandInDatalogger.InfoCharacteristic });
            return Task.FromResult<IEnumerable<Guid>>(null);
        }

        /// <summary>
        /// The service argument is ignored in this stub, unlike the library, which reads the
        /// characteristic within the given service. Only the characteristic GUID picks the value,
        /// and any other characteristic reads as an empty array.
        /// </summary>
        public Task<byte[]> ReadCharacteristicValue(Guid service, Guid characteristic)
        {
            CheckConnected();
            if (characteristic == StandInDatalogger.InfoCharacteristic)
                return Task.FromResult(_logger.InformationBytes());
            if (characteristic == StandInDatalogger.ConfigCharacteristic)
                return Task.FromResult((byte[])_logger.Configuration.Clone());
            return Task.FromResult(new byte[0]);
        }

        /// <summary>
        /// The service argument is ignored here as well. Only a write to the configuration
        /// characteristic reaches the logger, and the bytes passed in are returned as they are.
        /// </summary>
        public Task<byte[]> WriteCharacteristicValue(Guid service, Guid characteristic, byte[] value)
        {
            CheckConnected();
            if (characteristic == StandInDatalogger.ConfigCharacteristic)
                _logger.Receive(value, this);
            return Task.FromResult(value);
        }

        /// <summary>
        /// The service argument and onError are ignored in this stub. Listeners are matched by
        /// characteristic alone and nothing is ever passed to onError, while the library finds the
        /// characteristic within the given service and reports failures to onError.
        /// </summary>
        public IDisposable NotifyCharacteristicValue(Guid service, Guid characteristic, Action<byte[]> onNotify, Action<Exception> onError = null)
        {
            var listener = (characteristic, onNotify);
            lock (_listeners)
                _listeners.Add(listener);
            return new Unsubscriber(() => { lock (_listeners) _listeners.Remove(listener); });
        }

        internal void Notify(Guid characteristic, byte[] value)
        {
            if (State != ConnectionState.Connected)
                return;
            List<Action<byte[]>> listeners;
            lock (_listeners)
                listeners = _listeners.Where(l => l.Characteristic == characteristic).Select(l => l.OnNotify).ToList();
            foreach (var onNotify in listeners)
                onNotify(value);
        }

        private void CheckConnected()
        {
            if (State != ConnectionState.Connected)
                throw new InvalidOperationException("The datalogger is not connected.");
        }

        private class Unsubscriber : IDisposable
        {
            private readonly Action _dispose;
            public Unsubscriber(Action dispose) { _dispose = dispose; }
            public void Dispose() { _dispose(); }
        }
    }
}
