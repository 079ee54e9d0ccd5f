/*
 * Stand-in for Syncfusion.Licensing. No licence is registered: the key is ignored, and the app's
 * licence check stays as the app has it (this assembly's name does not contain "Syncfusion", so
 * the check finds no version to match).
 */
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
