// Stand-in for Xamarin.Essentials' platform layer (the served package throws off a device). The
// netstandard2.0 build keeps the screen flag itself; the net10.0 build is the Android one: it
// knows the current activity and keeps the screen on through the activity's window.
namespace Xamarin.Essentials
{
#if NET
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }

        /// <summary>Called when the application starts: this is a new launch of the app.</summary>
        public static void Init(Android.App.Application application)
        {
            AppInfo.AppAssembly = application.GetType().Assembly;
            VersionTracking.Track();
        }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            CurrentActivity = activity;
        }
    }

    public static partial class DeviceDisplay
    {
        const Android.Views.WindowManagerFlags KeepOn = Android.Views.WindowManagerFlags.KeepScreenOn;

        static bool GetKeepScreenOn() => Platform.CurrentActivity != null && (Platform.CurrentActivity.Window.Attributes.Flags & KeepOn) != 0;

        static void SetKeepScreenOn(bool value)
        {
            var window = Platform.CurrentActivity?.Window;
            if (value)
            {
                window?.AddFlags(KeepOn);
            }
            else
            {
                window?.ClearFlags(KeepOn);
            }
        }
    }
#else
    public static partial class DeviceDisplay
    {
        static bool _keepScreenOn;

        static bool GetKeepScreenOn() => _keepScreenOn;

        static void SetKeepScreenOn(bool value) => _keepScreenOn = value;
    }
#endif
}
