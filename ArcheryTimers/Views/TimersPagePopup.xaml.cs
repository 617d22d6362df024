/*
 * Shows a list of timers in a popup; choosing one opens the edit page for that timer through Shell
 * navigation, records an analytics event, closes the popup and clears the selection. The IsBusy
 * flag keeps selection handling from running again while a selection is still being processed.
 */
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;
using Microsoft.AppCenter.Analytics;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimersPagePopup : Popup
    {
        TimersPagePopupViewModel _timersPagePopupViewModel;
        bool IsBusy;

        public TimersPagePopup()
        {
            InitializeComponent();
            BindingContext = _timersPagePopupViewModel = new TimersPagePopupViewModel();
        }

        /// <summary>
        /// Tapping outside the popup closes it with a null result, the same as the OK button.
        /// </summary>
        protected override object GetLightDismissResult()
        {
            return default;
        }

        private void OKButton_OnClicked(object sender, EventArgs e)
        {
            Dismiss(null);
        }

        private void Button_OnClicked(object sender, EventArgs e)
        {
        }

        private async void TimersListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            MyTimer selectedTimer = e.CurrentSelection.FirstOrDefault() as MyTimer;

            // With an empty selection, nothing is opened, but the popup is still dismissed.
            if (selectedTimer != null)
            {
                // For a timer whose Id is 3, this navigates to "EditTimerPage?Id=3".
                await Shell.Current.GoToAsync($"{nameof(EditTimerPage)}?{nameof(EditTimerPage.Id)}={selectedTimer.Id}");
            }

            Analytics.TrackEvent("TimersPopup: Add Timer Tapped");

            Dismiss(null);
            // IsBusy is still true here, so the SelectionChanged event that clearing the selection
            // raises returns early at the guard.
            TimersListView.SelectedItem = null;
            IsBusy = false;
        }
    }
}
