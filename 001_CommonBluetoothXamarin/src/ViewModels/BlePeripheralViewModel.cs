/*
 * Bindable view of one advertising peripheral: its name, address, product specification and
 * connection text, and the GATT services OpenConnection lists into it. Two view models, or a view
 * model and a peripheral, are equal when they name the same device.
 */
using System;
using System.Collections.ObjectModel;
using Common.Bluetooth.Xamarin.Devices;
using Common.Xamarin.Models;
using nexus.protocols.ble.scan;

namespace Common.Bluetooth.Xamarin.ViewModels
{
    public class BlePeripheralViewModel : BindableModel
    {
        private IBlePeripheral _model;
        private string _connection;

        public BlePeripheralViewModel(IBlePeripheral model)
        {
            _model = model;
        }

        public IBlePeripheral Model
        {
            get => _model;
            private set => SetProperty(ref _model, value);
        }

        public ObservableCollection<BleGattServiceViewModel> Services { get; } = new ObservableCollection<BleGattServiceViewModel>();

        /// <summary>Progress text while connecting, then the connection state.</summary>
        public string Connection
        {
            get => _connection;
            set => SetProperty(ref _connection, value);
        }

        public string DeviceName => Model.Advertisement?.DeviceName;

        public string Name => DeviceName;

        public string Address => Model.Address;

        public string AddressAndName => $"{Address} / {DeviceName}";

        public ProductSpecification Specification => TorbeRenProducts.SpecificationForDeviceName(DeviceName, true);

        /// <summary>Font Awesome Bluetooth glyph shown in the list.</summary>
        public string UnicodeIcon => "\uf293";

        /// <summary>Takes a newer advertisement of the same device.</summary>
        public void Update(IBlePeripheral model)
        {
            Model = model;
            RaisePropertyChanged(nameof(DeviceName));
            RaisePropertyChanged(nameof(AddressAndName));
        }

        public override bool Equals(object obj)
        {
            var other = obj is BlePeripheralViewModel viewModel ? viewModel.Model : obj as IBlePeripheral;
            return other != null && other.DeviceId == Model.DeviceId;
        }

        public override int GetHashCode()
        {
            return Model.DeviceId.GetHashCode();
        }
    }
}
