/*
 * Connects the timers list view to the view model's timer collection.
 */
using ArcheryTimers.ViewModels;
using Xamarin.Forms;

namespace ArcheryTimers.Views
{
    public partial class TimersPage : ContentPage
    {
        private void ApplyTimerBindings()
        {
            // The path resolves against the list's BindingContext, which the list inherits from
            // the page unless it is set directly.
            ItemsListView.SetBinding(ItemsView.ItemsSourceProperty, nameof(TimersViewModel.MyTimers));
        }
    }
}
