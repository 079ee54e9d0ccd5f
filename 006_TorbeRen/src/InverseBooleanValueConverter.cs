using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorbeRen
{
    /// <summary>
    /// Binds a view to the opposite of a bool, e.g. content visible while not busy.
    /// </summary>
    public class InverseBooleanValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}
