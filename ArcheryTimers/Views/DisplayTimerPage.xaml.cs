/*
 * Code-behind for the timer display page: it makes a DisplayTimerViewModel its binding context and
 * mirrors the view model's state into the page through ReactiveUI subscriptions set up in the
 * constructor. Those subscriptions switch the play and pause buttons, keep the page's lock flag in
 * step, hand the carousel objects to the view model and colour the status bar. When the "ShowAds"
 * preference is on, an ad banner is built at construction; OnAppearing and OnDisappearing attach
 * and detach its load handlers, guarded by _shouldSetEvents. The two lifecycle overrides also each
 * call ToggleScreenLock once, so the calls come in pairs.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ArcheryTimers.Code;
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;
using MarcTron.Plugin.Controls;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Plugin.SimpleAudioPlayer;
using ReactiveUI;
using Syncfusion.SfGauge.XForms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayTimerPage : ContentPage
    {
        /// <summary>
        /// Assigned once in the constructor and used as the BindingContext; the lifecycle methods
        /// still check it for null before use.
        /// </summary>
        public DisplayTimerViewModel displayTimerViewModel;

        /// <summary>
        /// True after the countdown label's text has become PAUSE or FINISH and the layout was
        /// forced; cleared once ordinary text returns.
        /// </summary>
        bool _isForced;
        /// <summary>
        /// Starts true so the first SetEvents attaches the ad handlers; SetEvents clears it and
        /// DisableEvents sets it again, which stops repeated appearances from attaching the
        /// handlers twice.
        /// </summary>
        bool _shouldSetEvents;
        /// <summary>
        /// Read once from the "ShowAds" preference, default false; a later change to the preference
        /// does not affect a page that already exists.
        /// </summary>
        bool _showAds;

        /// <summary>
        /// Created only when _showAds is true, so every use of it sits behind that check.
        /// </summary>
        MTAdView AdMobTop;

        /// <summary>
        /// Follows the view model's lock.
        /// </summary>
        public bool IsLocked { get; set; }

        #region Constructor

        public DisplayTimerPage()
        {
            _shouldSetEvents = true;

            // InitializeComponent must run before any named XAML element, such as
            // DisplayTimersCollectionView, is touched.
            InitializeComponent();
            BindingContext = displayTimerViewModel = new DisplayTimerViewModel();
            DisplayTimersCollectionView.ItemTemplate = new DataTemplate(new TimerStepTemplate(this).LoadDataTemplate);

            // Listens to the page's own property changes so that updates to SafeAreaInsets can be
            // caught.
            PropertyChanged += ContentPageBase_PropertyChanged;

            _showAds = Preferences.Get("ShowAds", false);

            if (_showAds)
            {
                Label timersAboveAdsLabel = new Label()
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
                    VerticalOptions = LayoutOptions.Start,
                };

                // Inserted at index 0 so the caption sits above the ad view, which is appended
                // afterwards with Add.
                AdMobStackLayout.Children.Insert(0, timersAboveAdsLabel);

                AdMobTop = new MTAdView
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HeightRequest = 100,
                    Margin = new Thickness(0),
                    IsVisible = true,
                    BackgroundColor = Color.Black
                };

                AdMobStackLayout.Children.Add(AdMobTop);

                // The ad unit ID depends on two things: the "ShowProductionAds" preference
                // (default false) and the platform. Android takes one ID and every other platform
                // takes the other.
                if (Preferences.Get("ShowProductionAds", false))
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                        AdMobTop.AdsId = "YOUR_ANDROID_AD_UNIT_ID";
                    else
                    {
                        AdMobTop.AdsId = "YOUR_IOS_AD_UNIT_ID";
                    }
                }
                else
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                        AdMobTop.AdsId = "ca-app-pub-3940256099942544/6300978111";
                    else
                    {
                        AdMobTop.AdsId = "ca-app-pub-3940256099942544/2934735716";
                    }
                }
            }

            //If there is a timer to display then display it.
            // Null displays are filtered out so ScrollTo is only called with an actual item.
            displayTimerViewModel.ObservableForProperty(vm => vm.CurrentTimer)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => x.Value)
                .Where(v => v != null)
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Subscribe(JumpToLocationAsync);

            // ObservableForProperty skips the initial value by default, so the page's IsLocked
            // changes only when the view model's lock changes after subscription.
            displayTimerViewModel.ObservableForProperty(vm => vm.IsLocked)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => x.Value)
                .Subscribe(isLocked => IsLocked = isLocked)
                .DisposeWith(disposables);

            // For each non-null MyTimer, points CarouselBehavior at the collection view and gives
            // the view model references to both; nothing happens while CarouselBehavior is null.
            displayTimerViewModel.ObservableForProperty(vm => vm.MyTimer)
                .ObserveOn(RxApp.MainThreadScheduler)
                .SubscribeOn(RxApp.MainThreadScheduler)
                .Select(x => x.Value)
                .Where(x => x != null)
                .Subscribe(
                            x =>
                            {
                                if (CarouselBehavior != null)
                                {
                                    CarouselBehavior.Carousel = DisplayTimersCollectionView;
                                    if (displayTimerViewModel != null)
                                    {
                                        displayTimerViewModel.CarouselBehavior = CarouselBehavior;
                                        displayTimerViewModel.DisplayTimersCollectionView = DisplayTimersCollectionView;
                                    }
                                }

                            }
                                )
                .DisposeWith(disposables);

            // WhenAny also emits the current value on subscription, so the buttons start in the
            // right state; exactly one of Play and Pause is visible afterwards. Exceptions are
            // written to debug output and sent to Crashes.TrackError.
            displayTimerViewModel.WhenAny(vm => vm.IsPlayButtonVisible, x => x.Value)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async x =>
                {
                    try
                    {
                        if (PlayButton != null && PauseButton != null)
                        {
                            if (x)
                            {
                                PlayButton.IsVisible = true;
                                PauseButton.IsVisible = false;
                            }
                            else
                            {
                                PlayButton.IsVisible = false;
                                PauseButton.IsVisible = true;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        System.Diagnostics.Debug.WriteLine(exception);
                        Crashes.TrackError(exception);
                    }
                });

            // The status bar takes MyTimer.TimerColor, and its second argument is true only when
            // the text colour hex equals Color.Black.ToHex(). It reads
            // displayTimerViewModel.MyTimer again rather than the emitted value.
            displayTimerViewModel.WhenAny(vm => vm.MyTimer, x => x.Value)
                .Where(x => x != null)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(async x =>
                {
                    try
                    {
                        bool isBlack = false;
                        if (displayTimerViewModel.MyTimer.TimerTextColor == Color.Black.ToHex())
                        {
                            isBlack = true;
                        }

                        DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(
                            displayTimerViewModel.MyTimer.TimerColor, isBlack);
                    }
                    catch (Exception exception)
                    {
                        System.Diagnostics.Debug.WriteLine(exception);
                        Crashes.TrackError(exception);
                    }
                });
        }

        #endregion

        #region Form Events

        /// <summary>
        /// Each appearance toggles the screen lock once, and OnDisappearing toggles it back, so a
        /// full visit leaves the toggle as it was.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (displayTimerViewModel != null)
            {
                displayTimerViewModel.ToggleScreenLock();
            }

            if (_showAds)
            {
                SetEvents();
            }
            else
            {
                // With ads off, the ad row collapses to an almost zero absolute height instead of
                // being removed from the grid.
                AdRowDefinition.Height = new GridLength(.0001, GridUnitType.Absolute);
            }

            // Runs on every appearance while ads are off, so the popup can be shown more than
            // once.
            if (!_showAds)
            {
                this.Navigation.ShowPopup(new MobileIdentifiersPrompt());
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Puts the status bar back to one fixed colour on leaving, undoing the timer colour
            // set by the MyTimer subscription.
            DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar("#FF005a00", false);

            if (displayTimerViewModel != null)
            {
                displayTimerViewModel.ToggleScreenLock();
                // OnStop runs after the lock is toggled back.
                displayTimerViewModel.OnStop();
            }

            if (_showAds)
            {
                DisableEvents();
            }
        }

        #endregion

        #region General Methods

        /// <summary>
        /// Reacts only to SafeAreaInsets. It stores the bottom iOS inset negated in the app-wide
        /// "SafeAreaInsets" resource; for example, a bottom inset of 34 gives Thickness(0, 0, 0,
        /// -34).
        /// </summary>
        private void ContentPageBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SafeAreaInsets")
            {
                var safeInsets = this.On<iOS>().SafeAreaInsets();
                Application.Current.Resources["SafeAreaInsets"] = new Thickness(0, 0, 0, -safeInsets.Bottom);
            }
        }

        /// <summary>
        /// Only AutoLabel senders are handled. Layout is forced once when the text first becomes
        /// PAUSE or FINISH, and again, with the font reset to 200, when other text returns.
        /// _isForced keeps every other property change from forcing layout.
        /// </summary>
        void TimerStepCountdownDisplay_OnPropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is AutoLabel t))
            {
                return;
            }

            if (!_isForced && (t.Text == "PAUSE" || t.Text == "FINISH"))
            {
                AutoLabelStackLayout.ForceLayout();
                _isForced = true;
            }
            else if (_isForced && t.Text != "PAUSE" && t.Text != "FINISH")
            {
                t.FontSize = 200;
                AutoLabelStackLayout.ForceLayout();
                _isForced = false;
            }
        }

        /// <summary>
        /// Called from OnAppearing only when ads are on; the flag makes extra calls do nothing
        /// until DisableEvents runs.
        /// </summary>
        void SetEvents()
        {
            if (_shouldSetEvents)
            {
                _shouldSetEvents = false;
                AdMobTop.AdsFailedToLoad += AdMobTopOnAdsFailedToLoad;
                AdMobTop.AdsLoaded += AdMobTopOnAdsLoaded;
            }
        }

        /// <summary>
        /// Resets the flag before detaching so the next appearance subscribes again.
        /// </summary>
        void DisableEvents()
        {
            _shouldSetEvents = true;
            AdMobTop.AdsFailedToLoad -= AdMobTopOnAdsFailedToLoad;
            AdMobTop.AdsLoaded -= AdMobTopOnAdsLoaded;
        }

        /// <summary>
        /// A loaded ad shows the banner and hides the NotAdMobTop fallback.
        /// </summary>
        void AdMobTopOnAdsLoaded(object sender, EventArgs e)
        {
            AdMobTop.IsVisible = true;
            NotAdMobTop.IsVisible = false;
        }

        /// <summary>
        /// A failed load reverses the loaded case: the banner is hidden and the fallback shown.
        /// </summary>
        void AdMobTopOnAdsFailedToLoad(object sender, EventArgs e)
        {
            AdMobTop.IsVisible = false;
            NotAdMobTop.IsVisible = true;
        }


        /// <summary>
        /// Unlocks through the view model and saves false under "IsLocked". The IsLocked
        /// subscription then copies the change onto the page.
        /// </summary>
        void LockTwoButton_OnClicked(System.Object sender, System.EventArgs e)
        {

            displayTimerViewModel.IsLocked = false;
            Preferences.Set("IsLocked", false);
        }

        #endregion
    }
}
