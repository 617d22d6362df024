/*
 * Shows the list of timers and manages an optional banner area above it. The constructor binds a
 * TimersViewModel and builds the banner area once if the "ShowAds" preference is on. OnAppearing
 * rereads that preference every time: it sizes or collapses the grid row, builds the banner late
 * if needed, and attaches the ad load handlers, which OnDisappearing detaches again. OnAppearing
 * also consumes GlobalVars.ShellRedirectToEdit, opening the edit page for that id. Swipe and
 * button handlers open popups and pass results on to view model commands.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ArcheryTimers.Code;
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;
using MarcTron.Plugin.Controls;
using Microsoft.AppCenter.Crashes;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Page = Xamarin.Forms.Page;

namespace ArcheryTimers.Views
{
    public partial class TimersPage : ContentPage
    {
        private readonly TimersViewModel _viewModel;

        /// <summary>
        /// True while the ad handlers are detached. SetEvents sets it false so repeated appearances
        /// subscribe only once, and DisableEvents sets it back to true.
        /// </summary>
        private bool _shouldSetEvents = true;
        private bool _showAds;
        private MTAdView AdMobTop;
        private Label _advertisement;
        /// <summary>
        /// Captured when the banner area is built. When true, no MTAdView is created and AdMobTop
        /// stays null, so the ad handler code is gated on this flag being false.
        /// </summary>
        private bool _appFirstLaunchForCurrentVersion;

        public TimersPage()
        {
            InitializeComponent();
            // -1 means no redirect is pending; OnAppearing navigates only for values above -1.
            GlobalVars.ShellRedirectToEdit = -1;

            BindingContext = _viewModel = new TimersViewModel();
            PropertyChanged += ContentPageBase_PropertyChanged;
            _showAds = Preferences.Get("ShowAds", false);
            InitAds();
        }

        /// <summary>
        /// Builds the banner area and does nothing when _showAds is false. It inserts the label at
        /// index 0, then either shows the NotAdMobTop fallback on the first launch of this version,
        /// or adds an MTAdView whose unit id depends on "ShowProductionAds" and the platform.
        /// </summary>
        private void InitAds()
        {
            if (_showAds)
            {
                _appFirstLaunchForCurrentVersion = VersionTracking.IsFirstLaunchForCurrentVersion;
                _advertisement = new Label
                {
                    Text = "Advertisement",
                    BackgroundColor = Color.Gainsboro,
                    TextColor = Color.Black,
                    Padding = 0,
                    Margin = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Start
                };
                AdMobStackLayout.Children.Insert(0, _advertisement);
                // Returning here leaves AdMobTop null. With GridUnitType.Auto the 0.0001 value is
                // ignored and the row fits its content.
                if (_appFirstLaunchForCurrentVersion)
                {
                    NotAdMobTop.IsVisible = true;
                    AdRowDefinition.Height = new GridLength(0.0001, GridUnitType.Auto);
                    return;
                }

                AdMobTop = new MTAdView
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HeightRequest = 100,
                    Margin = new Thickness(0),
                    IsVisible = true
                };
                AdMobStackLayout.Children.Add(AdMobTop);
                // Any platform other than Android gets the second id, in both this branch and the
                // one below.
                if (Preferences.Get("ShowProductionAds", false))
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        AdMobTop.AdsId = "ca-app-pub-0000000000000000/ANDROID_AD_UNIT_ID";
                        return;
                    }

                    AdMobTop.AdsId = "ca-app-pub-0000000000000000/IOS_AD_UNIT_ID";
                    return;
                }

                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    AdMobTop.AdsId = "ca-app-pub-3940256099942544/6300978111";
                    return;
                }

                AdMobTop.AdsId = "ca-app-pub-3940256099942544/2934735716";
            }
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // https://github.com/xamarin/Xamarin.Forms/issues/12005
            await Task.Yield();
            DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar("#FF005a00", false);


            _viewModel.OnAppearing();

            // Rereading lets a changed preference take effect without rebuilding the page;
            // OnDisappearing relies on this same value.
            _showAds = Preferences.Get("ShowAds", false);

            if (_showAds)
            {
                // The row may have been collapsed on an appearance while ads were off.
                AdRowDefinition.Height = GridLength.Auto;

                // If the page was built while ads were off, nothing exists yet, so the first
                // appearance with ads on builds it here.
                if (_advertisement == null)
                {
                    InitAds();
                }

                // Handlers are attached only when an MTAdView was created, since AdMobTop is null
                // on first launch.
                if (!_appFirstLaunchForCurrentVersion)
                {
                    SetEvents();
                }
            }
            else
            {
                NotAdMobTop.IsVisible = false;
                // A near-zero absolute height collapses the row even though the banner children
                // stay in the layout.
                AdRowDefinition.Height = new GridLength(0.0001, GridUnitType.Absolute);
            }

            var redirectToEdit = GlobalVars.ShellRedirectToEdit;
            if (redirectToEdit > -1)
            {
                // For example, a value of 3 navigates to "EditTimerPage?Id=3". The reset happens
                // after the navigation completes, so the redirect fires once.
                await Shell.Current.GoToAsync($"{nameof(EditTimerPage)}?{nameof(EditTimerPage.Id)}={redirectToEdit}");
                GlobalVars.ShellRedirectToEdit = -1;
            }
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Mirrors the OnAppearing condition so handlers are removed only when they could have
            // been attached.
            if (_showAds && !_appFirstLaunchForCurrentVersion)
            {
                DisableEvents();
            }
            IsBusy = false;
        }

        private void ContentPageBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SafeAreaInsets")
            {
                var safeAreaInsets = On<iOS>().SafeAreaInsets();
                // Stores the negated bottom inset in an app-wide resource; for example, an inset
                // of 34 gives Thickness(0,0,0,-34).
                Application.Current.Resources["SafeAreaInsets"] = new Thickness(0, 0, 0, -safeAreaInsets.Bottom);
            }
        }

        private void ItemsListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var myTimer = e.CurrentSelection.FirstOrDefault() as MyTimer;
            _viewModel.MyTimerTapped.Execute(myTimer);
            // Clearing the selection lets the same timer be tapped again.
            ItemsListView.SelectedItem = null;
        }

        private void SetEvents()
        {
            if (_shouldSetEvents)
            {
                _shouldSetEvents = false;
                AdMobTop.AdsFailedToLoad += AdMobTopOnAdsFailedToLoad;
                AdMobTop.AdsLoaded += AdMobTopOnAdsLoaded;
            }
        }

        private void DisableEvents()
        {
            _shouldSetEvents = true;
            AdMobTop.AdsFailedToLoad -= AdMobTopOnAdsFailedToLoad;
            AdMobTop.AdsLoaded -= AdMobTopOnAdsLoaded;
        }

        private void AdMobTopOnAdsLoaded(object sender, EventArgs e)
        {
            // Swaps the fallback for the banner once an ad arrives.
            AdMobTop.IsVisible = true;
            NotAdMobTop.IsVisible = false;
        }

        private void AdMobTopOnAdsFailedToLoad(object sender, EventArgs e)
        {
            // Hides the failed banner and shows the fallback in its place.
            AdMobTop.IsVisible = false;
            NotAdMobTop.IsVisible = true;
        }

        private async void NewTimerPopupButton_OnClicked(object sender, EventArgs e)
        {
            if (Navigation != null)
            {
                _viewModel._isDataChange = true;
                await Navigation.ShowPopupAsync(new TimersPagePopup());
            }
        }

        private async void DeleteTimer_OnClicked(object sender, EventArgs e)
        {
            var swipeItem = sender as SwipeItem;
            if (swipeItem != null)
            {
                var timer = swipeItem.CommandParameter as MyTimer;
                var result = await Navigation.ShowPopupAsync(new ConfirmDeletionPopup(timer.Name));
                // The popup result is a boxed object. A dismissal with no result is null and
                // counts as "no", so only true deletes.
                if (result != null && (bool)result)
                {
                    _viewModel.DeleteMyTimerCommand.Execute(timer);
                }
            }
        }

        private async void InfoTimer_OnClicked(object sender, EventArgs e)
        {
            if (sender is SwipeItem swipeItem)
            {
                _viewModel._isDataChange = true;
                // The timer to show comes from the swipe item's CommandParameter.
                var timer = swipeItem.CommandParameter as MyTimer;
                await Navigation.ShowPopupAsync(new TimersPageInfoPopup(timer));
            }
        }
    }
}
