/*
 * Covers the flyout menu, the settings page, the log and ad consent prompts, and the help and
 * feedback mail. Tests click or tap controls found on the shown page. They then check preferences,
 * the analytics switch, and what the store review, browser and email classes recorded. Choices
 * that must outlast the process are checked through Restart, which ends the launch and starts a
 * new one on the same data folder. Each test owns one AppSession, so each first launch starts with
 * no preferences and shows the log consent page.
 */
using System;
using System.Linq;
using ArcheryTimers.Droid.Code;
using ArcheryTimers.ViewModels;
using ArcheryTimers.Views;
using AndroidX.Core.View;
using MarcTron.Plugin.Controls;
using Microsoft.AppCenter.Analytics;
using Plugin.StoreReview;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace ArcheryTimers.Tests
{
    public class SettingsTests : IDisposable
    {
        readonly AppSession app = new AppSession();

        public void Dispose() => app.Dispose();

        T Shown<T>() where T : class
        {
            // Waits for a page of type T to be on screen and returns it; if none appears, the wait
            // throws TimeoutException.
            app.WaitUntil(() => app.Launcher.ShownPage is T);
            return (T)app.Launcher.ShownPage;
        }

        void Menu(string name) => app.Run(() => Ui.Activate(Shell.Current.FindByName<MenuItem>(name)));

        /// <summary>
        /// True when the window's root insets report the navigation bar as visible.
        /// </summary>
        static bool NavigationBarShown(Android.App.Activity activity)
            => ViewCompat.GetRootWindowInsets(activity.Window.DecorView).IsVisible(WindowInsetsCompat.Type.NavigationBars());

        [Fact]
        public void TheFlyoutOpensSettingsHelpAndFeedbackAndAsksTheStoreForTheListing()
        {
            app.OpenTimerList();
            foreach (var (item, page) in new[] { ("Settings", typeof(SettingsPage)), ("Help", typeof(HelpPage)), ("SendFeedback", typeof(SendFeedbackPage)) })
            {
                // The flyout is opened first, as a user would, so the check can confirm that
                // choosing an item closes it.
                app.Run(() => Shell.Current.FlyoutIsPresented = true);
                Menu(item);
                app.WaitUntil(() => app.Launcher.ShownPage?.GetType() == page && !Shell.Current.FlyoutIsPresented);
                app.Run(() => Shell.Current.GoToAsync(".."));
                app.WaitUntil(() => app.Launcher.ShownPage is TimersPage);
            }

            Menu("ArcherySuccessLink");
            // The store link asks for the listing with the id the app holds.
            Assert.Equal("listing:YOUR_PLAY_STORE_PACKAGE_ID", ((StoreReviewStandIn)CrossStoreReview.Current).Requests.Last());
        }

        [Fact]
        public void LogConsentOpensOnceForAVersionAndItsChoiceLasts()
        {
            // A fresh data folder has no recorded choice, so the consent page opens over the list.
            var consent = Shown<SettingsRequestLogConsent>();
            app.Run(() => Ui.Click(Ui.Find<Button>(consent, b => b.Text == "Allow")));
            app.WaitUntil(() => app.Launcher.ShownPage is TimersPage);
            Assert.True(Analytics.IsEnabledAsync().Result);

            // Restart ends this launch and starts another on the same data; the using statement
            // ends the new one.
            using var again = Restart();
            again.WaitUntil(() => again.Launcher.ShownPage is TimersPage);
            // The short wait gives the consent page time to open if it were going to. The list
            // still showing means the earlier choice was kept.
            System.Threading.Thread.Sleep(500);
            Assert.IsType<TimersPage>(again.Launcher.ShownPage);
            Assert.True(Analytics.IsEnabledAsync().Result);
        }

        [Fact]
        public void DontAllowLeavesAnalyticsOff()
        {
            var consent = Shown<SettingsRequestLogConsent>();
            app.Run(() => Ui.Click(Ui.Find<Button>(consent, b => b.Text == "Don't Allow")));
            app.WaitUntil(() => app.Launcher.ShownPage is TimersPage);
            Assert.False(Analytics.IsEnabledAsync().Result);
        }

        AppSession Restart()
        {
            var home = app.Home;
            app.Dispose();
            return new AppSession(home);
        }

        [Fact]
        public void SettingsShowTheVersionLoggingAndNavigationBarAndOpenTheirEntries()
        {
            app.OpenTimerList();
            app.Run(() => Shell.Current.GoToAsync(nameof(SettingsPage)));
            var settings = Shown<SettingsPage>();
            // In order: the version label, no ad agreement yet, logging off, the Android section
            // shown, and the navigation bar set to show.
            Assert.Equal(("v1.0.0", "Not agreed", false, true, true),
                app.Run(() => (settings.FindByName<Label>("AppVersionLabel").Text, settings.FindByName<Label>("MobileIdentifiersAgreeDate").Text,
                    settings.FindByName<CheckBox>("EnableDiagnosticsLogging").IsChecked, settings.FindByName<StackLayout>("AndroidSettings").IsVisible,
                    settings.FindByName<SfRadioButton>("ShowAndroidNavigationBar").IsChecked == true)));

            app.Run(() => settings.FindByName<CheckBox>("EnableDiagnosticsLogging").IsChecked = true);
            Assert.True(Analytics.IsEnabledAsync().Result);

            app.Run(() => settings.FindByName<SfRadioButton>("HideAndroidNavigationBar").IsChecked = true);
            // The chosen radio button's name is stored under that key and hides the bar at once.
            Assert.Equal("HideAndroidNavigationBar", Preferences.Get("AndroidNavigationBarRadioGroup", ""));
            Assert.False(NavigationBarShown(app.Launcher.Activity));

            void Entry(string text, Type page)
            {
                // Each entry is a Frame whose content is a Label, and tapping it opens the entry's
                // page.
                app.Run(() => Ui.Tap(Ui.Find<Frame>(settings, f => ((Label)f.Content).Text == text)));
                app.WaitUntil(() => app.Launcher.ShownPage?.GetType() == page);
            }

            Entry("Licenses", typeof(SettingsLicensesPage));
            // The page's first button leads back to settings.
            app.Run(() => Ui.Click(Ui.Find<Button>((Page)app.Launcher.ShownPage)));
            app.WaitUntil(() => app.Launcher.ShownPage == settings);
            Entry("Privacy Policy", typeof(PrivacyPolicy));
            // WebView is registered to the app's own renderer.
            Assert.Equal(typeof(TransparentWebViewRenderer), Registrar.Registered.GetHandlerType(typeof(WebView)));
            app.Run(() => Ui.Click(Ui.Find<Button>((Page)app.Launcher.ShownPage)));
            app.WaitUntil(() => app.Launcher.ShownPage == settings);
            Entry("Help", typeof(HelpPage));
            app.Run(() => Shell.Current.GoToAsync(".."));
            app.WaitUntil(() => app.Launcher.ShownPage == settings);
            app.Run(() => Ui.Tap(Ui.Find<Frame>(settings, f => ((Label)f.Content).Text == "Website")));
            // Opened records each URI handed to the browser.
            app.WaitUntil(() => Launcher.Opened.LastOrDefault()?.ToString() == "https://app-vendor.example/archerytimers");

            // The hidden navigation bar is hidden again at the next start.
            using var again = Restart();
            Assert.False(NavigationBarShown(again.Launcher.Activity));
        }

        [Fact]
        public void AgreeingToMobileIdentifiersTurnsAdsOnWithTheTestBannerAndItsFailedLoadShowsTheHouseAd()
        {
            var list = app.OpenTimerList();
            app.Run(() => Shell.Current.GoToAsync($"{nameof(DisplayTimerPage)}?{nameof(DisplayTimerViewModel.Id)}={list.MyTimers[0].Id}"));
            var prompt = Shown<MobileIdentifiersPrompt>();
            var display = app.Run(() => (DisplayTimerPage)Shell.Current.CurrentPage);
            // Before any agreement, the ad row is held at a near-zero height.
            Assert.Equal(0.0001, app.Run(() => display.FindByName<RowDefinition>("AdRowDefinition").Height.Value));
            // The prompt's first button agrees. It closes the prompt, turns ads on and records the
            // time.
            app.Run(() => Ui.Click(Ui.Find<Button>(prompt)));
            Assert.Empty(Popup.Shown);
            Assert.True(Preferences.Get("ShowAds", false));
            var agreed = Preferences.Get("ShowAdsAgreeDate", DateTime.MinValue);
            Assert.True(DateTime.Now - agreed < TimeSpan.FromMinutes(1));

            // The next page built shows the banner with the test unit; no ad loads, so the house ad shows.
            app.Run(() => Shell.Current.GoToAsync(".."));
            app.Run(() => Shell.Current.GoToAsync($"{nameof(DisplayTimerPage)}?{nameof(DisplayTimerViewModel.Id)}={list.MyTimers[0].Id}"));
            app.WaitUntil(() => Shell.Current.CurrentPage is DisplayTimerPage page && page != display);
            var withAds = app.Run(() => (DisplayTimerPage)Shell.Current.CurrentPage);
            var banner = app.Run(() => Ui.Find<MTAdView>(withAds));
            // The banner uses the test ad unit because production ads are not set.
            Assert.Equal("ca-app-pub-3940256099942544/6300978111", app.Run(() => banner.AdsId));
            Assert.Equal("Advertisement", app.Run(() => Ui.Find<Label>(withAds.FindByName<StackLayout>("AdMobStackLayout")).Text));
            // No ad loads, so the banner hides and the house ad shows in its place.
            app.WaitUntil(() => withAds.FindByName<StackLayout>("NotAdMobTop").IsVisible && !banner.IsVisible);
            Assert.Empty(Popup.Shown);

            app.Run(() => Ui.Tap(Ui.Find<Frame>(withAds.FindByName<StackLayout>("NotAdMobTop"))));
            Assert.Equal("listing:YOUR_ANDROID_PACKAGE_NAME", ((StoreReviewStandIn)CrossStoreReview.Current).Requests.Last());

            app.Run(() => Shell.Current.GoToAsync(".."));
            app.Run(() => Shell.Current.GoToAsync(nameof(SettingsPage)));
            // The label shows the agree date in DateTime's default format for the current culture.
            Assert.Equal($"Agreed: {agreed}", app.Run(() => Shown<SettingsPage>().FindByName<Label>("MobileIdentifiersAgreeDate").Text));
        }

        [Fact]
        public void TheListTakesTheProductionBannerWhenThatIsSetAndTheHouseAdOpensTheStore()
        {
            app.OpenTimerList();
            // Set before the restart, because the list page reads them when it is built at start.
            Preferences.Set("ShowAds", true);
            Preferences.Set("ShowProductionAds", true);
            using var again = Restart();
            var list = again.RootPage<TimersPage>();
            var banner = again.Run(() => Ui.Find<MTAdView>(list));
            Assert.Equal("ca-app-pub-0000000000000000/ANDROID_AD_UNIT_ID", again.Run(() => banner.AdsId));
            // The house ad is the first Frame with a tap recognizer; its parent is the container
            // that shows or hides it.
            var houseAd = again.Run(() => Ui.Find<Frame>(list, f => f.GestureRecognizers.Count > 0));
            again.WaitUntil(() => !banner.IsVisible && ((View)houseAd.Parent).IsVisible);
            again.Run(() => Ui.Tap(houseAd));
            Assert.Equal("listing:YOUR_ANDROID_PACKAGE_ID", ((StoreReviewStandIn)CrossStoreReview.Current).Requests.Last());
        }

        [Fact]
        public void TheIdentifiersPromptLinkOpensThePrivacyPolicy()
        {
            var list = app.OpenTimerList();
            app.Run(() => Shell.Current.GoToAsync($"{nameof(DisplayTimerPage)}?{nameof(DisplayTimerViewModel.Id)}={list.MyTimers[0].Id}"));
            var prompt = Shown<MobileIdentifiersPrompt>();
            // The link opens the privacy policy on top of the prompt without agreeing.
            app.Run(() => Ui.Tap(Ui.Find<Label>(prompt, l => l.Text == "Privacy Policy")));
            Shown<PrivacyPolicy>();
            System.Threading.Thread.Sleep(500);
            Assert.IsType<PrivacyPolicy>(app.Launcher.ShownPage);
            // Following the link leaves ads off.
            Assert.False(Preferences.Get("ShowAds", false));
        }

        [Fact]
        public void HelpAndFeedbackHandAPlainTextMailToTheComposerOrOpenTheContactPage()
        {
            app.OpenTimerList();
            app.Run(() => Shell.Current.GoToAsync(nameof(HelpPage)));
            var help = Shown<HelpPage>();
            // The count is taken first, because Email.Composed is shared by every test.
            var sent = Email.Composed.Count;
            app.Run(() => Ui.Click(Ui.Find<Button>(help, b => b.Text == (string)Application.Current.Resources["Envelope"])));
            app.WaitUntil(() => Email.Composed.Count == sent + 1);
            var mail = Email.Composed.Last();
            Assert.Equal(("support@help-desk.example", "ArcheryTimers Support", EmailBodyFormat.PlainText), (mail.To.Single(), mail.Subject, mail.BodyFormat));
            Assert.Contains("App Version: 1.0.0", mail.Body);
            Assert.Contains($"Device Name: {Xamarin.Essentials.DeviceInfo.Model}", mail.Body);

            app.Run(() => Shell.Current.GoToAsync(".."));
            app.Run(() => Shell.Current.GoToAsync(nameof(SendFeedbackPage)));
            var feedback = Shown<SendFeedbackPage>();
            app.Run(() => feedback.FindByName<Editor>("MessageEntry").Text = "Nice timers");
            // With composing unsupported, feedback opens the contact page instead. The flag is
            // static, so finally restores it for later tests.
            Email.IsComposeSupported = false;
            try
            {
                app.Run(() => Ui.Click(Ui.Find<Button>(feedback, b => b.Text == (string)Application.Current.Resources["Envelope"])));
                app.WaitUntil(() => Launcher.Opened.LastOrDefault()?.ToString() == "https://support.example/contact-us");
            }
            finally
            {
                Email.IsComposeSupported = true;
            }

            // With the composer back, the feedback mail carries the typed message as its body.
            app.Run(() => Ui.Click(Ui.Find<Button>(feedback, b => b.Text == (string)Application.Current.Resources["Envelope"])));
            app.WaitUntil(() => Email.Composed.Count == sent + 2);
            Assert.Equal(("feedback@contact.example", "ArcheryTimers Feedback", "Nice timers"), (Email.Composed.Last().To.Single(), Email.Composed.Last().Subject, Email.Composed.Last().Body));
        }
    }
}
