/*
 * Backs the timer edit page. Shell navigation passes an Id query value into ItemId, which either
 * loads a stored timer or picks a new one, and exposes the timer's groups for binding. Save and
 * Save-and-play copy each group's first-step rep count back to the group, then add or update the
 * timer through DataStore. After that they navigate back or on to the display page. Both save
 * commands stay disabled until the timer has a non-blank name and at least one group, and their
 * enabled state is re-checked on property changes.
 */
using System;
using ArcheryTimers.Models;
using ArcheryTimers.Views;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Plugin.StoreReview;
using Xamarin.Forms;
using System.Collections.Generic;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Concurrency;
using Shiny;
using ReactiveUI;

namespace ArcheryTimers.ViewModels
{
    /// <summary>
    /// Shell sets ItemId from the query parameter named Id, so navigating with ?Id=5 calls the
    /// ItemId setter with 5.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(Id))]
    public class EditTimerViewModel : BaseViewModel
    {
        [Reactive] public MyTimer MyTimer { get; set; }
        /// <summary>
        /// Holds the same list instance as MyTimer.MyTimerGroups, so edits made through it change
        /// the timer that gets saved.
        /// </summary>
        [Reactive] public List<MyTimerGroup> TimerGroups { get; set; }

        /// <summary>
        /// Set to true just before a save or delete navigates away from the page.
        /// </summary>
        public bool IsSaved;

        public string Id { get; set; }
        /// <summary>
        /// Decides whether SaveTimer adds or updates; only the ItemId setter sets it, and only for
        /// values of zero or less.
        /// </summary>
        public bool IsNew { get; set; }


        public Command SaveCommand { get; }

        public Command DeleteMyTimerCommand { get; }

        public Command SaveAndPlayCommand { get; }

        public Command AdTapped { get; }

        public EditTimerViewModel()
        {
            SaveCommand = new Command(OnSave, ValidateSave);
            SaveAndPlayCommand = new Command(OnSaveAndPlay, ValidateSave);
            DeleteMyTimerCommand = new Command(OnDeleteMyTimer);
            AdTapped = new Command(OnAdTapped);

            // Any change on this view model, such as MyTimer being replaced after loading, makes
            // both save buttons re-query ValidateSave.
            this.PropertyChanged +=
                (_, __) => { SaveCommand.ChangeCanExecute(); SaveAndPlayCommand.ChangeCanExecute(); };
            // Save depends on the timer's name too, which changes on the timer, not on this view model.
            this.WhenAnyValue(vm => vm.MyTimer.Name).Subscribe(_ => { SaveCommand.ChangeCanExecute(); SaveAndPlayCommand.ChangeCanExecute(); });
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

        /// <summary>
        /// Example: the name "Indoor" with two groups returns true; a blank or whitespace name, or
        /// an empty group list, returns false.
        /// </summary>
        private bool ValidateSave()
        {
            if (MyTimer == null)
            {
                return false;
            }
            if (MyTimer.MyTimerGroups == null)
            {
                return false;
            }
            return !String.IsNullOrWhiteSpace(MyTimer.Name)
                && MyTimer.MyTimerGroups.Count != 0;
        }

        private async void OnDeleteMyTimer()
        {
            if (MyTimer == null)
            {
                return;
            }
            // Only a positive Id is deleted from the store; any other timer just closes the page.
            // Store failures are swallowed, and the page still navigates back.
            if (MyTimer.Id > 0)
            {
                // Delete item
                try
                {
                    Analytics.TrackEvent("TimersVM: Delete Timer Tapped");
                    await DataStore.DeleteTimerAsync(MyTimer.Id);
                }
                catch (Exception)
                {
                }
                finally
                {
                    IsBusy = false;
                }
            }

            // Go back to previous page
            IsSaved = true;
            IsBusy = false;
            await Shell.Current.GoToAsync("..");
        }

        private async void OnSave()
        {
            // Without loaded groups the command does nothing and the page stays open.
            if (TimerGroups == null)
            {
                return;
            }

            IsSaved = true;
            // This used to display RepCnt Display on TimerPage for initial count
            foreach (var timerGroup in TimerGroups)
            {
                // Reverses the copy made when loading: the rep count edited on the first step
                // becomes the group's count, which MyTimerJob uses for its rep loop. Each group
                // needs at least one step here.
                timerGroup.RepCount = timerGroup.TimerSteps[0].RepCount;
            }

            await SaveTimer();

            // Go back to previous page
            await Shell.Current.GoToAsync("..");
        }

        private async void OnSaveAndPlay()
        {
            IsSaved = true;
            foreach (var timerGroup in TimerGroups)
            {
                timerGroup.RepCount = timerGroup.TimerSteps[0].RepCount;
            }
            // The id returned by the store goes into the route; for example, id 7 gives
            // ../DisplayTimerPage?Id=7, which pops this page and opens the display page.
            var id = await SaveTimer();

            // Go back to previous page
            await Shell.Current.GoToAsync($"../{nameof(DisplayTimerPage)}?{nameof(DisplayTimerViewModel.Id)}={id}");
            Analytics.TrackEvent("EditTimersVM: Display Timer Tapped");
        }

        /// <summary>
        /// IsNew picks AddTimerAsync or UpdateTimerAsync; either call's result is returned as the
        /// saved timer's id.
        /// </summary>
        private async Task<int> SaveTimer()
        {
            int id = 0;
            if (IsNew)
            {
                id = await DataStore.AddTimerAsync(MyTimer);
                Analytics.TrackEvent("EditTimerVM to AddTimer");
            }
            else
            {
                id = await DataStore.UpdateTimerAsync(MyTimer);
                Analytics.TrackEvent("EditTimerVM to UpdateTimer");
            }
            return id;
        }

        public int ItemId
        {
            set
            {
                // Positive values start an asynchronous load, and the setter returns before that
                // load finishes.
                if (value > 0)
                {
                    LoadSessionId(value);
                }
                else
                {
                    // The add path from the timer list passes Id=0, so the timer is taken from a
                    // freshly built TimersPagePopupViewModel whose MyTimers entry has a matching
                    // Id. If none matches, MyTimer stays null and both save commands stay
                    // disabled.
                    IsNew = true;
                    // Did not pass an Id, so create a new one to edit
                    // Create new from the one generate in ViewModel
                    TimersPagePopupViewModel model = new TimersPagePopupViewModel();
                    foreach (var timer in model.MyTimers)
                    {
                        if (timer.Id == value)
                        {
                            MyTimer = timer;
                            // MyTimerGroups referenced in xaml @EditTimerPage.xaml line#143
                            TimerGroups = MyTimer.MyTimerGroups;
                            // This used to display RepCnt Display on TimerPage for initial count
                            foreach (var timerGroup in TimerGroups)
                            {
                                // Copies the group's rep count onto its first step, where the page
                                // edits it; OnSave and OnSaveAndPlay copy it back.
                                timerGroup.TimerSteps[0].RepCount = timerGroup.RepCount;
                            }
                            break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// async void, so callers cannot await it. Any exception is swallowed, so a failed load
        /// leaves the page with whatever was assigned before the failure.
        /// </summary>
        public async void LoadSessionId(int itemId)
        {
            try
            {
                MyTimer = await DataStore.GetTimerAsync(itemId);
                // MyTimerGroups referenced in xaml @EditTimerPage.xaml line#143
                TimerGroups = MyTimer.MyTimerGroups;
                // This used to display RepCnt Display on TimerPage for initial count
                foreach (var timerGroup in TimerGroups)
                {
                    timerGroup.TimerSteps[0].RepCount = timerGroup.RepCount;
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
