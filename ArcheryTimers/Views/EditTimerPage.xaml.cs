/*
 * Hosts the editor for one timer, with an EditTimerViewModel as binding context and list templates
 * for the timer header, its sets and each set's footer. When the ShowAds preference is on, the
 * constructor also builds a banner ad. OnAppearing and OnDisappearing are a pair: appearing
 * subscribes the ad events once, and disappearing saves unsaved edits and unsubscribes. The ad
 * events switch between the ad view and the NotAdMobTop fallback. Button handlers open popups or
 * run view-model commands for deleting, renaming repeat groups, and saving then playing.
 */
using System;
using ArcheryTimers.Code;
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using MarcTron.Plugin.Controls;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using ReactiveUI;
using Application = Xamarin.Forms.Application;
using ContentPage = Xamarin.Forms.ContentPage;
using Label = Xamarin.Forms.Label;

namespace ArcheryTimers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTimerPage : ContentPage
    {
        private EditTimerViewModel editTimerViewModel;

        /// <summary>
        /// Starts true so the first appearance subscribes the ad events, and is reset by
        /// DisableEvents so a later appearance subscribes them again.
        /// </summary>
        private Boolean _shouldSetEvents;
        private Boolean _showAds;

        private MTAdView AdMobTop;

        public EditTimerPage()
        {
            _shouldSetEvents = true;
                
            InitializeComponent();

            // The field and BindingContext share one view model, so the handlers below act on the
            // same MyTimer that the bindings show.
            BindingContext = editTimerViewModel = new EditTimerViewModel();

            // Each set row is built by CreateSetView.
            TimerGroupEntrySetList.ItemTemplate = new DataTemplate(CreateSetView);
            // The timer's own fields head the list, and each set ends with its Set End line.
            TimersCollectionView.HeaderTemplate = new DataTemplate(new TimerHeaderTemplate { root = this }.LoadDataTemplate);
            TimersCollectionView.GroupFooterTemplate = new DataTemplate(new SetFooterTemplate().LoadDataTemplate);
            
            PropertyChanged += ContentPageBase_PropertyChanged;

            // The ad preferences are read once here, so changing them has no effect until a new
            // page is built.
            _showAds = Preferences.Get("ShowAds", false);
                
            if (_showAds)
            {
                Label label = new Label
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

                // The caption is inserted at index 0 so it sits above the ad view added next.
                AdMobStackLayout.Children.Insert(0, label);
                
                AdMobTop = new MTAdView()
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HeightRequest = 100,
                    Margin = new Thickness(0),
                    IsVisible = true
                };
                
                AdMobStackLayout.Children.Add(AdMobTop);

                // ShowProductionAds picks which pair of unit IDs is used, and the device platform
                // picks the one within that pair.
                if (Preferences.Get("ShowProductionAds", false))
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        AdMobTop.AdsId = "YOUR_ANDROID_AD_UNIT_ID";
                    }
                    else
                    {
                        AdMobTop.AdsId = "YOUR_IOS_AD_UNIT_ID";
                    }   
                }
                else
                {
                    if (DeviceInfo.Platform == DevicePlatform.Android)
                    {
                        AdMobTop.AdsId = "ca-app-pub-3940256099942544/6300978111";
                    }
                    else
                    {
                        AdMobTop.AdsId = "ca-app-pub-3940256099942544/2934735716";
                    }   
                }
            }

            Analytics.TrackEvent("EditTimerPage");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            // The status bar is set on every appearance, because other pages can change it.
            DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar("#FF005a00", false);
            CheckLabels();

            if (_showAds)
            {
                // When ads are on, visibility is left to the ad events. When they are off, the
                // fallback is hidden and the ad row is shrunk to an almost zero absolute height.
                SetEvents();
            }
            else
            {
                NotAdMobTop.IsVisible = false;
                AdRowDefinition.Height = new GridLength(0.0001, GridUnitType.Absolute);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Leaving the page saves the timer when it is not yet saved, so an edit survives back
            // navigation without a tap on save.
            if (editTimerViewModel.IsSaved == false)
            {
                editTimerViewModel.SaveCommand.Execute(null);
            }

            if (_showAds)
            {
                DisableEvents();
            }
        }

        private void ContentPageBase_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the iOS safe-area change is handled. With a bottom inset of 34, the
            // SafeAreaInsets application resource becomes (0, 0, 0, -34).
            if (e.PropertyName == "SafeAreaInsets")
            {
                Thickness safeAreaInsets = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
                Application.Current.Resources["SafeAreaInsets"] =
                    new Thickness(0, 0, 0, -safeAreaInsets.Bottom);
            }
        }

        private void MyTimerPaintBrushButton_OnClicked(object sender, EventArgs e)
        {
            if (editTimerViewModel.MyTimer != null)
            {
                // The timer is copied into a local first, since a property cannot be passed by
                // ref.
                MyTimer myTimer = editTimerViewModel.MyTimer;
                Navigation?.ShowPopup(new EditTimerPagePaintbrushPopup(ref myTimer));
            }
        }
        
        private void MyTimerStepDetails_OnClicked(object sender, EventArgs e)
        {
            if (editTimerViewModel.MyTimer != null)
            {
                // The step comes from the tapped button's CommandParameter. It is null when the
                // sender is not a Button or the parameter is not a MyTimerStep.
                MyTimerStep myTimerStep = (sender as Button)?.CommandParameter as MyTimerStep;
                
                Navigation?.ShowPopup(new EditTimerPagePaintbrushPopup(ref myTimerStep));
            }
        }

        private void SetEvents()
        {
            // The guard stops a second appearance from adding the handlers twice, which would run
            // each handler twice per event.
            if (_shouldSetEvents)
            {
                _shouldSetEvents = false;
                AdMobTop.AdsFailedToLoad += AdMobTopOnAdsFailedToLoad;
                AdMobTop.AdsLoaded += AdMobTopOnAdsLoaded;
            }
        }

        private void DisableEvents()
        {
            // Unsubscribing a handler that was never added does nothing, so this also runs cleanly
            // after an appearance that added nothing.
            _shouldSetEvents = true;
            AdMobTop.AdsFailedToLoad -= AdMobTopOnAdsFailedToLoad;
            AdMobTop.AdsLoaded -= AdMobTopOnAdsLoaded;
        }

        private void AdMobTopOnAdsLoaded(object sender, EventArgs e)
        {
            // A successful load shows the ad and hides the fallback, and a failed load does the
            // reverse.
            AdMobTop.IsVisible = true;
            NotAdMobTop.IsVisible = false;
        }

        private void AdMobTopOnAdsFailedToLoad(object sender, EventArgs e)
        {
            AdMobTop.IsVisible = false;
            NotAdMobTop.IsVisible = true;
        }
        
        private void SfNumericTextBox_OnValueChanged(object sender, Syncfusion.SfNumericTextBox.XForms.ValueEventArgs e)
        {
            
        }

        private async void DeleteTimer_OnClicked(object sender, EventArgs e)
        {
            MyTimer myTimer = this.editTimerViewModel.MyTimer;

            object result = await Navigation.ShowPopupAsync(new ConfirmDeletionPopup(myTimer.Name));
            
            // The timer is deleted only when the popup returns true. A null or false result leaves
            // it in place.
            if (result != null && ((bool)result) == true)
            {
                this.editTimerViewModel.DeleteMyTimerCommand.Execute(myTimer);
            }
        }

        private async void EditRepeatGroupLabel(object sender, EventArgs e)
        {
            // The Repeat button sits in its group's header, so its binding context is that group.
            if ((sender as BindableObject)?.BindingContext is MyTimerGroup myTimerGroup)
            {
                string setName = await DisplayPromptAsync("Repeat Group", "Name", initialValue: myTimerGroup.SetName);
                if (setName != null)
                {
                    // DisplayPromptAsync gives null on cancel, so the name is left unchanged. An
                    // empty string is still stored.
                    myTimerGroup.SetName = setName;
                }
            }
        }

        private sealed partial class TimerHeaderTemplate
        {
            internal EditTimerPage root;
        }

        private void SaveAndPlayButton_OnClicked(object sender, EventArgs e)
        {
            MyTimer myTimer = this.editTimerViewModel.MyTimer;
            
            // The current timer is passed as the command parameter, and the command does the
            // saving and starting.
            this.editTimerViewModel.SaveAndPlayCommand.Execute(myTimer);
        }
    }
}
