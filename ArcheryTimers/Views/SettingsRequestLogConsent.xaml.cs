/*
 * Asks the user whether to allow analytics logging: Allow or Don't Allow turns App Center
 * Analytics on or off and then leaves the page. The on-screen and hardware back buttons go through
 * the same guarded navigation. The page also colours the status bar when it appears and publishes
 * the iOS bottom safe-area inset as an app-wide resource.
 */
using System;
using ArcheryTimers.Code;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsRequestLogConsent : ContentPage
    {
        /// <summary>
        /// Set while a back navigation is in flight, so repeated taps during it are ignored.
        /// </summary>
        private bool _disable;

        public SettingsRequestLogConsent()
        {
            InitializeComponent();

            PropertyChanged += ContentPageBase_PropertyChanged;
        }


        private void ContentPageBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SafeAreaInsets")
            {
                var safeArea = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());

                // The inset is stored negated, so an inset of 34 becomes Thickness(0,0,0,-34).
                Application.Current.Resources["SafeAreaInsets"] = new Thickness(0,0,0, -safeArea.Bottom);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var statusBarStyleManager = DependencyService.Get<IStatusBarStyleManager>();

            statusBarStyleManager.SetColoredStatusBar("#FF005a00", false);
        }

        protected override bool OnBackButtonPressed()
        {
            NavigateBack();

            // Returning true marks the press as handled, so the default pop does not run as well.
            return true;
        }

        private void BackButton_OnClicked(object sender, EventArgs e)
        {
            NavigateBack();
        }

        private async void NavigateBack()
        {
            if (_disable)
                return;

            _disable = true;

            await Shell.Current.GoToAsync("..");

            _disable = false;
        }

        private async void AllowButton_OnClicked(object sender, EventArgs e)
        {
            await Analytics.SetEnabledAsync(true);

            // Navigation starts only after the analytics setting has been awaited.
            NavigateBack();
        }

        private async void DontAllowButton_OnClicked(object sender, EventArgs e)
        {
            await Analytics.SetEnabledAsync(false);

            NavigateBack();
        }
    }
}
