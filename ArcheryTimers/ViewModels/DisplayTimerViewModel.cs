/*
 * Runs an interval timer screen: a timer loaded by id is expanded into a flat list of display
 * steps, and a background Shiny job does the counting. Each display step carries the second at
 * which it starts, and the view model matches those seconds against the job's progress. The view
 * model and MyTimerJob share state only through the parameter dictionary of one JobInfo. Commands
 * write flags such as cancelled, paused, skip and resume, and the job's running flag and overall
 * counter are read back. Progress arrives as MessagingCenter messages and is mirrored to the
 * UI-suffixed properties on the main thread. On sleep, state is saved to Preferences, and the next
 * display setup resumes from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using ArcheryTimers.Code;
using ArcheryTimers.Models;
using ArcheryTimers.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.SimpleAudioPlayer;
using Plugin.StoreReview;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Shiny;
using Shiny.Jobs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ArcheryTimers.ViewModels
{
    /// <summary>
    /// Maps the navigation query parameter "Id" onto the ItemId setter, so navigating with an id
    /// loads that timer through LoadSessionId.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(Id))]
    public class DisplayTimerViewModel : BaseViewModel
    {
        #region Variables

        /// <summary>
        /// Only read in the constructor; when it is null there, LoadSessionId(0) runs.
        /// </summary>
        public string Id { get; set; }

        private CancellationToken _cancellationToken;
        /// <summary>
        /// A new source is created on each job start; OnStop cancels the most recently created one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Id of the timer the job last ran for; OnStartTimerJob compares it with MyTimer.Id to
        /// detect a timer change.
        /// </summary>
        private int _previousItemId;
        private readonly ISimpleAudioPlayer audioOneWhistle;
        /// <summary>
        /// Re-entry guard shared by the restart, start, skip and pause handlers.
        /// </summary>
        private bool _disable;
        /// <summary>
        /// Separate re-entry guard for the edit handler, which awaits navigation.
        /// </summary>
        private bool _isExecuting;

        /// <summary>
        /// The single job description shared with MyTimerJob; its Parameters act as the two-way
        /// channel between the page and the job.
        /// </summary>
        private readonly JobInfo job;

        /// <summary>
        /// While true, skipping and starting the job are ignored; the value is persisted under
        /// "IsLocked" and restored on resume.
        /// </summary>
        [Reactive] public bool IsLocked { get; set; }

        [Reactive] public bool IsPlayButtonVisible { get; set; }

        [Reactive] public Color StepColor { get; set; }

        [Reactive] public Color StepTextColor { get; set; }

        [Reactive] public int ProgressStepCounter { get; set; }

        [Reactive] public int OverallProgressCounter { get; set; }

        /// <summary>
        /// Each plain property is written wherever a message arrives, and its UI twin is copied
        /// from it on the main thread.
        /// </summary>
        [Reactive] public int OverallProgressCounterUI { get; set; }

        [Reactive] public string ElapsedTimeDisplay { get; set; }

        [Reactive] public string ElapsedTimeDisplayUI { get; set; }

        [Reactive] public string RemainingTimeDisplay { get; set; }

        [Reactive] public string RemainingTimeDisplayUI { get; set; }

        /// <summary>
        /// Total length of the whole timer in seconds, summed by SetupTimerDisplay.
        /// </summary>
        [Reactive] public int OverallProgressCounterGraphEndValue { get; set; }

        [Reactive] public int OverallProgressCounterGraphEndValueUI { get; set; }

        [Reactive] public MyTimer MyTimer { get; set; }

        [Reactive] public List<MyTimerGroup> MyTimerGroups { get; set; }

        /// <summary>
        /// Run-order list of steps, each tagged with its start second; it ends with an END entry
        /// and one blank entry.
        /// </summary>
        [Reactive] public List<MyTimerDisplay> MyTimerDisplays { get; set; }

        /// <summary>
        /// Created and refilled only on the main thread, because the carousel binds to it.
        /// </summary>
        [Reactive] public ObservableCollection<MyTimerDisplay> MyTimerDisplaysUI { get; set; }

        [Reactive] public string TimerStepCountdownDisplay { get; set; }

        [Reactive] public string TimerStepCountdownDisplayUI { get; set; }

        [Reactive] public string TimerGroupSetCountDisplay { get; set; }

        [Reactive] public string TimerGroupSetCountDisplayUI { get; set; }

        /// <summary>
        /// The last display step whose start second is at or before the current overall counter.
        /// </summary>
        [Reactive] public MyTimerDisplay CurrentTimer { get; set; }

        /// <summary>
        /// The page's step carousel and its behavior, handed over once a timer is shown.
        /// </summary>
        public JumpToLocationBehavior CarouselBehavior { get; set; }

        public CarouselView DisplayTimersCollectionView { get; set; }

        #endregion Variables

        #region Commands

        public Command CancelCommand { get; }

        public Command EditCommand { get; }

        public Command JobPauseCommand { get; }


        public Command PlayCommand { get; }

        public Command JobRestartCommand { get; }


        public Command LockCommand { get; }


        public Command AdTapped { get; }


        public Command<MyTimerDisplay> MyTimerStepSkipSingleTapped { get; }

        public Command MyTimerDisplaySingleTapped { get; }

        #endregion Commands

        public DisplayTimerViewModel()
        {
            // Repeat is false and no internet, battery or charging conditions are required, so
            // each Run call performs one run.
            job = new JobInfo(typeof(MyTimerJob), null, false)
            {
                RequiredInternetAccess = InternetAccess.Any,
                BatteryNotLow = false,
                DeviceCharging = false,
                Repeat = false
            };

            var assem = typeof(App).GetTypeInfo().Assembly;
            // The whistle sound is an embedded resource, loaded once into the shared audio player
            // and replayed at every step start.
            var whistle = assem.GetManifestResourceStream("ArcheryTimers.Audio.whistle.flac");
            audioOneWhistle = CrossSimpleAudioPlayer.Current;
            audioOneWhistle.Load(whistle);

            IsPlayButtonVisible = true;
            // Created here so that SetupTimerDisplay can always Clear it.
            MyTimerDisplays = new List<MyTimerDisplay>();

            // Creation is queued to the main thread; the refill in SetupTimerDisplay is queued
            // later the same way, so it finds the collection.
            Device.BeginInvokeOnMainThread(() =>
            {
                MyTimerDisplaysUI = new ObservableCollection<MyTimerDisplay>();
            });

            CancelCommand = new Command(OnCancel);
            PlayCommand = new Command(OnStartTimerJob);
            JobPauseCommand = new Command(OnJobPause);
            EditCommand = new Command(OnEditTimer);
            AdTapped = new Command(OnAdTapped);
            LockCommand = new Command(OnLock);
            JobRestartCommand = new Command(OnJobRestart);
            MyTimerStepSkipSingleTapped = new Command<MyTimerDisplay>(OnSkipToTimer);
            MyTimerDisplaySingleTapped = new Command(OnStartTimer);

            // Saves the timer id, the current time and the progress counter when the app sleeps. A
            // counter of 0 is saved when the job is not running, and ResumeTimerFromSleep treats
            // that as nothing to resume. OnCancel then stops the job, drops these subscriptions
            // and navigates back.
            MessagingCenter.Subscribe<string, string>("OnSleep", "OnSleep", (sender, arg) =>
            {
                if (IsMyTimerRunning(job))
                {
                    Preferences.Set("MyTimerId", MyTimer.Id);
                    Preferences.Set("MyTimerDateTime", DateTime.Now);
                    var overallProgressCounter = GetOverallProgressCounter(job);
                    Preferences.Set("OverallProgressCounter", overallProgressCounter);
                }
                else
                {
                    Preferences.Set("MyTimerId", MyTimer.Id);
                    Preferences.Set("MyTimerDateTime", DateTime.Now);
                    Preferences.Set("OverallProgressCounter", 0);
                }

                OnCancel();
            });

            // Shows the job's set label; the plain value is stored first, then copied to the UI
            // property on the main thread.
            MessagingCenter.Subscribe<string, string>("TimerGroupSetCountDisplay", "TimerGroupSetCountDisplay", (sender, arg) =>
            {
                TimerGroupSetCountDisplay = arg;
                Device.BeginInvokeOnMainThread(() => { TimerGroupSetCountDisplayUI = TimerGroupSetCountDisplay; });
            });

            // Main progress handler: arg is the step countdown text, and "Finish" marks the end of
            // the run.
            MessagingCenter.Subscribe<string, string>("TimerStepCountdownDisplay", "TimerStepCountdownDisplay",
                async (sender, arg) =>
                {
                    TimerStepCountdownDisplay = arg;
                    if (arg == "Finish")
                    {
                        // At finish the counter jumps to the total, so elapsed shows the full
                        // length and remaining shows 00:00.
                        OverallProgressCounter = OverallProgressCounterGraphEndValue;
                        IsPlayButtonVisible = true;
                    }
                    else
                    {
                        OverallProgressCounter = GetOverallProgressCounter(job);
                    }

                    try
                    {
                        // The list is ordered by start second, so FindLast returns the running
                        // step. Example: with starts 0, 30 and 60 and a counter of 45, the step
                        // starting at 30 is current.
                        CurrentTimer = MyTimerDisplays.FindLast(i => i.OverallProgressCounterId <= OverallProgressCounter);

                        if (CurrentTimer != null)
                        {
                            // A step without its own color falls back to white background and
                            // black text.
                            if (CurrentTimer.StepColor != Color.FromHex(""))
                            {
                                StepColor = CurrentTimer.StepColor;
                            }
                            else
                            {
                                StepColor = Color.White;
                            }

                            if (CurrentTimer.StepTextColor != Color.FromHex(""))
                            {
                                StepTextColor = CurrentTimer.StepTextColor;
                            }
                            else
                            {
                                StepTextColor = Color.Black;
                            }

                            // Whistles only on the exact second a step begins (counter 30 against
                            // a start of 30) and not during a resumed run.
                            if (CurrentTimer.OverallProgressCounterId == OverallProgressCounter &
                                !IsResumeJob(job))
                            {
                                audioOneWhistle.Play();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }


                    // Example: a counter of 75 and a total of 200 give "01:15" elapsed and "02:05"
                    // remaining.
                    ElapsedTimeDisplay = TimeSpanToShortForm(TimeSpan.FromSeconds(OverallProgressCounter));
                    RemainingTimeDisplay = TimeSpanToShortForm(
                        TimeSpan.FromSeconds(OverallProgressCounterGraphEndValue - OverallProgressCounter));

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ElapsedTimeDisplayUI = ElapsedTimeDisplay;
                        RemainingTimeDisplayUI = RemainingTimeDisplay;
                        // The countdown text is shown uppercased.
                        TimerStepCountdownDisplayUI = TimerStepCountdownDisplay.ToUpper();
                        OverallProgressCounterUI = OverallProgressCounter;
                    });
                });

            // At construction no timer groups are loaded yet, so LoadSessionId(0) only cancels
            // jobs and resets the counter.
            if (Id == null)
            {
                LoadSessionId(0);
            }
        }

        /// <summary>
        /// Opens the store listing for iOS or Android; on any other platform only the analytics
        /// event is sent.
        /// </summary>
        private void OnAdTapped()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    CrossStoreReview.Current.OpenStoreListing("YOUR_IOS_APP_STORE_ID");
                    break;
                case Device.Android:
                    CrossStoreReview.Current.OpenStoreListing("YOUR_ANDROID_PACKAGE_NAME");
                    break;
            }

            Analytics.TrackEvent("Ad Tapped");
        }

        /// <summary>
        /// Called at the end of SetupTimerDisplay, once the step list and the total exist. A saved
        /// id of -1 means nothing was saved, and every path that takes the saved state clears it
        /// back to -1.
        /// </summary>
        private async void ResumeTimerFromSleep()
        {
            var previousId = Preferences.Get("MyTimerId", -1);
            if (previousId != -1)
            {
                var previousDateTime = Preferences.Get("MyTimerDateTime", DateTime.Now);
                var previousProgressCounter = Preferences.Get("OverallProgressCounter", 0);

                if (previousProgressCounter == 0)
                {
                    Preferences.Set("MyTimerId", -1);
                    return;
                }

                // Example: a counter of 100 saved at sleep and a return 45 s later give a
                // resumeCounter of 145.
                var elapsedSeconds = (int) (DateTime.Now - previousDateTime).TotalSeconds;
                var resumeCounter = previousProgressCounter + elapsedSeconds;

                // Past the total the run would already have finished, so nothing is resumed.
                if (resumeCounter > OverallProgressCounterGraphEndValue)
                {
                    Preferences.Set("MyTimerId", -1);
                    return;
                }

                var skipToProgressStepCounter = 0;
                var skipToProgressLastStepCounter = 0;

                try
                {
                    // Example: a step starting at 120 with 60 s and a resumeCounter of 145 give a
                    // step counter of its index plus one, with 60 - 25 = 35 s left in it. If no
                    // step matches, Last throws and both values stay 0.
                    var runningStep = MyTimerDisplays.Last(i => i.OverallProgressCounterId <= resumeCounter);

                    skipToProgressStepCounter = MyTimerDisplays.IndexOf(runningStep) + 1;
                    skipToProgressLastStepCounter = runningStep.DurationInSeconds - (resumeCounter - runningStep.OverallProgressCounterId);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                // The job reads these values to start mid-step, and the resume flag also mutes the
                // whistle in the progress handler.
                job.SetParameter("ProgressLastStepCounter", skipToProgressLastStepCounter);
                job.SetParameter("ProgressStepCounter", skipToProgressStepCounter);

                job.SetParameter("_isResumeJob", true);

                // When the saved id equals the loaded timer's id, OnStartTimerJob sees no timer
                // change and keeps the resume flag; otherwise it clears the flag.
                _previousItemId = previousId;

                OnStartTimerJob();

                Preferences.Set("MyTimerId", -1);

                // The lock is restored only after starting, because OnStartTimerJob returns early
                // while locked.
                IsLocked = Preferences.Get("IsLocked", false);
            }
        }

        public void ToggleScreenLock()
        {
            // Flips keep-screen-on on the main thread, where display settings are changed.
            Device.BeginInvokeOnMainThread(() => { DeviceDisplay.KeepScreenOn = !DeviceDisplay.KeepScreenOn; });
        }

        /// <summary>
        /// Hours appear only when present. Examples: 125 s gives "02:05", and 3725 s gives
        /// "1:02:05".
        /// </summary>
        public static string TimeSpanToShortForm(TimeSpan t)
        {
            var r = "";
            if (t.Hours > 0)
            {
                r += $"{Math.Truncate(t.TotalHours)}:";
            }

            r += $"{t.Minutes.ToString("00")}:{t.Seconds.ToString("00")}";
            return r;
        }

        private void OnJobRestart()
        {
            if (_disable)
            {
                return;
            }

            _disable = true;

            // Requests a jump to second 0; when the job is running, these flags are left in the
            // parameters and no new run is started.
            job.SetParameter("SkipToProgressCounter", 0);
            job.SetParameter("_isSkipToTimer", true);

            if (!IsMyTimerRunning(job))
            {
                OnStartTimerJob();
                Analytics.TrackEvent("DisplayTimer: Timer Restart");
            }

            _disable = false;
        }

        /// <summary>
        /// Toggles the lock and persists it; analytics is sent only when locking.
        /// </summary>
        private async void OnLock()
        {
            if (IsLocked)
            {
                IsLocked = false;
                Preferences.Set("IsLocked", false);
            }
            else
            {
                IsLocked = true;
                Preferences.Set("IsLocked", true);
                Analytics.TrackEvent("DisplayTimer Lock");
            }
        }

        /// <summary>
        /// Tapping the display starts the job only when it is not already running.
        /// </summary>
        private async void OnStartTimer()
        {
            if (_disable)
            {
                return;
            }

            _disable = true;

            if (!IsMyTimerRunning(job))
            {
                OnStartTimerJob();
                Analytics.TrackEvent("DisplayTimer: Timer Start");
            }

            _disable = false;
        }

        /// <summary>
        /// Ignored while locked. Otherwise it sets the skip target to the tapped step's start
        /// second, then starts the job if it is idle.
        /// </summary>
        private async void OnSkipToTimer(MyTimerDisplay myTimerDisplay)
        {
            if (IsLocked)
            {
                return;
            }

            if (_disable)
            {
                return;
            }

            _disable = true;

            job.SetParameter("SkipToProgressCounter", myTimerDisplay.OverallProgressCounterId);
            job.SetParameter("_isSkipToTimer", true);

            if (!IsMyTimerRunning(job))
            {
                OnStartTimerJob();
                Analytics.TrackEvent("DisplayTimer: Timer SkipToTimer Step");
            }

            _disable = false;
        }


        private async void OnEditTimer()
        {
            if (_isExecuting)
            {
                return;
            }

            _isExecuting = true;

            // Stores the timer id for the edit redirect, navigates back and only then stops the
            // job.
            GlobalVars.ShellRedirectToEdit = MyTimer.Id;
            await Shell.Current.GoToAsync("..");
            OnStop();

            Analytics.TrackEvent("DisplayTimersVM: Edit Timer Tapped");

            _isExecuting = false;
        }

        /// <summary>
        /// Only a running job is paused; the play button is shown again so the user can continue.
        /// </summary>
        private async void OnJobPause()
        {
            if (_disable)
            {
                return;
            }

            _disable = true;

            if (IsMyTimerRunning(job))
            {
                job.SetParameter("_isJobPaused", true);
                IsPlayButtonVisible = true;
                Analytics.TrackEvent("DisplayTimer: Timer Pause");
            }

            _disable = false;
        }

        /// <summary>
        /// Stops first, so the job and the subscriptions end before the page is left.
        /// </summary>
        private async void OnCancel()
        {
            OnStop();
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Signals cancellation through the job flags, clears the pause and resume flags, and
        /// cancels the token. All message handlers are removed, and since they are only added in
        /// the constructor, this instance no longer tracks progress.
        /// </summary>
        public async void OnStop()
        {
            IsPlayButtonVisible = true;
            job.SetParameter("_isJobCancelled", true);
            job.SetParameter("_isJobPaused", false);
            job.SetParameter("_isResumeJob", false);

            _cancellationTokenSource?.Cancel();

            MessagingCenter.Unsubscribe<string, string>("OnSleep", "OnSleep");
            MessagingCenter.Unsubscribe<string, string>("TimerGroupSetCountDisplay", "TimerGroupSetCountDisplay");
            MessagingCenter.Unsubscribe<string, string>("TimerStepCountdownDisplay", "TimerStepCountdownDisplay");
            MessagingCenter.Unsubscribe<string, string>("TimerStepNameDisplay", "TimerStepNameDisplay");
        }


        /// <summary>
        /// Does nothing while locked or before a timer is loaded.
        /// </summary>
        private async void OnStartTimerJob()
        {
            if (IsLocked)
            {
                return;
            }

            if (MyTimer == null)
            {
                return;
            }

            // Starts the job when it is not running or when a different timer is shown than last
            // time. A timer change also clears the resume flag, so the next run starts from the
            // beginning. A pause that the last run ended before reading is cleared, so it does
            // not hold the new run.
            if (!IsMyTimerRunning(job) | MyTimer.Id != _previousItemId)
            {
                if (MyTimer.Id != _previousItemId)
                {
                    job.SetParameter("_isResumeJob", false);
                    _previousItemId = MyTimer.Id;
                }

                job.SetParameter("_isJobCancelled", false);
                job.SetParameter("_isJobPaused", false);
                // Hands the loaded groups to the job, which runs from them.
                job.SetParameter("MyTimerGroups", MyTimerGroups);

                IsPlayButtonVisible = false;

                _cancellationTokenSource = new CancellationTokenSource();
                _cancellationToken = _cancellationTokenSource.Token;

                // The job is registered with the job manager only once; later starts reuse the
                // registration.
                if (await ShinyHost.Resolve<IJobManager>().GetJob(job.Identifier) == null)
                {
                    await ShinyHost.Resolve<IJobManager>().Register(job);
                }

                // Checked again after the awaits, so a run that started meanwhile is not started
                // twice.
                if (!IsMyTimerRunning(job))
                {
                    await ShinyHost.Resolve<IJobManager>().Run(job.Identifier, _cancellationToken);
                }
            }
        }

        /// <summary>
        /// Write-only, so it can be set through QueryProperty.
        /// </summary>
        public int ItemId
        {
            set => LoadSessionId(value);
        }

        /// <summary>
        /// Cancels every job and resets the counter. For a non-zero id it remembers the previous
        /// timer and loads the new one; a failed load keeps the earlier values. The display is
        /// rebuilt whenever groups exist.
        /// </summary>
        public async void LoadSessionId(int itemId)
        {
            job.SetParameter("_isJobCancelled", true);
            await ShinyHost.Resolve<IJobManager>().CancelAll();
            OverallProgressCounter = 0;

            if (itemId != 0)
            {
                if (MyTimer != null)
                {
                    _previousItemId = MyTimer.Id;
                }
                else
                {
                    _previousItemId = 0;
                }

                try
                {
                    MyTimer = await DataStore.GetTimerAsync(itemId);
                    MyTimerGroups = MyTimer.MyTimerGroups;
                }
                catch (Exception)
                {
                }
            }

            if (MyTimerGroups != null) SetupTimerDisplay();
        }

        /// <summary>
        /// Expands groups into runs: a SetCount or RepCount of 0 counts as 1 and is written back to
        /// the group. A StepRest step is kept only in the last rep of a set. A StepBigRest step is
        /// kept only the first time one is reached in each set.
        /// </summary>
        private void SetupTimerDisplay()
        {
            var firstOfAll = true;
            MyTimerDisplays.Clear();
            OverallProgressCounter = 0;
            ProgressStepCounter = 0;
            var groupIndex = 0;

            StepColor = Color.FromHex(MyTimer.TimerColor);
            StepTextColor = Color.FromHex(MyTimer.TimerTextColor);

            foreach (var timerGroup in MyTimerGroups)
            {
                var timerSteps = timerGroup.TimerSteps;
                groupIndex = MyTimerGroups.IndexOf(timerGroup);

                if (timerGroup.SetCount == 0)
                {
                    timerGroup.SetCount = 1;
                }

                for (var setIndex = 0; setIndex < timerGroup.SetCount; setIndex++)
                {
                    // The timer name is used as the set label until the first counted second
                    // clears firstOfAll.
                    if (firstOfAll)
                    {
                        TimerGroupSetCountDisplay = MyTimer.Name.ToUpper() ?? "";
                    }

                    if (timerGroup.RepCount == 0)
                    {
                        timerGroup.RepCount = 1;
                    }

                    // Reset for each set, so the big-rest rule applies per set.
                    var firstStepOfRep = true;

                    for (var repIndex = 0; repIndex < timerGroup.RepCount; repIndex++)
                    {
                        foreach (var timerStep in timerSteps)
                        {
                            if (timerStep.StepType == (int) TimerStepType.StepRest && repIndex != timerGroup.RepCount - 1)
                            {
                                continue;
                            }

                            if (timerStep.StepType == (int) TimerStepType.StepBigRest & firstStepOfRep == false)
                            {
                                continue;
                            }

                            // Example: SetCount 2, RepCount 3 and steps Work 30 s and Rest 10 s
                            // give per set Work, Work, Work, Rest. Their starts are 0, 30, 60 and
                            // 90, then 100, 130, 160 and 190, for a total of 200.
                            MyTimerDisplays.Add(new MyTimerDisplay
                            {
                                OverallProgressCounterId = OverallProgressCounter,
                                ElapsedTime = TimeSpanToShortForm(TimeSpan.FromSeconds(OverallProgressCounter)) ?? "",
                                Name = timerStep.Name.ToUpper() ?? "",
                                Description = timerStep.Description,
                                Duration = TimeSpanToShortForm(TimeSpan.FromSeconds(timerStep.Duration)) ?? "",
                                SetName = timerGroup.SetName ?? "",
                                StepColor = Color.FromHex(timerStep.StepColor),
                                StepTextColor = Color.FromHex(timerStep.StepTextColor),
                                DurationInSeconds = timerStep.Duration,
                                SetCount = $"{groupIndex + 1}.{setIndex + 1}.{repIndex + 1}.{timerSteps.IndexOf(timerStep)+1}",
                            });
                            
                            ProgressStepCounter++;

                            // Adds the step's duration one second at a time; a zero or negative
                            // duration adds nothing and leaves firstOfAll set.
                            for (var second = timerStep.Duration; second > 0; second--)
                            {
                                OverallProgressCounter++;

                                if (firstOfAll)
                                {
                                    firstOfAll = false;
                                }
                            }

                            if (timerStep.StepType == (int) TimerStepType.StepBigRest & firstStepOfRep)
                            {
                                firstStepOfRep = false;
                            }
                        }
                    }
                }
            }

            // The END entry starts at the total, so the lookup at finish lands on it.
            MyTimerDisplays.Add(new MyTimerDisplay
            {
                OverallProgressCounterId = OverallProgressCounter,
                ElapsedTime = "",
                Name = "END",
                Count = "",
                Duration = "",
                Description = "",
                SetName = "",
                SetCount = "",
                StepColor = Color.FromHex(MyTimer.TimerColor),
                StepTextColor = Color.FromHex(MyTimer.TimerTextColor),
            });

            // A blank entry starting one second after END.
            MyTimerDisplays.Add(new MyTimerDisplay
            {
                OverallProgressCounterId = OverallProgressCounter + 1,
                ElapsedTime = "",
                Name = "",
                Description = "",
                Count = "",
                Duration = "",
                SetName = "",
                SetCount = "",
                StepColor = Color.FromHex(MyTimer.TimerColor),
                StepTextColor = Color.FromHex(MyTimer.TimerTextColor),
            });


            // The summed total becomes the graph end, and the counter restarts at 0 for display.
            OverallProgressCounterGraphEndValue = OverallProgressCounter;
            OverallProgressCounter = 0;

            ElapsedTimeDisplay = TimeSpanToShortForm(TimeSpan.FromSeconds(OverallProgressCounter));
            RemainingTimeDisplay =
                TimeSpanToShortForm(TimeSpan.FromSeconds(OverallProgressCounterGraphEndValue - OverallProgressCounter));

            Device.BeginInvokeOnMainThread(() =>
            {
                ElapsedTimeDisplayUI = ElapsedTimeDisplay;
                RemainingTimeDisplayUI = RemainingTimeDisplay;
                // The countdown shows "GO!" before any message arrives, and the set label is
                // emptied.
                TimerStepCountdownDisplayUI = "GO!";
                TimerGroupSetCountDisplayUI = "";
                OverallProgressCounterUI = OverallProgressCounter;
                OverallProgressCounterGraphEndValueUI = OverallProgressCounterGraphEndValue;
                MyTimerDisplaysUI.Clear();
                foreach (var myTimerDisplay in MyTimerDisplays) MyTimerDisplaysUI.Add(myTimerDisplay);
            });

            // Runs last, because it needs the step list and the total built above.
            ResumeTimerFromSleep();
        }

        /// <summary>
        /// Reads the running flag that the job writes. A missing key leaves value null through
        /// TryGetValue, so the result is false.
        /// </summary>
        private static bool IsMyTimerRunning(JobInfo jobInfo)
        {
            object value = false;

            try
            {
                jobInfo.Parameters.TryGetValue("_isMyTimerRunning", out value);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            var result = false;

            if (value != null)
            {
                result = (bool) value;
            }

            return result;
        }

        /// <summary>
        /// Reads the job's current second; a missing key gives 0.
        /// </summary>
        private static int GetOverallProgressCounter(JobInfo jobInfo)
        {
            object value = 0;

            try
            {
                jobInfo.Parameters.TryGetValue("_overallProgressCounter", out value);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            var result = 0;

            if (value != null)
            {
                result = (int) value;
            }

            return result;
        }

        /// <summary>
        /// Reads the resume flag; a missing key gives false.
        /// </summary>
        private static bool IsResumeJob(JobInfo jobInfo)
        {
            object value = false;

            try
            {
                jobInfo.Parameters.TryGetValue("_isResumeJob", out value);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            var result = false;

            if (value != null)
            {
                result = (bool) value;
            }

            return result;
        }
    }
}
