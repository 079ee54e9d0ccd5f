/*
 * Represents a site with its address, the users assigned to it and its devices, and maps it to and
 * from the API client's LocationVm. ToViewModel converts nested users and devices with their own
 * ToViewModel extensions and turns a missing IsActive into false. ToNetModel does the reverse with
 * ToNetModel on each element. The address and status fields raise changes through SetProperty.
 * Edit and ConcreteId exist only on the client model, because neither mapping reads or writes
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using Common.DeviceCloud.APIClient;
using Common.Xamarin.Device;
using Common.Xamarin.Utils;
using DeviceCloud.Domain;

namespace Common.Xamarin.User.Location
{
    public static class LocationMappingExtensions
    {
        /// <summary>
        /// Maps net models to view models, in case you already have the implicit or explicit cast in a different direction
        /// </summary>
        /// <param name="netModel"></param>
        /// <returns></returns>
        public static LocationViewModel ToViewModel(this LocationVm netModel)
        {
            if (netModel == null)
            {
                return null;
            }

            // A null user or device list stays null rather than becoming empty, and each element
            // is converted by its own ToViewModel extension. The nullable IsActive on the net
            // model turns null into false.
            return new LocationViewModel()
            {
                Id = netModel.Id,
                AccountId = netModel.AccountId,
                LocationUsers = netModel.LocationUsers?.Select(user => user.ToViewModel()).ToList(),
                Address1 = netModel.Address1,
                Address2 = netModel.Address2,
                City = netModel.City,
                Description = netModel.Description,
                Name = netModel.Name,
                ParentLocationId = netModel.ParentLocationId,
                State = netModel.State,
                Zip = netModel.Zip,
                Country = netModel.Country,
                Devices = netModel.Devices?.Select(device => device.ToViewModel()).ToList(),
                IsActive = netModel.IsActive ?? false

            };
        }

        public static LocationVm ToNetModel(this LocationViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            // LocationUsers and Devices are turned into lists right away. IsActive goes back as a
            // plain value, so a location read with a null flag returns as false.
            return new LocationVm
            {
                Id = viewModel.Id,
                AccountId = viewModel.AccountId,
                LocationUsers = viewModel.LocationUsers?.Select(user => user.ToNetModel()).ToList(),
                Address1 = viewModel.Address1,
                Address2 = viewModel.Address2,
                City = viewModel.City,
                Description = viewModel.Description,
                Name = viewModel.Name,
                ParentLocationId = viewModel.ParentLocationId,
                State = viewModel.State,
                Zip = viewModel.Zip,
                Country = viewModel.Country,
                Devices = viewModel.Devices?.Select(device => device.ToNetModel()).ToList(),
                IsActive = viewModel.IsActive
            };
        }
    }

    public class LocationViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the SetProperty-based properties. Id, AccountId, ParentLocationId,
        /// Devices, Edit and ConcreteId are plain auto-properties instead.
        /// </summary>
        private List<UserViewModel> _locationUsers;
        private string _address1;
        private string _address2;
        private string _city;
        private string _description;
        private string _name;
        private string _state;
        private string _zip;
        private string _country;
        private bool _isActive;

        public long Id { get; set; }

        public long AccountId { get; set; }

        public List<UserViewModel> LocationUsers
        {
            get { return _locationUsers; }
            set { SetProperty(ref _locationUsers, value); }
        }

        public string Address1
        {
            get { return _address1; }
            set { SetProperty(ref _address1, value); }
        }

        public string Address2
        {
            get { return _address2; }
            set { SetProperty(ref _address2, value); }
        }

        public string City
        {
            get { return _city; }
            set { SetProperty(ref _city, value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// A plain long copied in both directions; it cannot hold null.
        /// </summary>
        public long ParentLocationId { get; set; }

        public string State
        {
            get { return _state; }
            set { SetProperty(ref _state, value); }
        }

        /// <summary>
        /// The timezone property is deprecated for locations. Please use the timezone on the individual Devices instead.
        /// </summary>
        [System.Obsolete("The timezone propert is deprecated for locations. Please use the timezone on the individual Devices instead.")]
        public int Timezone
        {
            // Reads always give 0 and writes are discarded, and neither mapping touches it.
            get { return 0; }
            set { /* no-op */ }
        }

        public string Zip
        {
            get { return _zip; }
            set { SetProperty(ref _zip, value); }
        }

        public string Country
        {
            get { return _country; }
            set { SetProperty(ref _country, value); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }

        /// <summary>
        /// Assigned directly rather than through SetProperty. It is null when the net model has no
        /// device list.
        /// </summary>
        public List<DeviceViewModel> Devices { get; set; }

        /// <summary>
        /// Edit and ConcreteId are not part of either mapping, so they are lost when the model is
        /// converted.
        /// </summary>
        public bool Edit { get; set; }

        public long ConcreteId { get; set; }
        
        
        
        
    }
}
