/*
 * Base of the view models: property change notification through SetProperty and
 * RaisePropertyChanged, a busy flag, a title, the app's colours for active, inactive and branded
 * items, and the navigation callbacks that PageExtensions.WireViewModel forwards from the page.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Common.Xamarin.Utils
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Text colour of a selected or active item: the app's PrimaryColor resource.
        /// </summary>
        public Color ActiveColor => ResourceColor("PrimaryColor", Color.FromHex("#1E469B"));

        /// <summary>
        /// Text colour of an unselected or inactive item: the app's TabInactiveColor resource.
        /// </summary>
        public Color InactiveColor => ResourceColor("TabInactiveColor", Color.Gray);

        public Color BrandingBoldColor => ResourceColor("BrandingBoldColor", Color.FromHex("#1E469B"));

        public Color BrandingMediumColor => ResourceColor("BrandingMediumColor", Color.FromHex("#2F55A6"));

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private string _title = string.Empty;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Called when the page bound to this view model appears.
        /// </summary>
        public virtual void OnNavigatedTo()
        {
        }

        /// <summary>
        /// Called when the page bound to this view model disappears.
        /// </summary>
        public virtual void OnNavigatedFrom()
        {
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs from the stored one.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// A colour from the running application's resources, or the given one when there is no
        /// application or it lacks the key.
        /// </summary>
        private static Color ResourceColor(string key, Color defaultColor)
        {
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color)
            {
                return color;
            }
            return defaultColor;
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
