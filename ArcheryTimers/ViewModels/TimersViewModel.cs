using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using ArcheryTimers.Views;
using ArcheryTimers.Models;
using Plugin.StoreReview;
using Xamarin.Essentials;
using ReactiveUI.Fody.Helpers;

namespace ArcheryTimers.ViewModels
{
    public class TimersViewModel : BaseViewModel
    {
        public bool _isDataChange;  // Reload after save
        bool _isLogConsentShown;  // Show Consent once
        bool IsReviewCount;  // Signal Click MyTimer to let prompt deterime to ask for a rating

        bool _clicked;  // Address multi-click 

        [Reactive] public MyTimer SelectedMyTimer { get; set; }

        public ObservableCollection<MyTimer> MyTimers { get; set; }

        public Command LoadMyTimersCommand { get; }
        public Command AddTimerCommand { get; }
        public Command<MyTimer> DeleteMyTimerCommand { get; }
        public Command<MyTimer> EditMyTimerCommand { get; }
        public Command<MyTimer> MyTimerTapped { get; }

        public Command AdTapped { get; }

        public TimersViewModel()
        {
            Title = "MyTimer";
            MyTimers = new ObservableCollection<MyTimer>();
            // This is not awaited, so the first load runs in the background and fills MyTimers
            // after the constructor returns.
            ExecuteLoadMyTimersCommand();
            LoadMyTimersCommand = new Command(async () => await ExecuteLoadMyTimersCommand());

            EditMyTimerCommand = new Command<MyTimer>(OnEditMyTimer);
            MyTimerTapped = new Command<MyTimer>(OnItemSelected);
            DeleteMyTimerCommand = new Command<MyTimer>(OnDeleteMyTimer);
            AddTimerCommand = new Command(OnAddTimer);
            AdTapped = new Command(OnAdTapped);
        }

        private void OnAdTapped()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    CrossStoreReview.Current.OpenStoreListing("YOUR_APPSTORE_APP_ID");
                    break;
                case Device.Android:
                    CrossStoreReview.Current.OpenStoreListing("YOUR_ANDROID_PACKAGE_ID");
                    break;
            }
            Analytics.TrackEvent("Ad Tapped");
        }

        async Task ExecuteLoadMyTimersCommand()
        {
            IsBusy = true;

            try
            {
                // If the fetch throws, Clear is never reached and the previous list stays as it
                // was.
                var timers = await DataStore.GetTimersAsync(true);
                MyTimers.Clear();
                foreach (var timer in timers)
                {
                    // Inserting at index 0 reverses the store order. A, B, C from the store is
                    // listed as C, B, A.
                    MyTimers.Insert(0, timer);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Handles the on appearing event for the page and ensures a single item is selected.
        /// </summary>
        public async void OnAppearing()
        {
            // Do this when the users navigate away from this page after deleting an item,
            // otherwise the selection will persist between page navigations, then no events are
            // fired next time and the page breaks.
            SelectedMyTimer = null;

            // Edit or Add Sessions will set to true
            if (_isDataChange)
            {
                // Only Add, Edit and timer taps set the flag, so returning from other pages skips
                // the reload.
                await ExecuteLoadMyTimersCommand();
                _isDataChange = false;
            }

            // If not shown, launch this new screen and ask to consent to show statistics like App Usage, etc.
            // This should only happen once after the App Update.
            await RequestLogConsent();

            await RequestReview();
        }

        /// <summary>
        /// This runs only after a timer tap sets IsReviewCount, and it clears the flag, so each tap
        /// counts once.
        /// </summary>
        private async Task RequestReview()
        {
            // Aks for User Rating after 5 runs but not the first day installed
            // Only when clicking on MyTimer, not accessories such as Settings, Help, etc.
            if (IsReviewCount)
            {
                int cnt = StoreReviewSettings.Usage;
                // A zero count marks first use, so the seven-day wait below starts now.
                // Preferences.Get also falls back to now, which keeps the gap under seven days
                // when nothing is stored.
                if (cnt == 0)
                {
                    Preferences.Set("LastStoreReviewDate", DateTime.Now);
                }
                var lastReviewDate = Preferences.Get("LastStoreReviewDate", DateTime.Now);
                int cnt1 = cnt + 1;
                // The prompt is possible from the sixth counted tap onward (cnt1 = 6).
                if (cnt1 > 5)
                {
                    // Only do this every six months
                    if ((DateTime.Now - lastReviewDate).TotalDays > 7)
                    {
                        // After a prompt the stored date moves six months ahead, so the gap stays
                        // negative until then. The next prompt also needs seven more days: a
                        // prompt on day 0 allows the next one around day 190.
                        CrossStoreReview.Current.RequestReview(false);
                        Analytics.TrackEvent("TimersVM: RequestReview");

                        // Move Usage Review suggestions out 6 months
                        Preferences.Set("LastStoreReviewDate", DateTime.Now.AddMonths(6));
                    }
                }
                // The count grows on every counted tap, whether or not a prompt was shown.
                StoreReviewSettings.Usage = cnt1;
                IsReviewCount = false;
            }
        }

        async void OnAddTimer(object obj)
        {
            IsBusy = true;
            _isDataChange = true;
            // Id 0 sends EditTimerViewModel down its new-timer branch. GoToAsync finishes once the
            // edit page is shown, so the reload below runs before any save. The reload on return
            // comes from _isDataChange in OnAppearing.
            await Shell.Current.GoToAsync($"{nameof(EditTimerPage)}?{nameof(EditTimerViewModel.Id)}={0}");
            Analytics.TrackEvent("TimersVM: Add Timer Tapped");
            IsBusy = false;
            await ExecuteLoadMyTimersCommand();
            IsBusy = true;
            IsBusy = false;
        }

        private async void OnEditMyTimer(MyTimer myTimer)
        {
            IsBusy = true;
            if (myTimer == null)
            {
                IsBusy = false;
                return;
            }
            _isDataChange = true;
            // The edit page's ItemId setter loads this Id from the store. As with Add, the reload
            // below runs while the edit page is still open.
            await Shell.Current.GoToAsync($"{nameof(EditTimerPage)}?{nameof(EditTimerViewModel.Id)}={myTimer.Id}");
            Analytics.TrackEvent("TimersVM: Edit Timer Tapped");
            IsBusy = false;
            await ExecuteLoadMyTimersCommand();
            IsBusy = true;
            IsBusy = false;
        }

        /// <summary>
        /// Used to run the timer from the Timer List
        /// </summary>
        /// <param name="myTimer"></param>
        async void OnItemSelected(MyTimer myTimer)
        {
            // _clicked drops taps that arrive while the previous tap's navigation is still being
            // awaited.
            IsBusy = true;

            // multi-click workaround
            if (_clicked) return;

            _clicked = true;
            // Make sure the session is NOT null
            if (myTimer == null)
            {
                _clicked = false;
                IsBusy = false;
                return;
            }
            // This makes the next OnAppearing count this tap toward the review prompt.
            IsReviewCount = true;
            _isDataChange = true;
            await Shell.Current.GoToAsync($"{nameof(DisplayTimerPage)}?{nameof(DisplayTimerViewModel.Id)}={myTimer.Id}");
            Analytics.TrackEvent("TimersVM: Display Timer Tapped");

            _clicked = false;
            IsBusy = false;
        }

        private async void OnDeleteMyTimer(MyTimer myTimer)
        {
            if (myTimer == null)
            {
                return;
            }
            try
            {
                Analytics.TrackEvent("TimersVM: Delete Timer Tapped");
                await DataStore.DeleteTimerAsync(myTimer.Id);
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
            // Delete failures are swallowed, and the list is reloaded from the store either way. A
            // failed delete therefore shows the timer again.
            await ExecuteLoadMyTimersCommand();
            IsBusy = true;
            IsBusy = false;
        }

        /// <summary>
        /// Shows on First Run of this App Version.  This will be every time a new version 
        /// is placed on the AppStore/Playstore with a new version number.
        /// </summary>
        /// <returns></returns>
        private async Task RequestLogConsent()
        {
            // This is not awaited. The consent check is queued on the main thread and the method
            // returns at once, so RequestReview may run first.
            Device.BeginInvokeOnMainThread(async () =>
            {  // Needs to be thread safe

                // Only ask Log Consent if new install or upgrade by VersionTracker
                if (!await Analytics.IsEnabledAsync()
                    && VersionTracking.IsFirstLaunchForCurrentVersion
                    && !_isLogConsentShown)
                {
                    // Consent is asked only while analytics is off, on the first launch of this
                    // version, and once per view model instance.
                    await Shell.Current.GoToAsync($"SettingsRequestLogConsent");
                    _isLogConsentShown = true;
                }
                // Factored this variable out of App.xaml.cs because Running in background
                // with Shiny.Job can call OnStart/OnResume several times
                // and prevents App from running due to the prompt for this.

                // Ask for User Rating after 5 runs but not the first day installed
                // Now moved under OnAppearing above

            });

        }
    }

}
