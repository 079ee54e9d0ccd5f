/*
 * A row of the location list on the add/edit user page: the location, its name and whether it is
 * assigned to the user. Selected notifies, so a tapped row redraws.
 */
using Common.Xamarin.User.Location;
using Common.Xamarin.Utils;

namespace BridaRa.Models
{
    public class LocationItem : BaseViewModel
    {
        public string Name { get; set; }

        public LocationViewModel Location { get; set; }

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
    }
}
