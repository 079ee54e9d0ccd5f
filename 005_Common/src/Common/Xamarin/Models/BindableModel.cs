/*
 * Base of plain bindable models: raises PropertyChanged for the properties set through
 * SetProperty or named in RaisePropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Common.Xamarin.Models
{
    /// <summary>
    /// Returns true only when the value changed and PropertyChanged was raised, so callers can run
    /// extra work on a real change.
    /// </summary>
    public class BindableModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            // Compares with EqualityComparer<T>.Default, so setting an equal value, such as the
            // same string again, leaves the field alone and raises nothing.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
