/*
 * Code-behind for the settings page. On each appearance it fills labels from stored preferences
 * and app info, sets the diagnostics checkbox from the App Center Analytics state, and on Android
 * restores the saved navigation bar choice. The four tap handlers share the `_disable` flag, so
 * only one navigation runs at a time. Each plays a short fade on the tapped frame, then navigates
 * through Shell or the launcher and records an analytics event. On iOS, changes to the safe-area
 * insets are copied into a shared application resource.
 */
using System;
using ArcheryTimers.Code;
using Microsoft.AppCenter.Analytics;
using Plugin.StoreReview;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Thickness = Xamarin.Forms.Thickness;

namespace ArcheryTimers.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Length of the fade played on a tapped entry frame; all four tap handlers pass it as the
        /// FadeAnimation duration.
        /// </summary>
        private uint animationDuration = 50;
        /// <summary>
        /// Cleared after the first appearance, so base.OnAppearing runs only once for this page
        /// instance.
        /// </summary>
        private bool _firstOnAppearing = true;

        public SettingsPage()
        {
            InitializeComponent();
            // The page listens to its own property changes to catch updates to the iOS safe-area
            // insets.
            PropertyChanged += ContentPageBase_PropertyChanged;
        }

        private void ContentPageBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SafeAreaInsets")
            {
                var insets = On<iOS>().SafeAreaInsets();
                // Stores the negated bottom inset as an application-wide resource. For example, a
                // bottom inset of 34 becomes Thickness(0, 0, 0, -34), with left, top and right at
                // zero.
                Application.Current.Resources["SafeAreaInsets"] = new Thickness(0, 0, 0, -insets.Bottom);
            }     
        }

        private async void BackButton_OnClicked(object sender, EventArgs e)
        {
            // The ".." route pops one level off the Shell navigation stack.
            await Shell.Current.GoToAsync("..");
        }

        protected override void OnAppearing()
        {
            // DateTime.MinValue is the fallback when no agreement date was saved, and in that case
            // the label is left unchanged.
            DateTime PreferencesAgreeDate = Preferences.Get("ShowAdsAgreeDate", DateTime.MinValue);
            if (PreferencesAgreeDate != DateTime.MinValue) 
            {
                MobileIdentifiersAgreeDate.Text = $"Agreed: {PreferencesAgreeDate}";
            }

            AppVersionLabel.Text = "v" + AppInfo.VersionString;

            DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar("#FF005a00", false);

            // Blocks on the async query, so the checkbox already matches the analytics state when
            // OnAppearing returns.
            if (Analytics.IsEnabledAsync().Result)
            {
                EnableDiagnosticsLogging.IsChecked = true;
            }
            else
            {
                EnableDiagnosticsLogging.IsChecked = false;
            }  

            if (Device.RuntimePlatform == Device.Android)
            {
                AndroidSettings.IsVisible = true;
                // Detach the handler while restoring the saved choice, so that setting IsChecked
                // here does not write the preference back or call SetNavigationBarVisibility again.
                AndroidNavigationBarRadioGroup.CheckedChanged -= AndroidNavigationBarRadioGroup_OnCheckedChanged;
                // With nothing stored, the default is to show the bar. A stored value other than
                // the two known ones leaves both radio buttons as they are.
                string Radio = Preferences.Get("AndroidNavigationBarRadioGroup", "ShowAndroidNavigationBar");
                if (Radio == "ShowAndroidNavigationBar") 
                {
                    ShowAndroidNavigationBar.IsChecked = true;
                } 
                else if (Radio == "HideAndroidNavigationBar") 
                {
                    HideAndroidNavigationBar.IsChecked = true;
                }
                AndroidNavigationBarRadioGroup.CheckedChanged += AndroidNavigationBarRadioGroup_OnCheckedChanged;
            } 
            else
            {
                AndroidSettings.IsVisible = false;
            }

            if (_firstOnAppearing)
            {
                // The base call is skipped on later appearances, while the preference and label
                // refresh above still runs every time.
                base.OnAppearing();
                _firstOnAppearing = false;
            }
        }

        private void CrashButton_Clicked(object sender, EventArgs e)
        {           
        }

        private void LikeButtonWebLink()
        {
            switch(Device.RuntimePlatform) 
            {
                case Device.iOS:                    
                    CrossStoreReview.Current.OpenStoreListing("APP_STORE_ID");
                    break;
                case Device.Android:
                    CrossStoreReview.Current.OpenStoreListing("ANDROID_PACKAGE_NAME");
                    break;
                default:
                    break;
            }
        }

        void AndroidNavigationBarRadioGroup_OnCheckedChanged(object sender, Syncfusion.XForms.Buttons.CheckedChangedEventArgs e)
        {
            // The choice is saved first and then applied through the platform IDevice service. If
            // neither button is checked, nothing is saved or changed.
            if (ShowAndroidNavigationBar.IsChecked == true)
            {
                Preferences.Set("AndroidNavigationBarRadioGroup", "ShowAndroidNavigationBar");
                DependencyService.Get<IDevice>().SetNavigationBarVisibility(true);
            }
            else if (HideAndroidNavigationBar.IsChecked == true)
            {
                Preferences.Set("AndroidNavigationBarRadioGroup", "HideAndroidNavigationBar");
                DependencyService.Get<IDevice>().SetNavigationBarVisibility(false);
            }
        }

        /// <summary>
        /// Re-entry guard shared by the four tap handlers. It is set before the navigation await
        /// and cleared after it, so a tap that arrives while a navigation is pending returns at
        /// once.
        /// </summary>
        private bool _disable;

        async void PrivacyEntryTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            if (_disable)
            {
                return;
            }
            _disable = true;

            Frame frame = sender as Frame;
            var goTo = new FadeAnimation();
            goTo.Duration = animationDuration;
            goTo.Easing = Easing.Linear;
            // Animate is not awaited, so the fade runs alongside the navigation that follows.
            goTo.Animate(frame);

            // The analytics event is recorded only after the navigation task completes.
            await Shell.Current.GoToAsync(nameof(PrivacyPolicy));
            Analytics.TrackEvent("SettingsPage to SettingsPrivacyPolicy");
            _disable = false;
        }

        async void LicensesEntryTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            if (_disable)
            {
                return;
            }
            _disable = true;

            Frame frame = sender as Frame;
            var goTo = new FadeAnimation();
            goTo.Duration = animationDuration;
            goTo.Easing = Easing.Linear;
            goTo.Animate(frame);

            await Shell.Current.GoToAsync(nameof(SettingsLicensesPage));
            Analytics.TrackEvent("SettingsPage to SettingsLicensesPage");
            _disable = false;
        }

        async void SupportEntryTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            if (_disable)
            {
                return;
            }
            _disable = true;

            Frame frame = sender as Frame;
            var goTo = new FadeAnimation();
            goTo.Duration = animationDuration;
            goTo.Easing = Easing.Linear;
            goTo.Animate(frame);

            await Shell.Current.GoToAsync(nameof(HelpPage));
            Analytics.TrackEvent("SettingsPage to HelpPage");
            _disable = false;
        }

        async void WebUrlEntryTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            if (_disable)
            {
                return;
            }
            // Unlike the other three handlers, this one records its event before setting the guard
            // and before the link is opened.
            Analytics.TrackEvent("SettingsPage to ArcheryTimers website");
            _disable = true;

            Frame frame = sender as Frame;
            var goTo = new FadeAnimation();
            goTo.Duration = animationDuration;
            goTo.Easing = Easing.Linear;
            goTo.Animate(frame);

            System.Uri uri = new Uri(@"https://app-vendor.example/archerytimers");
            // The URI is opened only when the platform reports it can handle it. Otherwise nothing
            // opens, but the guard is still released.
            if (await Launcher.CanOpenAsync(uri))
                await Launcher.OpenAsync(uri);
            _disable = false;
        }

        void EnableDiagnosticsLogging_OnCheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // The checkbox state is mirrored directly into the App Center Analytics enabled
            // setting.
            if (EnableDiagnosticsLogging.IsChecked == true)
                Analytics.SetEnabledAsync(true);
            else
                Analytics.SetEnabledAsync(false);
        }
    }
}
