/*
 * Drives the timer list page through a running app session. Each test finds a timer by name in the
 * list's view model, acts on built rows, swipe items, buttons and popups through Ui, and then
 * waits for the page or state that action should reach. View access goes through app.Run, and each
 * step that opens a page or popup waits for it with Shown or WaitUntil before the next step
 * starts. xUnit builds one instance per test, so the constructor opens the list for each test and
 * Dispose ends that test's session. The review tests count the store's recorded "review" requests
 * around runs and set the Usage and LastStoreReviewDate preferences.
 */
using System;
using System.Linq;
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;
using ArcheryTimers.Views;
using Plugin.StoreReview;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ArcheryTimers.Tests
{
    public class TimerListTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own session, so tests start from separate sessions.
        /// </summary>
        readonly AppSession app = new AppSession();
        readonly TimersPage list;
        readonly TimersViewModel viewModel;

        public TimerListTests()
        {
            list = app.RootPage<TimersPage>();
            viewModel = app.OpenTimerList();
        }

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Single throws if the name is missing or appears twice, so a test stops at once when the
        /// list is not what it expects.
        /// </summary>
        MyTimer Timer(string name) => app.Run(() => viewModel.MyTimers.Single(t => t.Name == name));

        /// <summary>
        /// The list is looked up again on each use, as the first CollectionView under the list
        /// page.
        /// </summary>
        CollectionView ItemsList => app.Run(() => Ui.Find<CollectionView>(list));

        /// <summary>
        /// Builds a new row for the timer from the list's template and takes its right-hand swipe
        /// item with the given text. It throws unless exactly one item matches.
        /// </summary>
        SwipeItem Swipe(MyTimer timer, string text)
            => app.Run(() => ((SwipeView)Ui.Row(ItemsList, timer)).RightItems.OfType<SwipeItem>().Single(i => i.Text == text));

        /// <summary>
        /// Selecting the item is how the list is made to open a timer, as a tap would.
        /// </summary>
        void Tap(MyTimer timer) => app.Run(() => ItemsList.SelectedItem = timer);

        void Back()
        {
            // Going to ".." pops back, and the wait makes sure the list is shown again before the
            // caller goes on.
            app.Run(() => Shell.Current.GoToAsync(".."));
            app.WaitUntil(() => app.Launcher.ShownPage == list);
        }

        /// <summary>Runs a timer from the list, agreeing to the identifiers prompt while ads are off, and comes back.</summary>
        DisplayTimerPage Run(MyTimer timer)
        {
            Tap(timer);
            app.WaitUntil(() => Shell.Current.CurrentPage is DisplayTimerPage);
            // The prompt is not always shown, so its button is clicked only when the prompt is the
            // shown page.
            if (app.Launcher.ShownPage is MobileIdentifiersPrompt prompt)
            {
                app.Run(() => Ui.Click(Ui.Find<Button>(prompt)));
            }

            return app.Run(() => (DisplayTimerPage)Shell.Current.CurrentPage);
        }

        T Shown<T>() where T : class
        {
            // Waits until the launcher shows a page of type T and then returns that page.
            app.WaitUntil(() => app.Launcher.ShownPage is T);
            return (T)app.Launcher.ShownPage;
        }

        [Fact]
        public void TappingATimerRunsIt()
        {
            var power = Timer("Power SPT Timer");
            var row = app.Run(() => Ui.Row(ItemsList, power));
            // The built row should paint the Power timer's frame cornflower blue with white text.
            Assert.Equal((Color.CornflowerBlue, Color.White), app.Run(() => (Ui.Find<Frame>(row).BackgroundColor, Ui.Find<Label>(row).TextColor)));

            var display = Run(power);
            // The display page's view model fills in its timer after the page opens, so the test
            // waits for the id.
            app.WaitUntil(() => display.displayTimerViewModel.MyTimer?.Id == power.Id);
        }

        [Fact]
        public void AddingABuiltInOpensTheEditorFilledFromItAndSavingListsItFirst()
        {
            // The add button is found by its text, which is the PlusCircle resource.
            app.Run(() => Ui.Click(Ui.Find<Button>(list, b => b.Text == (string)Application.Current.Resources["PlusCircle"])));
            var popup = Shown<TimersPagePopup>();
            var offered = app.Run(() => ((TimersPagePopupViewModel)popup.BindingContext).MyTimers);
            // The popup offers the built-ins in the reverse of the list's order.
            Assert.Equal(new[] { "Holding SPT Timer", "Power SPT Timer", "Flexibility SPT Timer", "Bow Raise SPT Timer" }, offered.Select(t => t.Name));

            // Index 2 is Flexibility SPT Timer in the order asserted above.
            app.Run(() => Ui.Find<CollectionView>(popup).SelectedItem = offered[2]);
            var editor = Shown<EditTimerPage>();
            var editing = app.Run(() => (EditTimerViewModel)editor.BindingContext);
            app.WaitUntil(() => editing.MyTimer != null);
            Assert.True(editing.IsNew);
            Assert.Equal("Flexibility SPT Timer", app.Run(() => editing.MyTimer.Name));
            // No popup is left open once the editor shows.
            Assert.Empty(Popup.Shown);

            app.Run(() => editing.SaveCommand.Execute(null));
            // Saving brings the list back, and the list then holds five timers.
            app.WaitUntil(() => app.Launcher.ShownPage == list && viewModel.MyTimers.Count == 5);
            var added = app.Run(() => viewModel.MyTimers[0]);
            // On a fresh store with four timers, the copy goes to the top and takes id 5.
            Assert.Equal(("Flexibility SPT Timer", 5), (added.Name, added.Id));
        }

        [Fact]
        public void InfoShowsTheTimerInItsColoursAndItsEditButtonOpensTheEditor()
        {
            var power = Timer("Power SPT Timer");
            app.Run(() => Ui.Activate(Swipe(power, "Info")));
            var info = Shown<TimersPageInfoPopup>();
            var shown = app.Run(() => (TimersPageInfoPopupViewModel)info.BindingContext);
            Assert.Equal((power.Name, power.Description, power.Equipment), (shown.MyTimer.Name, shown.MyTimer.Description, shown.MyTimer.Equipment));
            // These are the same colours the list row uses for this timer.
            Assert.Equal((Color.CornflowerBlue, Color.White), (shown.TimerColor, shown.TimerTextColor));

            // The edit button is found by its StyleId.
            app.Run(() => Ui.Click(Ui.Find<Button>(info, b => b.StyleId == "EditButton")));
            var editor = Shown<EditTimerPage>();
            var editing = app.Run(() => (EditTimerViewModel)editor.BindingContext);
            app.WaitUntil(() => editing.MyTimer?.Id == power.Id);
            Assert.Empty(Popup.Shown);
        }

        [Fact]
        public void SwipeEditOpensTheEditorOnThatTimer()
        {
            var holding = Timer("Holding SPT Timer");
            app.Run(() => Ui.Activate(Swipe(holding, "Edit")));
            var editing = app.Run(() => (EditTimerViewModel)Shown<EditTimerPage>().BindingContext);
            app.WaitUntil(() => editing.MyTimer?.Id == holding.Id);
            // Opening an existing timer, unlike adding one from the popup, does not mark it as
            // new.
            Assert.False(editing.IsNew);
        }

        [Fact]
        public void DeleteAsksFirstAndOnlyYesDeletes()
        {
            var bowRaise = Timer("Bow Raise SPT Timer");

            app.Run(() => Ui.Activate(Swipe(bowRaise, "Delete")));
            var confirm = Shown<ConfirmDeletionPopup>();
            Assert.Equal("Bow Raise SPT Timer", app.Run(() => confirm.FindByName<Span>("NameSpan").Text));
            // The first grid with a gesture recognizer cancels. The count check after the light
            // dismiss shows that neither cancel removed the timer.
            app.Run(() => Ui.Tap(Ui.Find<Grid>(confirm, g => g.GestureRecognizers.Count > 0)));
            app.WaitUntil(() => Popup.Shown.Count == 0);

            app.Run(() => Ui.Activate(Swipe(bowRaise, "Delete")));
            app.Run(() => Shown<ConfirmDeletionPopup>().LightDismiss());
            app.WaitUntil(() => Popup.Shown.Count == 0);
            Assert.Equal(4, app.Run(() => viewModel.MyTimers.Count));

            app.Run(() => Ui.Activate(Swipe(bowRaise, "Delete")));
            // The popup's first button confirms the deletion.
            app.Run(() => Ui.Click(Ui.Find<Button>(Shown<ConfirmDeletionPopup>())));
            app.WaitUntil(() => viewModel.MyTimers.Count == 3);
            Assert.DoesNotContain("Bow Raise SPT Timer", app.Run(() => viewModel.MyTimers.Select(t => t.Name)));
            // Reading the data store directly also gives three, so the deletion reached storage
            // and not only the list.
            Assert.Equal(3, viewModel.DataStore.GetTimersAsync().GetAwaiter().GetResult().Count());
        }

        [Fact]
        public void AReviewIsAskedAfterMoreThanFiveRunsOverAWeekThenNotForSixMonths()
        {
            var store = (StoreReviewStandIn)CrossStoreReview.Current;
            var holding = Timer("Holding SPT Timer");
            int Reviews() => store.Requests.Count(r => r == "review");
            var before = Reviews();

            // Reads Usage before the run and waits for it to rise by one after coming back, so
            // each run is counted before the next starts.
            void Run()
            {
                var usage = Preferences.Get("Usage", 0);
                // The prefix is needed because the local Run hides the method of the same name.
                this.Run(holding);
                Back();
                app.WaitUntil(() => Preferences.Get("Usage", 0) == usage + 1);
            }

            // Five runs, the first eight days ago: not yet more than five.
            for (var i = 0; i < 5; i++)
            {
                Run();
            }

            Assert.Equal(5, Preferences.Get("Usage", 0));
            // Moving the date eight days back after five runs puts the next run more than a week
            // after it.
            Preferences.Set("LastStoreReviewDate", DateTime.Now.AddDays(-8));
            Assert.Equal(before, Reviews());

            // The sixth run, over a week after the first: the review is asked once.
            Run();
            Assert.Equal(before + 1, Reviews());

            // Not again for six months.
            Run();
            Assert.Equal(before + 1, Reviews());
            // After the request, the stored date lies more than five months ahead.
            Assert.True(Preferences.Get("LastStoreReviewDate", DateTime.MinValue) > DateTime.Now.AddMonths(5));
        }

        [Fact]
        public void AReviewIsNotAskedWithinTheFirstWeek()
        {
            var store = (StoreReviewStandIn)CrossStoreReview.Current;
            var before = store.Requests.Count(r => r == "review");
            // Usage is already well over five, so only the date six days back can keep the review
            // from being asked.
            Preferences.Set("Usage", 9);
            Preferences.Set("LastStoreReviewDate", DateTime.Now.AddDays(-6));
            Run(Timer("Holding SPT Timer"));
            Back();
            // Usage going from 9 to 10 shows the run was counted.
            app.WaitUntil(() => Preferences.Get("Usage", 0) == 10);
            Assert.Equal(before, store.Requests.Count(r => r == "review"));
        }
    }
}
