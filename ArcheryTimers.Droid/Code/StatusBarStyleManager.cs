/*
 * Paints the status bar of the current activity with a colour given as a hex string and picks
 * light or dark status bar icons. It does nothing below Lollipop, and it changes icon tint only on
 * Marshmallow and later.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using ArcheryTimers.Code;
using AndroidGraphics = Android.Graphics;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(ArcheryTimers.Droid.Code.StatusBarStyleManager))]

namespace ArcheryTimers.Droid.Code
{
	public class StatusBarStyleManager: IStatusBarStyleManager
	{
        public void SetColoredStatusBar(string hexColor, bool darkStatusBarTint)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop) {
                return;
            }

            // Platform.CurrentActivity must already refer to a live activity; it is set up after
            // Platform.Init in MainApplication.
            Window window = Platform.CurrentActivity.Window;
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            // Color.ParseColor expects forms such as "#RRGGBB" or "#AARRGGBB" and throws on
            // anything else.
            window.SetStatusBarColor(AndroidGraphics.Color.ParseColor(hexColor));

            if (Build.VERSION.SdkInt >= BuildVersionCodes.M) {
                // If you want dark icons for a bright status bar, use the following systemUi:
                StatusBarVisibility systemUi = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                // This replaces the whole SystemUiVisibility value, so passing false writes 0,
                // which also drops any navigation-hiding flags set on older APIs.
                window.DecorView.SystemUiVisibility = darkStatusBarTint ? systemUi : 0;
            }
        }
    }
}
