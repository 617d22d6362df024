/*
 * Drives the timer screen of a launched app. Each test saves a timer built from the Step and Timer
 * helpers, opens it through Shell navigation as a tap on its row does, and then issues view-model
 * commands or button clicks on the main looper. It then polls until the countdown text or another
 * property reaches a given value. The countdown runs in real seconds, so checks wait with
 * WaitUntil or short sleeps rather than reading values at once. Each test gets its own AppSession:
 * a fresh data folder, the timer list loaded with its four timers, and the log consent page
 * already dismissed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;
using ArcheryTimers.Views;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ArcheryTimers.Tests
{
    public class DisplayTimerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each fact, so every test starts its own
        /// launch and Dispose ends it.
        /// </summary>
        readonly AppSession app = new AppSession();
        readonly TimersViewModel list;

        public DisplayTimerTests() => list = app.OpenTimerList();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Colours are stored as hex strings, so the helper converts them. The default type 0 gives
        /// an ordinary step, which the rows test shows repeated on every rep, while StepType.Ready
        /// appears only on the first rep and StepType.Rest only on the last.
        /// </summary>
        static MyTimerStep Step(string name, int seconds, int type = 0)
            => new MyTimerStep { Name = name, Duration = seconds, StepType = type, StepColor = Color.LightGreen.ToHex(), StepTextColor = Color.Black.ToHex() };

        static MyTimer Timer(params MyTimerGroup[] groups)
            => new MyTimer { Name = "Short", TimerColor = Color.Gold.ToHex(), TimerTextColor = Color.Black.ToHex(), MyTimerGroups = groups.ToList() };

        /// <summary>Saves the timer and opens it as a tap on its row does.</summary>
        (DisplayTimerPage, DisplayTimerViewModel) Open(MyTimer timer)
        {
            // The store returns the new row's id, and the query string hands it to
            // DisplayTimerViewModel.Id as the app's own navigation does.
            var id = list.DataStore.AddTimerAsync(timer).GetAwaiter().GetResult();
            app.Run(() => Shell.Current.GoToAsync($"{nameof(DisplayTimerPage)}?{nameof(DisplayTimerViewModel.Id)}={id}"));
            // Navigation completes asynchronously, so the wait lasts until the page is current and
            // its rows are built. A count above zero also rules out a list that is still null.
            app.WaitUntil(() => Shell.Current.CurrentPage is DisplayTimerPage page && page.displayTimerViewModel.MyTimerDisplaysUI?.Count > 0);
            var page = app.Run(() => (DisplayTimerPage)Shell.Current.CurrentPage);
            return (page, page.displayTimerViewModel);
        }

        /// <summary>
        /// Compares the large countdown text, which reads mm:ss while counting and words such as
        /// GO!, PAUSE and FINISH in other states.
        /// </summary>
        void WaitFor(DisplayTimerViewModel vm, string countdown, int timeoutMs = 10000)
            => app.WaitUntil(() => vm.TimerStepCountdownDisplayUI == countdown, timeoutMs);

        [Fact]
        public void RowsRepeatTheStepsOverSetsAndRepsWithReadyOnlyFirstAndRestOnlyLast()
        {
            // Traced: group A with counts 2 and 2 runs Ready 5 s once, Work 10 s twice and Rest 20
            // s once, which is 45 s per outer round, so two rounds take 90 s. Group B with counts
            // 0 and 0 still yields one Hold row of 3 s, starting at 90 s. That makes END 93, plus
            // a trailing blank row at 94. SetCount reads group.round.rep.step, so the second Work
            // of round one is 1.1.2.2.
            var (_, vm) = Open(Timer(
                new MyTimerGroup(2, 2, "A", new List<MyTimerStep> { Step("Ready", 5, StepType.Ready), Step("Work", 10), Step("Rest", 20, StepType.Rest) }),
                new MyTimerGroup(0, 0, "B", new List<MyTimerStep> { Step("Hold", 3) })));

            var rows = app.Run(() => vm.MyTimerDisplaysUI.Select(r => (r.Name, r.OverallProgressCounterId, r.SetCount)).ToArray());
            Assert.Equal(new[]
            {
                ("READY", 0, "1.1.1.1"), ("WORK", 5, "1.1.1.2"), ("WORK", 15, "1.1.2.2"), ("REST", 25, "1.1.2.3"),
                ("READY", 45, "1.2.1.1"), ("WORK", 50, "1.2.1.2"), ("WORK", 60, "1.2.2.2"), ("REST", 70, "1.2.2.3"),
                ("HOLD", 90, "2.1.1.1"), ("END", 93, ""), ("", 94, "")
            }, rows);
            // The overall length is 93 s, shown as 01:33 remaining, and before Play the countdown
            // reads GO!.
            Assert.Equal((93, "01:33", "00:00", "GO!"), app.Run(() => (vm.OverallProgressCounterGraphEndValueUI, vm.RemainingTimeDisplayUI, vm.ElapsedTimeDisplayUI, vm.TimerStepCountdownDisplayUI)));
        }

        [Fact]
        public void PlayCountsEachStepDownWithAWhistleAtItsStartUntilFinish()
        {
            var (page, vm) = Open(Timer(new MyTimerGroup(1, 1, "A", new List<MyTimerStep> { Step("Ready", 1, StepType.Ready), Step("Work", 2) })));
            // The whistle count is read before Play, so only the sounds of this run are compared.
            var player = (SimpleAudioPlayerStandIn)CrossSimpleAudioPlayer.Current;
            var whistles = player.PlayCount;
            var scrolledTo = new List<string>();
            // Records each row the carousel is asked to scroll to, showing that the run moves
            // through its rows in order.
            app.Run(() => page.FindByName<CarouselView>("DisplayTimersCollectionView").ScrollToRequested += (s, e) => scrolledTo.Add(((MyTimerDisplay)e.Item).Name));

            app.Run(() => vm.PlayCommand.Execute(null));
            app.WaitUntil(() => !vm.IsPlayButtonVisible && page.FindByName<Button>("PauseButton").IsVisible);
            // With Ready at 1 s and Work at 2 s, a countdown of 00:02 means Work has just begun: 1
            // s of 3 has elapsed and 2 s remain.
            WaitFor(vm, "00:02");
            Assert.Equal(("WORK", "00:01", "00:02", Color.LightGreen), app.Run(() => (vm.CurrentTimer.Name, vm.ElapsedTimeDisplayUI, vm.RemainingTimeDisplayUI, vm.StepColor)));
            WaitFor(vm, "FINISH");

            // At the end the progress counter equals the 3 s total and the play button is offered
            // again.
            Assert.Equal(("00:00", 3, true), app.Run(() => (vm.RemainingTimeDisplayUI, vm.OverallProgressCounterUI, vm.IsPlayButtonVisible)));
            var gauge = app.Run(() => page.FindByName<Syncfusion.SfGauge.XForms.SfCircularGauge>("ProgressGauge").Scales[0]);
            Assert.Equal((3d, 3d), app.Run(() => (gauge.EndValue, gauge.Pointers[0].Value)));
            // Two step starts give at least two whistles; up to four are accepted.
            Assert.InRange(player.PlayCount - whistles, 2, 4);
            // Distinct is needed because the carousel may be asked for the same row more than
            // once.
            Assert.Equal(new[] { "READY", "WORK", "END" }, scrolledTo.Distinct());
        }

        [Fact]
        public void PauseHoldsTheSecondSkipJumpsToAStepRestartGoesBackAndLockBlocksBoth()
        {
            // Steps of 30 s leave room for the pauses and sleeps below before step One would end
            // by itself.
            var (page, vm) = Open(Timer(new MyTimerGroup(1, 1, "A", new List<MyTimerStep> { Step("One", 30), Step("Two", 30) })));

            app.Run(() => vm.PlayCommand.Execute(null));
            WaitFor(vm, "00:29");
            app.Run(() => vm.JobPauseCommand.Execute(null));
            WaitFor(vm, "PAUSE");
            var held = app.Run(() => vm.ElapsedTimeDisplayUI);
            // The job stays paused for 1.5 s; a running clock would have moved the elapsed text by
            // at least one second.
            System.Threading.Thread.Sleep(1500);
            Assert.Equal(held, app.Run(() => vm.ElapsedTimeDisplayUI));
            app.Run(() => vm.PlayCommand.Execute(null));
            // Play continues from the held position instead of restarting the step.
            WaitFor(vm, "00:28");
            Assert.Equal(held, app.Run(() => vm.ElapsedTimeDisplayUI));

            var two = app.Run(() => vm.MyTimerDisplaysUI[1]);
            // Skipping to row Two sets the elapsed time to the length of the steps before it:
            // One's 30 s, so 00:30.
            app.Run(() => vm.MyTimerStepSkipSingleTapped.Execute(two));
            app.WaitUntil(() => vm.CurrentTimer == two && vm.ElapsedTimeDisplayUI == "00:30");

            app.Run(() => vm.JobRestartCommand.Execute(null));
            // Restart goes back to the first row with nothing elapsed.
            app.WaitUntil(() => vm.CurrentTimer.Name == "ONE" && vm.ElapsedTimeDisplayUI == "00:00");

            app.Run(() => vm.JobPauseCommand.Execute(null));
            WaitFor(vm, "PAUSE");
            // With the lock on, both the skip tap and Play are ignored. After 1.5 s the countdown
            // still reads PAUSE on row ONE, and the play button is still shown.
            app.Run(() => vm.LockCommand.Execute(null));
            app.Run(() => vm.MyTimerStepSkipSingleTapped.Execute(two));
            app.Run(() => vm.PlayCommand.Execute(null));
            System.Threading.Thread.Sleep(1500);
            Assert.Equal(("PAUSE", "ONE", true), app.Run(() => (vm.TimerStepCountdownDisplayUI, vm.CurrentTimer.Name, vm.IsPlayButtonVisible)));

            // Clicking the second lock button unlocks the page, after which Play takes effect
            // again.
            app.Run(() => Ui.Click(page.FindByName<Button>("LockTwoButton")));
            app.Run(() => vm.PlayCommand.Execute(null));
            app.WaitUntil(() => !vm.IsPlayButtonVisible);
        }

        [Fact]
        public void APauseTappedInTheLastSecondDoesNotHoldTheNextRun()
        {
            // A single 2 s step. Pause is tapped at 00:01, its last second, yet the run still
            // reaches FINISH. The next Play must then count down again rather than stay held by
            // that pause.
            var (_, vm) = Open(Timer(new MyTimerGroup(1, 1, "A", new List<MyTimerStep> { Step("One", 2) })));
            app.Run(() => vm.PlayCommand.Execute(null));
            WaitFor(vm, "00:01");
            app.Run(() => vm.JobPauseCommand.Execute(null));
            WaitFor(vm, "FINISH");

            app.Run(() => vm.PlayCommand.Execute(null));
            WaitFor(vm, "00:01");
            WaitFor(vm, "FINISH");
        }

        [Fact]
        public void SleepSavesThePositionAndResumeContinuesWhereTheTimeSinceSleepPutsIt()
        {
            var (_, vm) = Open(Timer(new MyTimerGroup(1, 1, "A", new List<MyTimerStep> { Step("One", 30), Step("Two", 30) })));
            app.Run(() => vm.PlayCommand.Execute(null));
            WaitFor(vm, "00:29");

            // Sleep stores the timer id, the progress counter and the sleep time in preferences,
            // and leaves for the list. The counter is 1 to 3 s into the run at this point.
            app.Launcher.Pause();
            var saved = Preferences.Get("OverallProgressCounter", 0);
            Assert.Equal(vm.MyTimer.Id, Preferences.Get("MyTimerId", -1));
            Assert.InRange(saved, 1, 3);
            app.WaitUntil(() => Shell.Current.CurrentPage is TimersPage);

            // Forty seconds asleep put the run ten seconds into step Two.
            Preferences.Set("MyTimerDateTime", DateTime.Now.AddSeconds(-40));
            // Resume reads the stored id and time, reopens the timer at the position those give,
            // and sets the stored id to -1 so that a later resume does not reopen it.
            app.Launcher.Resume();
            app.WaitUntil(() => Shell.Current.CurrentPage is DisplayTimerPage page && page.displayTimerViewModel.CurrentTimer?.Name == "TWO");
            var resumed = app.Run(() => ((DisplayTimerPage)Shell.Current.CurrentPage).displayTimerViewModel);
            // The counter is the saved value plus the 40 s asleep, with up to 2 s allowed for the
            // resume itself: a saved 2 gives 42 to 44.
            Assert.InRange(app.Run(() => resumed.OverallProgressCounter), saved + 40, saved + 42);
            Assert.Equal(-1, Preferences.Get("MyTimerId", 0));

            // A sleep longer than what was left drops the timer.
            app.Launcher.Pause();
            app.WaitUntil(() => Shell.Current.CurrentPage is TimersPage);
            // An hour back is far past the 60 s the timer holds, so the reopened page shows the
            // timer at rest rather than running.
            Preferences.Set("MyTimerDateTime", DateTime.Now.AddHours(-1));
            app.Launcher.Resume();
            app.WaitUntil(() => Preferences.Get("MyTimerId", 0) == -1);
            var dropped = app.Run(() => ((DisplayTimerPage)Shell.Current.CurrentPage).displayTimerViewModel);
            // 1.2 s is long enough for a running countdown to leave GO!, so GO! together with a
            // visible play button means no run was started.
            System.Threading.Thread.Sleep(1200);
            Assert.Equal(("GO!", true), app.Run(() => (dropped.TimerStepCountdownDisplayUI, dropped.IsPlayButtonVisible)));
        }

        [Fact]
        public void UnlockingWithTheLockIconStaysUnlockedAfterSleepAndResume()
        {
            var (page, vm) = Open(Timer(new MyTimerGroup(1, 1, "A", new List<MyTimerStep> { Step("One", 30) })));
            app.Run(() => vm.PlayCommand.Execute(null));
            WaitFor(vm, "00:29");
            app.Run(() => vm.LockCommand.Execute(null));
            // LockCommand locks and the LockTwoButton click unlocks, so the page is unlocked when
            // the app goes to sleep.
            app.Run(() => Ui.Click(page.FindByName<Button>("LockTwoButton")));

            app.Launcher.Pause();
            app.WaitUntil(() => Shell.Current.CurrentPage is TimersPage);
            app.Launcher.Resume();
            // Resume builds a new page, so the wait looks for one other than the old page, and for
            // the stored id already cleared.
            app.WaitUntil(() => Shell.Current.CurrentPage is DisplayTimerPage shown && shown != page && Preferences.Get("MyTimerId", 0) == -1);
            Assert.False(app.Run(() => ((DisplayTimerPage)Shell.Current.CurrentPage).displayTimerViewModel.IsLocked));
        }

        [Fact]
        public void EditLeavesForTheListWhichOpensTheEditorOnThisTimer()
        {
            var (_, vm) = Open(Timer(new MyTimerGroup(1, 1, "A", new List<MyTimerStep> { Step("One", 30) })));
            app.Run(() => vm.PlayCommand.Execute(null));
            WaitFor(vm, "00:29");
            app.Run(() => vm.EditCommand.Execute(null));
            // Edit navigates away to the editor, which must be editing this same timer.
            app.WaitUntil(() => Shell.Current.CurrentPage is EditTimerPage editor && ((EditTimerViewModel)editor.BindingContext).MyTimer?.Id == vm.MyTimer.Id);

            // The job stops: no second is counted any more.
            var ticks = 0;
            // Each counted second is sent as a TimerStepCountdownDisplay message with a string
            // sender. Counting these messages over 1.5 s shows whether the job still runs.
            MessagingCenter.Subscribe<string, string>(this, "TimerStepCountdownDisplay", (_, __) => ticks++);
            System.Threading.Thread.Sleep(1500);
            MessagingCenter.Unsubscribe<string, string>(this, "TimerStepCountdownDisplay");
            Assert.Equal(0, ticks);
            Assert.True(app.Run(() => Shell.Current.CurrentPage is EditTimerPage));
        }

        [Fact]
        public void TheStatusBarTakesTheTimersColourAndTheScreenStaysOnWhileItIsShown()
        {
            // The window is taken before the timer opens, so the same window is checked before and
            // after.
            var window = app.Launcher.Activity.Window;
            var (_, vm) = Open(Timer(new MyTimerGroup(1, 1, "A", new List<MyTimerStep> { Step("One", 30) })));
            app.WaitUntil(() => window.StatusBarColor.Equals(Android.Graphics.Color.ParseColor(Color.Gold.ToHex())));
            // The light status bar style gives dark icons on the gold bar.
            Assert.Equal(Android.Views.StatusBarVisibility.Visible | (Android.Views.StatusBarVisibility)Android.Views.SystemUiFlags.LightStatusBar, window.DecorView.SystemUiVisibility);
            // The screen is kept on while the timer page is shown.
            app.WaitUntil(() => DeviceDisplay.KeepScreenOn);

            app.Run(() => vm.CancelCommand.Execute(null));
            app.WaitUntil(() => Shell.Current.CurrentPage is TimersPage && !DeviceDisplay.KeepScreenOn);
            // Leaving restores the list's status bar colour, given here as ARGB hex.
            app.WaitUntil(() => window.StatusBarColor.Equals(Android.Graphics.Color.ParseColor("#FF005a00")));
        }
    }
}
