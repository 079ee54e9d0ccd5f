// Stands in for the Xamarin.GooglePlayServices.Basement binding's Android.Gms.Common types that
// Common.Push.Droid calls. The device's Play services status is settable, so the dialog branch can be tried.
using Android.Content;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int InternalError = 8;
        public const int ServiceInvalid = 9;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>The Play services status this device reports.</summary>
        public int Status { get; set; } = ConnectionResult.Success;

        public int IsGooglePlayServicesAvailable(Context context)
        {
            // This stub returns the settable Status and ignores the context, while the real call
            // checks the Play services installed on the device.
            return Status;
        }

        public bool IsUserResolvableError(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.ServiceMissing:
                case ConnectionResult.ServiceVersionUpdateRequired:
                case ConnectionResult.ServiceDisabled:
                case ConnectionResult.ServiceInvalid:
                    return true;
                default:
                    return false;
            }
        }

        public string GetErrorString(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.Success:
                    return "SUCCESS";
                case ConnectionResult.ServiceMissing:
                    return "SERVICE_MISSING";
                case ConnectionResult.ServiceVersionUpdateRequired:
                    return "SERVICE_VERSION_UPDATE_REQUIRED";
                case ConnectionResult.ServiceDisabled:
                    return "SERVICE_DISABLED";
                case ConnectionResult.InternalError:
                    return "INTERNAL_ERROR";
                case ConnectionResult.ServiceInvalid:
                    return "SERVICE_INVALID";
                // ConnectionResult codes that the real class names, but that this switch lacks,
                // get this unknown-code text in this stub.
                default:
                    return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
            }
        }
    }
}
