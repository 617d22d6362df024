namespace ArcheryTimers.Views
{
    using System;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using System.Threading.Tasks;
    using ArcheryTimers.Models;
    using ArcheryTimers.Services;
    using ArcheryTimers.Services.Messages;
    using ArcheryTimers.ViewModels;
    using Plugin.SimpleAudioPlayer;
    using ReactiveUI;
    using Splat;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public partial class DisplayTimerPage : ContentPage
    {
        private readonly ViewModels.StartTimerViewModel timerVm;
        private readonly IMyTimer? timer;
        private readonly ISimpleAudioPlayer? sound;
        private readonly MyTimerDisplay timerDisplay = new MyTimerDisplay();
        private readonly MyTimerDisplay oldTimerDisplay = new MyTimerDisplay();
        private readonly MyMediaElements mediaElements = new MyMediaElements();
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        private bool timerIsDirty;
        private bool timerBaseLined;
        private bool forcedBaselining;
        private bool isClosing;

        public DisplayTimerPage(StartTimerViewModel baseVm)
        {
            this.InitializeComponent();
            this.Content = this.CreateTimerDisplayView();

            this.BindingContext = this.timerVm = baseVm;

            this.timer = Locator.Current.GetService<IMyTimer>();
            this.sound = Locator.Current.GetService<ISimpleAudioPlayer>();

            if (this.timerVm.RunningTimer != null)
            {
                this.timerVm.RunningTimer.Setup.SetRelay(this.timerVm.Override);
            }

            // First pass runs with forcedBaselining still false, so it resets and subscribes to
            // phase sounds only when the set has at least two intervals; it also sets
            // timerBaseLined, which makes the forced call below return at once.
            this.BaselineDisplayTimerElements(timerSet: this.timerVm.RunningTimer);

            // When the first pass did not baseline, this flag makes the second call baseline
            // regardless of interval count, so the page always starts from a reset timer and one
            // sound subscription.
            this.forcedBaselining = true;
            this.BaselineDisplayTimerElements(
                timerSet: this.timerVm.RunningTimer,
                forceReset: false);

            this.timerVm.PropertyChanged += this.OnTimerVmPropertyChanged;

            this.disposables.Add(Disposable.Create(() =>
                this.timerVm.PropertyChanged -= this.OnTimerVmPropertyChanged));

            // Seeds the comparison copy before the first tick so an unchanged display is not
            // treated as new.
            this.oldTimerDisplay.Combine(this.timerDisplay);
            // Ticks every 0.5 s on the task pool; the display is refreshed twice a second and the
            // work stays off the UI thread until a sound or binding needs it.
            Observable.Timer(
                    TimeSpan.FromSeconds(0.5),
                    TimeSpan.FromSeconds(0.5),
                    RxApp.TaskpoolScheduler)
                .Repeat()
                .TakeUntil(_ => this.isClosing)
                .Subscribe(_ =>
            {
                // The lock on RenderTimesLocker keeps a tick from reading the running timer while
                // another holder of the same lock is updating it.
                lock(this.timerVm.RenderTimesLocker)
                {
                    // Ticks are skipped until the located timer has a Setup, so a missing IMyTimer
                    // service leaves the page static instead of failing.
                    if (this.timer != null && this.timer.Setup != null)
                    {
                        this.IsTimerTouched(this.timerVm.RunningTimer);
                        this.UpdateTimerDisplay(this.timerVm.RunningTimer, this.timerDisplay, this.oldTimerDisplay);
                    }
                }
            }).DisposeWith(this.disposables);
        }

        private static Label CreateBoundLabel(string textPath)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, textPath);
            label.SetBinding(Label.TextColorProperty, nameof(MyTimerDisplay.StepTextColor));
            return label;
        }

        private View CreateTimerDisplayView()
        {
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
            layout.BindingContext = this.timerDisplay;
            return layout;
        }

        private void BaselineDisplayTimerElements(
            ITimerSetup? timerSet,
            bool forceReset = true)
        {
            // Baselining happens once per page: resetting the running timer or subscribing to
            // interval sounds again would restart the run and double every cue.
            if (this.timerBaseLined)
            {
                return;
            }

            if (this.forcedBaselining ||
                (forceReset &&
                timerSet != null &&
                timerSet.IntervalCount >= 2))
            {
                if (this.timer != null)
                {
                    this.timerVm.RunningTimer?.Reset();
                    this.timerIsDirty = false;
                    this.timerBaseLined = true;
                    // Only the first interval observable gets a subscription; its phase names
                    // drive the sound chosen by mediaElements, played on the main thread.
                    timerSet?.Step?.IntervalObservables.FirstOrDefault()?.ObserveOnMainThread().Subscribe(stepName =>
                    {
                        if (this.sound != null)
                        {
                            this.mediaElements.PhaseChanged(
                                stepName.PhaseName,
                                timerSet.StepIndex,
                                timerSet.IntervalCount);
                            var player = this.sound.Load(this.mediaElements.GetPhaseSound());
                            player.Play();
                        }
                    });
                }
            }

            if (timerSet == null)
            {
                return;
            }

            this.timerDisplay.Name = timerSet.Step!.Name.FormatName();
            this.timerDisplay.StepTextColor = Color.GreenYellow;
            this.timerDisplay.SetName = timerSet.Step.IsMainStep ? string.Empty : $"{timerSet.Step!.StepSet.FormatName()}";
            this.timerDisplay.StepColor = timerSet.Step.StepColor;

            this.timerDisplay.SetCount = timerSet.Step.IsMainStep ? string.Empty : $"{timerSet.StepCount}/{timerSet.StepSetCount}";
            this.timerDisplay.ElapsedTime = TimeSpan.FromSeconds(timerSet.Step.Time).ToString("m\\:ss");
            this.timerDisplay.Description = timerSet.Step.Interval?.CurrentInterval?.Description ?? string.Empty;
            this.timerDisplay.StepTextColor = timerSet.Step.StepTextColor;

            this.timerDisplay.Duration = TimeSpan.FromSeconds(timerSet.TotalTime - timerSet.ElapsedTime).ToString("m\\:ss");
            // Copies the fresh values into oldTimerDisplay so the next tick compares against this
            // baseline.
            this.timerDisplay.Combine(this.oldTimerDisplay);
        }

        private void IsTimerTouched(ITimerSetup? runningTimer)
        {
            // CheckInterval decides whether the current interval warrants a cue; playback is
            // marshalled to the main thread and serialised on mediaElements so overlapping ticks
            // cannot run PlayMediaElements at once.
            if (this.mediaElements.CheckInterval(runningTimer?.Step?.Interval?.CurrentInterval))
            {
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    lock(this.mediaElements)
                    {
                        this.PlayMediaElements();
                    }
                });
            }
        }

        private void UpdateTimerDisplay(
            ITimerSetup? timerSet,
            MyTimerDisplay timerDisplay,
            MyTimerDisplay oldTimerDisplay)
        {
            if (timerSet == null)
            {
                return;
            }

            timerDisplay.Name = timerSet.Step!.Name.FormatName();
            // StepTextColor is set twice with the same value; the second assignment has no further
            // effect.
            timerDisplay.StepTextColor = timerSet.Step.StepTextColor;
            timerDisplay.SetName = timerSet.Step.IsMainStep ? string.Empty : $"{timerSet.Step!.StepSet.FormatName()}";
            timerDisplay.StepTextColor = timerSet.Step.StepTextColor;

            timerDisplay.StepColor = timerSet.Step.StepColor;
            timerDisplay.SetCount = timerSet.Step.IsMainStep ? string.Empty : $"{timerSet.StepCount}/{timerSet.StepSetCount}";

            timerDisplay.ElapsedTime = TimeSpan.FromSeconds(timerSet.Step.Time).ToString("m\\:ss");
            timerDisplay.Description = timerSet.Step.Interval?.CurrentInterval?.Description ?? string.Empty;
            // Remaining time is TotalTime minus ElapsedTime in seconds; 150 - 40 gives 110 s,
            // shown as "1:50".
            timerDisplay.Duration = TimeSpan.FromSeconds(timerSet.TotalTime - timerSet.ElapsedTime).ToString("m\\:ss");

            timerDisplay.Combine(oldTimerDisplay);
        }

        private void OnTimerVmPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(this.timerVm.StepIndex):
                case nameof(this.timerVm.IntervalIndex):
                    this.mediaElements.PhaseChanged(
                        this.timerVm.RunningTimer?.Step?.Interval?.CurrentInterval?.Name,
                        stepIndex: this.timerVm.RunningTimer!.StepIndex,
                        setIndex: this.timerVm.RunningTimer!.StepCount);

                    // The first step or interval change after baselining only marks the timer
                    // dirty and plays prepare or shoot; later changes call
                    // BaselineDisplayTimerElements, which returns at once once timerBaseLined is
                    // set.
                    if (this.timerIsDirty)
                    {
                        this.BaselineDisplayTimerElements(this.timerVm.RunningTimer);
                    }
                    else
                    {
                        this.timerIsDirty = true;

                        if (this.timerVm.RunningTimer?.Step?.Interval?.CurrentInterval != null)
                        {
                            // Prep intervals get the prepare cue; every other interval gets the
                            // shoot cue.
                            this.sound?.Load(this.timerVm.RunningTimer.Step.Interval.CurrentInterval.IntervalStep == Step.Prep
                                ? @"Sounds/Holy_Smokes_PREPARE_to_Shoot.mp3"
                                : @"Sounds/holy_smokes_shoot_NEW_SENSOR.mp3").Play();
                        }
                    }

                    break;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page can only be left by
            // other navigation.
            return true;
        }

        protected override void OnDisappearing()
        {
            // isClosing stops the tick stream through TakeUntil; disposing afterwards also
            // detaches the PropertyChanged handler before the timer is stopped.
            this.isClosing = true;
            this.disposables.Dispose();
            this.timer?.Stop();
            base.OnDisappearing();
        }

        private void PlayMediaElements()
        {
            if (this.mediaElements?.StopSet == true)
            {
                // The "again" cue waits GetStopSetDelay before playing, so it follows the end of a
                // set instead of overlapping the preceding sound.
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await System.Threading.Tasks.Task
                        .Delay(this.mediaElements.GetStopSetDelay())
                        .ToObservable(RxApp.MainThreadScheduler);

                    this.sound?.Load(@"Sounds/Holy_Smokes_Again!.wav").Play();
                });
            }

            if (this.mediaElements?.StopStep == true)
            {
                // The "done" cue waits GetStopStepDelay, letting it sound after the step's other
                // cues.
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await System.Threading.Tasks.Task
                        .Delay(this.mediaElements.GetStopStepDelay())
                        .ToObservable(RxApp.MainThreadScheduler);

                    this.sound?.Load(@"Sounds/Holy_Smokes_Done!.wav").Play();
                });
            }

            // Shoot and prepare cues play immediately, on the main thread already reached through
            // IsTimerTouched.
            if (this.mediaElements?.Shoot == true)
            {
                this.sound?.Load(@"Sounds/holy_smokes_shoot_NEW_SENSOR.mp3").Play();
            }

            if (this.mediaElements?.Prep == true)
            {
                this.sound?.Load(@"Sounds/Holy_Smokes_PREPARE_to_Shoot.mp3").Play();
            }
        }
    }
}
