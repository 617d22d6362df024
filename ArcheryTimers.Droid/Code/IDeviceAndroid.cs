/*
 * Reads a stored preference that decides whether the Android navigation bar is hidden, and applies
 * that choice to the current activity's window. The static method turns the saved radio-group
 * value into a boolean and passes it to the instance method. The instance method branches on API
 * level. Android 11 (R) and later use WindowInsetsControllerCompat, and older versions rewrite the
 * decor view's SystemUiVisibility flags. Any exception is reported to App Center Crashes and
 * swallowed, so callers never see a failure.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;
using ArcheryTimers.Code;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(ArcheryTimers.Droid.Code.IDeviceAndroid))]

namespace ArcheryTimers.Droid.Code
{
    public class IDeviceAndroid : IDevice
    {

        public static void SetNavigationBarVisibility()
        {
            // Starts at the "show" value so that if reading preferences throws, the bar stays
            // visible.
            string sSetting = "ShowAndroidNavigationBar";
            try {
                sSetting = Preferences.Get("AndroidNavigationBarRadioGroup", "ShowAndroidNavigationBar");
            } catch (Exception ex) {
                Crashes.TrackError(ex);
            }
            // Only this exact string hides the bar; the default and any other stored value show
            // it.
            if (sSetting == "HideAndroidNavigationBar") {
                new IDeviceAndroid().SetNavigationBarVisibility(false);
                return;
            }

            new IDeviceAndroid().SetNavigationBarVisibility(true);
        }

        /// <summary>
        /// Shows or hides the navigation bar; it does nothing when there is no current activity or
        /// window.
        /// </summary>
        public void SetNavigationBarVisibility(bool bShow)
        {
            try {
                Activity nativeBase = Platform.CurrentActivity;
                if (nativeBase is null) {
                    return;
                }
                if (false == bShow) {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.R) {
                        if (nativeBase.Window != null) {
                            // Set it to Sticky Mode
                            WindowInsetsControllerCompat insetsController = ViewCompat.GetWindowInsetsController(nativeBase.Window.DecorView);
                            // With no insets controller the method leaves the bar as it is.
                            if (insetsController == null) {
                                return;
                            }
                            // Swipe-to-reveal behaviour lets a swipe show the bar briefly before
                            // it hides again.
                            insetsController.SystemBarsBehavior = (int)WindowInsetsControllerCompat.BehaviorShowTransientBarsBySwipe;
                            insetsController.Hide(WindowInsetsCompat.Type.NavigationBars());
                        }
                    }
                    else if (nativeBase.Window != null) {
                        // ORs into the existing flags so that other system UI flags on the decor
                        // view are kept.
                        int nUI = (int)nativeBase.Window.DecorView.SystemUiVisibility;
                        nUI |= (int)SystemUiFlags.HideNavigation;
                        nUI |= (int)SystemUiFlags.ImmersiveSticky;
                        nUI |= (int)SystemUiFlags.Immersive;
                        nativeBase.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)nUI;
                    }
                }
                else {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.R) {
                        if (nativeBase.Window != null) {
                            WindowInsetsControllerCompat insetsController = ViewCompat.GetWindowInsetsController(nativeBase.Window.DecorView);
                            if (insetsController == null) {
                                return;
                            }
                            insetsController.Show(WindowInsetsCompat.Type.NavigationBars());
                        }
                    }
                    else {
                        // SystemUiFlags.Visible is zero, so this assignment clears every flag on
                        // the decor view, not just the navigation ones.
                        int nUI = (int)SystemUiFlags.Visible;
                        if (nativeBase.Window != null) {
                            nativeBase.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)nUI;
                        }
                    }
                }
            } catch (Exception ex) {
                // Errors are logged rather than rethrown, so a failed change leaves the bar in its
                // previous state.
                Crashes.TrackError(ex);
            }
        }
    }

}
