/*
 * Records ad consent from a popup, saving a ShowAds flag and the agree time in preferences, then
 * closing with result true; the tap handler instead closes the popup, logs an analytics event and
 * routes the Shell to PrivacyPolicy.
 */
using System;

using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MobileIdentifiersPrompt : Popup
    {
        public MobileIdentifiersPrompt()
        {
            InitializeComponent();
        }

        private async void AgreeButton_Clicked(object sender, EventArgs e)
        {
            Preferences.Set("ShowAds", true);
            // DateTime.Now stores local time, not UTC.
            Preferences.Set("ShowAdsAgreeDate", DateTime.Now);
            Dismiss(true);
        }

        private async void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // The popup is closed before the Shell navigates.
            Dismiss(true);
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("MobileIdentifiersPrompt to SettingsPrivacyPolicy");
            await Xamarin.Forms.Shell.Current.GoToAsync("PrivacyPolicy");
        }
    }
}
