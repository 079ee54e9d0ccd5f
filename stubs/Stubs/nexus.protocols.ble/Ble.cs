/*
 * Stand-in for nexus.protocols.ble, nexus.protocols.ble.scan, nexus.core and nexus.core.logging
 * (ble.net): the adapter, peripheral, GATT connection and logging members that the Bluetooth
 * library calls. DataloggerFileAdapter implements the adapter over a datalogger file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using nexus.protocols.ble.scan;

namespace nexus.protocols.ble
{
    /// <summary>
    /// These types give only the members that are declared here, and the connection request just
    /// carries a result and a GATT server. The observer helper passes on OnNext values and drops
    /// errors and completion, and Trace writes to the debug output.
    /// </summary>
    public enum EnabledDisabledState
    {
        Unknown,
        Enabled,
        Disabled
    }

    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    public enum ConnectionProgress
    {
        SearchingForDevice,
        Connecting,
        Connected,
        Failed
    }

    public interface IObservableValue<T>
    {
        T Value { get; }
    }

    public interface IBluetoothLowEnergyAdapter
    {
        IObservableValue<EnabledDisabledState> CurrentState { get; }
        Task<bool> EnableAdapter();
        Task<bool> DisableAdapter();
        /// <summary>Reports each advertisement until the token is cancelled.</summary>
        Task ScanForBroadcasts(Action<IBlePeripheral> advertisementDiscovered, CancellationToken ct);
        Task<BlePeripheralConnectionRequest> ConnectToDevice(IBlePeripheral device, TimeSpan timeout, Action<ConnectionProgress> progress);
    }

    public interface IBleGattServerConnection : IObservable<ConnectionState>
    {
        ConnectionState State { get; }
        Task Disconnect();
        Task<IEnumerable<Guid>> ListAllServices();
        Task<IEnumerable<Guid>> ListServiceCharacteristics(Guid service);
        Task<byte[]> ReadCharacteristicValue(Guid service, Guid characteristic);
        Task<byte[]> WriteCharacteristicValue(Guid service, Guid characteristic, byte[] value);
        IDisposable NotifyCharacteristicValue(Guid service, Guid characteristic, Action<byte[]> onNotify, Action<Exception> onError = null);
    }

    public enum BleConnectionResult
    {
        Success,
        DeviceNotFound,
        ConnectionFailed
    }

    public class BlePeripheralConnectionRequest
    {
        public BlePeripheralConnectionRequest(BleConnectionResult result, IBleGattServerConnection gattServer)
        {
            ConnectionResult = result;
            GattServer = gattServer;
        }

        public BleConnectionResult ConnectionResult { get; }
        public IBleGattServerConnection GattServer { get; }

        public bool IsSuccessful()
        {
            return ConnectionResult == BleConnectionResult.Success;
        }
    }
}

namespace nexus.protocols.ble.scan
{
    public interface IBleAdvertisement
    {
        string DeviceName { get; }
    }

    public interface IBlePeripheral
    {
        Guid DeviceId { get; }
        string Address { get; }
        IBleAdvertisement Advertisement { get; }
    }
}

namespace nexus.core
{
    public static class Observer
    {
        public static IDisposable Subscribe<T>(IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new ActionObserver<T>(onNext));
        }

        private class ActionObserver<T> : IObserver<T>
        {
            private readonly Action<T> _onNext;
            public ActionObserver(Action<T> onNext) { _onNext = onNext; }
            public void OnNext(T value) { _onNext(value); }
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}

namespace nexus.core.logging
{
    public static class Log
    {
        public static void Trace(string message)
        {
            Debug.WriteLine(message);
        }
    }
}
