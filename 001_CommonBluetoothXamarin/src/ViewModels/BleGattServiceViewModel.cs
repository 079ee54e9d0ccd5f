/*
 * One GATT service of a connected peripheral and the characteristics listed under it, in the
 * order the peripheral gave them.
 */
using System;
using System.Collections.ObjectModel;
using Common.Xamarin.Models;

namespace Common.Bluetooth.Xamarin.ViewModels
{
    public class BleGattServiceViewModel : BindableModel
    {
        public BleGattServiceViewModel(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        /// <summary>The UUID as lower-case text with hyphens.</summary>
        public string Id => Guid.ToString();

        public ObservableCollection<BleGattCharacteristicViewModel> Characteristic { get; } = new ObservableCollection<BleGattCharacteristicViewModel>();
    }
}
