/*
 * Shows a timer's details in a popup whose buttons either close it or open the edit page for that
 * timer, using the view model that the timer-taking constructor stores.
 */
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;

using System;

using Microsoft.AppCenter.Analytics;

using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
    public partial class TimersPageInfoPopup : Popup
    {
        private TimersPageInfoPopupViewModel _timersPageInfoPopupViewModel;

        public TimersPageInfoPopup()
        {
            InitializeComponent();
        }

        public TimersPageInfoPopup(MyTimer myTimer)
        {
            InitializeComponent();
            BindingContext = _timersPageInfoPopupViewModel = new TimersPageInfoPopupViewModel(myTimer);
        }

        /// <summary>
        /// Tapping outside the popup closes it with a null result, the same result both buttons
        /// return.
        /// </summary>
        protected override object GetLightDismissResult()
        {
            return null;
        }

        private void OKButton_OnClicked(object sender, EventArgs e)
        {
            Dismiss(null);
        }

        private async void EditButton_OnClicked(object sender, EventArgs e)
        {
            // Passes the timer's Id as a query parameter, for example EditTimerPage?Id=5, and
            // waits for navigation before dismissing the popup.
            await Shell.Current.GoToAsync($"{nameof(EditTimerPage)}?{nameof(EditTimerPage.Id)}={_timersPageInfoPopupViewModel.MyTimer.Id}");

            Dismiss(null);

            Analytics.TrackEvent("TimersInfoPopup: Edit Timer Tapped");
        }
    }
}
