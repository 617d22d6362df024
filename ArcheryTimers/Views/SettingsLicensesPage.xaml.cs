/*
 * Page that sets the status bar to a fixed color when shown and, on cancel, closes the top modal
 * page.
 */
using System;

using Xamarin.Forms;

namespace ArcheryTimers.Views
{
    public partial class SettingsLicensesPage : ContentPage
    {
        /// <summary>
        /// Set during a cancel so repeated taps can't pop a second page.
        /// </summary>
        private bool disable = false;
        public SettingsLicensesPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            DependencyService.Get<Code.IStatusBarStyleManager>().SetColoredStatusBar("#FF005a00", false);
        }

        private async void ButtonCancel_OnClicked(object sender, EventArgs e)
        {
            if (disable)
            {
                return;
            }

            disable = true;
            // Only pops when a modal page is open; otherwise the tap does nothing.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }

            disable = false;
        }
    }
}
