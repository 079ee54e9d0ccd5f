/*
 * Stand-in for Plugin.Permissions (CrossPermissions, Permission, PermissionStatus): the status of
 * each permission is what Grant set (Unknown until then), and a request answers with that status,
 * as a user would who keeps to the same choice. DataloggerFileAdapter sets the location grant
 * from its data file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        private readonly Dictionary<Permission, PermissionStatus> _grants = new Dictionary<Permission, PermissionStatus>();

        public void Grant(Permission permission, PermissionStatus status)
        {
            lock (_grants)
                _grants[permission] = status;
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (_grants)
                return Task.FromResult(_grants.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions.Distinct())
                results[permission] = await CheckPermissionStatusAsync(permission);
            return results;
        }
    }
}
