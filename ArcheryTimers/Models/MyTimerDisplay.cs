/*
 * Holds the values shown on screen for the current step as reactive properties, so bound views are
 * notified whenever one is set. Counts and durations are kept as text, except
 * OverallProgressCounterId and DurationInSeconds. Colors are Xamarin.Forms Color values rather
 * than the strings used on MyTimerStep.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;

namespace ArcheryTimers.Models
{
    //This is the model we use to update the screen.
    public class MyTimerDisplay: ReactiveObject
    {

        [Reactive]
        public int OverallProgressCounterId { get; set; }
        [Reactive]
        public string Name { get; set; }
        [Reactive]
        public string Count { get; set; }
        [Reactive]
        public string SetName { get; set; }
        [Reactive]
        public string Description { get; set; }
        [Reactive]
        public string SetCount { get; set;}
        [Reactive]
        public string Duration { get; set; }
        [Reactive]
        public int DurationInSeconds { get; set; }
        [Reactive]
        public string ElapsedTime { get; set; }
        [Reactive]
        public Color StepColor { get; set; }
        [Reactive]
        public Color StepTextColor { get; set; }


    }
}
