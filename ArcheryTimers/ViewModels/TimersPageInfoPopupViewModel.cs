/*
 * Wraps one timer for an info popup, turning its stored hex color strings into Xamarin.Forms
 * colors.
 */
using Xamarin.Forms;

using ArcheryTimers.ViewModels;
using ArcheryTimers.Models;
using Microsoft.AppCenter.Analytics;

using ReactiveUI.Fody.Helpers;

namespace ArcheryTimers.ViewModels
{
    public class TimersPageInfoPopupViewModel : BaseViewModel
    {
        [Reactive] public MyTimer MyTimer { get; set; }
        [Reactive] public Color TimerColor { get; set; }
        [Reactive] public Color TimerTextColor { get; set; }

        /// <summary>
        /// myTimer must not be null, and the colors are set only here, so later changes to its hex
        /// strings are not reflected.
        /// </summary>
        public TimersPageInfoPopupViewModel(MyTimer myTimer)
        {
            MyTimer = myTimer;
            TimerColor = Color.FromHex(myTimer.TimerColor);
            TimerTextColor = Color.FromHex(myTimer.TimerTextColor);
        }
    }
}
