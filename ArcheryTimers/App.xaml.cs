using ArcheryTimers.Services;
using ArcheryTimers.Styles;
using ArcheryTimers.ViewModels;
using ArcheryTimers.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // The theme dictionaries merge AppFonts and AppStyles, so every page finds its glyphs
            // and styles in the application resources.
            Resources.MergedDictionaries.Add(RequestedTheme == OSAppTheme.Dark ? (ResourceDictionary)new AppDarkTheme() : new AppLightTheme());

            DependencyService.Register<DataStore>();
            MainPage = new AppShell();
        }

        protected override void OnSleep()
        {
            // The display view model saves the running timer's position when it hears this.
            MessagingCenter.Send<string, string>("OnSleep", "OnSleep", "");
        }

        protected override async void OnResume()
        {
            // Sleep saved the timer that was shown; reopening it lets ResumeTimerFromSleep continue it.
            var myTimerId = Preferences.Get("MyTimerId", -1);
            if (myTimerId != -1)
            {
                await Shell.Current.GoToAsync($"{nameof(DisplayTimerPage)}?{nameof(DisplayTimerViewModel.Id)}={myTimerId}");
            }
        }
    }
}
