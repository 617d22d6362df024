/*
 * Android entry activity: it initialises Xamarin.Essentials and Xamarin.Forms with this activity,
 * loads the shared App, then sets the navigation bar.
 */
using Android.App;
using Android.OS;
using ArcheryTimers.Droid.Code;

namespace ArcheryTimers.Droid
{
    [Activity(Label = "ArcheryTimers", Theme = "@style/MainTheme", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Both Init calls come before LoadApplication because the App constructor already
            // registers with DependencyService and builds the Shell.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());

            // The saved navigation bar choice is applied again at each start.
            IDeviceAndroid.SetNavigationBarVisibility();
        }
    }
}
