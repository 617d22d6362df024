/*
 * Holds a background and text colour pair as reactive properties, seeded from the constructor's
 * arguments.
 */
using ArcheryTimers.ViewModels;
using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;

namespace ArcheryTimers.Views.ArcheryTimers.ViewModels
{
    public class EditTimerPagePaintbrushPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// The base constructor runs first and sets Title to empty, so Title stays empty here.
        /// </summary>
        public EditTimerPagePaintbrushPopupViewModel(Color backgroundColor, Color textColor)
        {
            BackgroundColor = backgroundColor;
            TextColor = textColor;
        }
        [Reactive] public Color BackgroundColor { get; set; }
        [Reactive] public Color TextColor { get; set; }
    }
}
