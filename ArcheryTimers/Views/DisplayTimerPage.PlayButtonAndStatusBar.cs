/*
 * Swaps the page's play and pause buttons and tints the platform status bar to match the view
 * model's current timer, choosing dark status-bar text only when the timer text is black.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ReactiveUI;

using Shiny;

using Xamarin.Essentials;

using ArcheryTimers.ViewModels;
using ArcheryTimers.Code;
using ArcheryTimers.Models;
using System.Reactive.Linq;

namespace ArcheryTimers.Views
{
    public partial class DisplayTimerPage : ContentPage
    {
        private async void SetPlayButtonVisible(bool showPlay)
        {
            // When either button is still null the call does nothing, leaving visibility
            // unchanged.
            if (PlayButton != null && PauseButton != null)
            {
                // Exactly one of the two buttons ends up visible.
                if (showPlay)
                {
                    PlayButton.IsVisible = true;
                    PauseButton.IsVisible = false;
                }
                else
                {
                    PlayButton.IsVisible = false;
                    PauseButton.IsVisible = true;
                }
            }
        }

        private async void SetStatusBarColor(MyTimer timer)
        {
            bool darkText = false;

            // This is a string comparison against black's hex form, so any other text color keeps
            // light status-bar text.
            if (displayTimerViewModel.MyTimer.TimerTextColor == Color.Black.ToHex())
            {
                darkText = true;
            }

            // The platform-specific status bar implementation is looked up through
            // DependencyService at call time.
            Xamarin.Forms.DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar(displayTimerViewModel.MyTimer.TimerColor, darkText);
        }
    }
}
