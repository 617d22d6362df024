using System;
using ArcheryTimers.ViewModels;
using Microsoft.AppCenter.Analytics;
using ReactiveUI;
using Startup = ArcheryTimers.StartUp.Startup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ArcheryTimers.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditTimerPage : ContentPage
    {
        
        public EditTimerPage()
        {
            InitializeComponent();
            DependencyService.Get<Startup.IAdWrapper>().Admob.CreateHeader(AdMobStackLayout, this, this);
            SetHeaderSize();
            Analytics.TrackEvent("EditTimerPage");
        }

        private void SetHeaderSize()
        {
            var rdef = new RowDefinition();
            rdef.Height = new GridLength(DependencyService.Get<Startup.IAdWrapper>().Admob.AdHeight);
            AdRowDefinition.Height = new GridLength(90);
        }

        private void SaveAndPlayButton_OnClicked(object? sender, EventArgs e)
        {
            var vm = (EditTimerViewModel) BindingContext;
            // IsClipboardTimer is a static flag shared across view models, so it is cleared here
            // before leaving; otherwise the next edit page would still take the clipboard path.
            if (!ViewModelBase.IsClipboardTimer)
            {
                vm.TagHost.HostScreen.Router.Navigate.Execute(vm.TagHost);
            }
            else
            {
                ViewModelBase.IsClipboardTimer = false;
                // NavigateAndReset empties the ReactiveUI navigation stack, so Back cannot return
                // to this clipboard timer's edit page.
                vm.TagHost.HostScreen.Router.NavigateAndReset.Execute(vm.TagHost);
            }
        }

        private void DeleteTimer_OnClicked(object? sender, EventArgs e)
        {
            var vm = (EditTimerViewModel) BindingContext;
            // A clipboard timer is not deleted through DeleteCurrentTimer; the page instead
            // navigates forward to the view model from LoadViewModel.
            if (ViewModelBase.IsClipboardTimer)
            {
                ViewModelBase.IsClipboardTimer = false;
                vm.TagHost.HostScreen.Router.Navigate.Execute(vm.LoadViewModel());
            }
            else
            {
                // Delete first, then pop, so the page returned to never sees the removed timer.
                vm.DeleteCurrentTimer();
                vm.TagHost.HostScreen.Router.NavigateBack.Execute();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DependencyService.Get<Startup.IAdWrapper>().Admob.CreateHeader(AdMobStackLayout, this, this);
            SetHeaderSize();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The ad header is rebuilt each time the page appears, not only once in the
            // constructor.
            DependencyService.Get<Startup.IAdWrapper>().Admob.CreateHeader(AdMobStackLayout, this, this);
            SetHeaderSize();
        }
    }
}
