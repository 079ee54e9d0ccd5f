// Stands in for Xamarin.Forms' Android head activity (Xamarin.Forms.Platform.Android), which
// Common.Push.Droid takes as the app's activity.
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
    }
}
