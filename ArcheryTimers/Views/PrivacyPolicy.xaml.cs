/*
 * Shows the privacy policy page. Each time it appears, the status bar is set to a fixed colour
 * without dark tint. Its back button goes up one level of Shell navigation.
 */
using System;
using ArcheryTimers.Code;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicy : ContentPage
    {
        public PrivacyPolicy()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar("#FF005a00", false);
        }

        private async void BackButton_OnClicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("..");
        }
    }
}
