/*
 * Sets up the app's Shell, registers routes for the secondary pages so they can be pushed by name,
 * and handles taps on the flyout menu items. Each handler either navigates or opens a store
 * listing, then closes the flyout and records an analytics event. The routes must be registered in
 * the constructor before any handler calls GoToAsync with a page name.
 */
using ArcheryTimers.Views;
using Microsoft.AppCenter.Analytics;
using Plugin.StoreReview;
using System;
using Xamarin.Forms;

#pragma warning disable SA1600

namespace ArcheryTimers
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // Using nameof keeps each route string identical to the page type name that the click
            // handlers below pass to GoToAsync.
            Routing.RegisterRoute(nameof(DisplayTimerPage), typeof(DisplayTimerPage));
            Routing.RegisterRoute(nameof(EditTimerPage), typeof(EditTimerPage));
            Routing.RegisterRoute(nameof(SendFeedbackPage), typeof(SendFeedbackPage));
            Routing.RegisterRoute(nameof(SettingsPage), typeof(SettingsPage));
            Routing.RegisterRoute(nameof(HelpPage), typeof(HelpPage));
            Routing.RegisterRoute(nameof(PrivacyPolicy), typeof(PrivacyPolicy));
            Routing.RegisterRoute(nameof(SettingsLicensesPage), typeof(SettingsLicensesPage));
            Routing.RegisterRoute(nameof(SettingsRequestLogConsent), typeof(SettingsRequestLogConsent));
        }

        private async void Settings_OnClicked(object? sender, EventArgs e)
        {
            // ConfigureAwait(true) resumes on the UI thread, which the next line needs because it
            // changes a UI property.
            await Shell.Current.GoToAsync(nameof(SettingsPage)).ConfigureAwait(true);
            // The flyout is closed only after navigation finishes, and the event is logged after
            // that.
            Shell.Current.FlyoutIsPresented = false;
            Analytics.TrackEvent("AppShell to Settings");
        }

        private async void Help_OnClicked(object? sender, EventArgs e)
        {
            await Shell.Current.GoToAsync(nameof(HelpPage)).ConfigureAwait(true);
            Shell.Current.FlyoutIsPresented = false;
            Analytics.TrackEvent("AppShell to Help");
        }

        private async void SendFeedback_OnClicked(object? sender, EventArgs e)
        {
            await Shell.Current.GoToAsync(nameof(SendFeedbackPage)).ConfigureAwait(true);
            Shell.Current.FlyoutIsPresented = false;
            Analytics.TrackEvent("AppShell to Feedback");
        }

        private void ArcherySuccessLink_OnClicked(object? sender, EventArgs e)
        {
            // Only iOS and Android open a listing. Any other platform matches no case but still
            // closes the flyout and logs the tap.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    CrossStoreReview.Current.OpenStoreListing("YOUR_APP_STORE_APP_ID");
                    break;
                case Device.Android:
                    CrossStoreReview.Current.OpenStoreListing("YOUR_PLAY_STORE_PACKAGE_ID");
                    break;
            }

            Shell.Current.FlyoutIsPresented = false;
            Analytics.TrackEvent("ArcherySuccess Item Tapped");
        }
    }
}
