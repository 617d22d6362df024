/*
 * Builds the page's timer view as a vertical stack of six labels. Each label's text and text
 * colour are bound to properties of the page's timerDisplay object, and the stack's background is
 * bound to its step colour.
 */
namespace ArcheryTimers.Views
{
    using System;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using System.Threading.Tasks;
    using global::ArcheryTimers.Models;
    using Plugin.SimpleAudioPlayer;
    using ReactiveUI;
    using Splat;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public partial class DisplayTimerPage : ContentPage
    {
        private readonly ISimpleAudioPlayer? sound;
        private readonly MyTimerDisplay timerDisplay = new MyTimerDisplay();
        private readonly MyTimerDisplay oldTimerDisplay = new MyTimerDisplay();
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        private bool timerIsDirty;
        private bool timerBaseLined;
        private bool forcedBaselining;
        private bool isClosing;

        /// <summary>
        /// Every label gets the same colour binding, so all text shares StepTextColor and only the
        /// text path differs.
        /// </summary>
        private static Label CreateBoundLabel(string textPath)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, textPath);
            label.SetBinding(Label.TextColorProperty, nameof(MyTimerDisplay.StepTextColor));
            return label;
        }

        private View CreateTimerDisplayView()
        {
            // Children stack top to bottom in the listed order, with set count first and
            // description last.
            var layout = new StackLayout
            {
                Children =
                {
                    CreateBoundLabel(nameof(MyTimerDisplay.SetCount)),
                    CreateBoundLabel(nameof(MyTimerDisplay.ElapsedTime)),
                    CreateBoundLabel(nameof(MyTimerDisplay.SetName)),
                    CreateBoundLabel(nameof(MyTimerDisplay.Name)),
                    CreateBoundLabel(nameof(MyTimerDisplay.Duration)),
                    CreateBoundLabel(nameof(MyTimerDisplay.Description)),
                },
            };

            layout.SetBinding(VisualElement.BackgroundColorProperty, nameof(MyTimerDisplay.StepColor));
            // A BindingContext set on the layout is inherited by its child labels, so their
            // binding paths resolve against timerDisplay rather than against the page's own
            // context.
            layout.BindingContext = this.timerDisplay;
            return layout;
        }
    }
}
