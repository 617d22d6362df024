/*
 * Exercises the timer editor on a launched app. Each test starts editing one of the list's timers
 * through the list's own command. It changes fields through the view model or through controls
 * built from the editor's data templates, saves or leaves, and reads back what the data store
 * holds. The templates are instantiated and bound by hand, so text set in their entries passes
 * through the same bindings a shown row uses. Colour popups are found in Popup.Shown. The rename
 * prompt is answered by a MessagingCenter subscription.
 */
using System;
using System.Linq;
using ArcheryTimers.Models;
using ArcheryTimers.ViewModels;
using ArcheryTimers.Views;
using Syncfusion.SfNumericTextBox.XForms;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace ArcheryTimers.Tests
{
    public class EditTimerTests : IDisposable
    {
        readonly AppSession app = new AppSession();
        readonly TimersViewModel list;

        public EditTimerTests() => list = app.OpenTimerList();

        public void Dispose() => app.Dispose();

        (EditTimerPage, EditTimerViewModel) Edit(MyTimer timer)
        {
            // Matching the id keeps the wait from accepting an editor that is open on some other
            // timer.
            app.Run(() => list.EditMyTimerCommand.Execute(timer));
            app.WaitUntil(() => Shell.Current.CurrentPage is EditTimerPage page && ((EditTimerViewModel)page.BindingContext).MyTimer?.Id == timer.Id);
            var editor = app.Run(() => (EditTimerPage)Shell.Current.CurrentPage);
            return (editor, (EditTimerViewModel)editor.BindingContext);
        }

        /// <summary>
        /// Reads from the store rather than the view model, so the checks see what was persisted.
        /// GetTimerAsync throws for a missing id, which the trash test relies on.
        /// </summary>
        MyTimer Saved(int id) => list.DataStore.GetTimerAsync(id).GetAwaiter().GetResult();

        /// <summary>
        /// Builds the content a collection view would show for one item and binds it to that item,
        /// so that edits in it reach the view model.
        /// </summary>
        static View Template(DataTemplate template, object context)
        {
            var view = (View)template.CreateContent();
            view.BindingContext = context;
            return view;
        }

        void PickColour(Button paintbrush, Color swatch)
        {
            app.Run(() => Ui.Click(paintbrush));
            // Single both fetches the popup and asserts that exactly one is open.
            var popup = (EditTimerPagePaintbrushPopup)Popup.Shown.Single();
            app.Run(() => Ui.Click(Ui.Find<Button>(popup, b => b.BackgroundColor == swatch)));
            // The swatch click only sets the popup's colour; the Check click commits it and closes
            // the popup, leaving none shown.
            Assert.Equal(swatch, app.Run(() => ((Views.ArcheryTimers.ViewModels.EditTimerPagePaintbrushPopupViewModel)popup.BindingContext).BackgroundColor));
            app.Run(() => Ui.Click(Ui.Find<Button>(popup, b => b.Text == (string)Application.Current.Resources["Check"])));
            Assert.Empty(Popup.Shown);
        }

        [Fact]
        public void EditsOfTheTimerItsSetsAndStepsAreSavedAndReadBackAfterARestart()
        {
            var power = list.MyTimers.Single(t => t.Name == "Power SPT Timer");
            var (editor, vm) = Edit(power);
            var timers = app.Run(() => editor.FindByName<CollectionView>("TimersCollectionView"));
            var group = app.Run(() => vm.TimerGroups[1]);
            var step = app.Run(() => group.TimerSteps[1]);

            app.Run(() =>
            {
                // The header template is bound to the editor's view model and holds the timer's
                // own fields.
                var header = Template(timers.HeaderTemplate, vm);
                Ui.Find<Entry>(header, e => e.StyleId == "MyTimerNameEntry").Text = "My Power";
                Ui.Find<Editor>(header, e => e.Placeholder == "Notes").Text = "Notes here";
                Ui.Find<Editor>(header, e => e.Placeholder == "Equipment").Text = "A band";
                PickColour(Ui.Find<Button>(header, b => b.StyleId == "MyTimerPaintBrushButton"), Color.Orange);

                var groupHeader = Template(timers.GroupHeaderTemplate, group);
                // The bold label numbers the groups from 1, so the second group shows 2.
                Assert.Equal("2", Ui.Find<Label>(groupHeader, l => l.FontAttributes == FontAttributes.Bold).Text);
                Ui.Find<Entry>(groupHeader, e => e.Placeholder == "Exercise").Text = "Power sets";
                // The group header's numeric box holds the set count, 3 here, saved as SetCount.
                Ui.Find<SfNumericTextBox>(groupHeader).Value = 3;

                var row = Template(timers.ItemTemplate, step);
                Ui.Find<Entry>(row, e => e.Placeholder == "Step").Text = "Pull";
                // The mm:ss text is converted to seconds: 01:30 becomes 90.
                Ui.Find<Entry>(row, e => e.Placeholder == "mm:ss").Text = "01:30";
                // A numeric box on a step row holds its group's rep count: 4 entered on the first
                // step's row is saved as the group's RepCount of 4.
                Ui.Find<SfNumericTextBox>(Template(timers.ItemTemplate, group.TimerSteps[0])).Value = 4;
                // Picking the blue swatch also gives the step white text, as the saved check
                // expects, while the orange timer keeps black text.
                PickColour(Ui.Find<Button>(row, b => b.Text == (string)Application.Current.Resources["PaintBrush"]), Color.CornflowerBlue);
                Assert.True(Ui.Find<Label>(row, l => l.Text == "Rep").IsVisible);
            });

            // Save writes the timer and returns to the list.
            app.Run(() => Ui.Click(Ui.Find<Button>(editor, b => b.Text == (string)Application.Current.Resources["SaveSolid"])));
            app.WaitUntil(() => Shell.Current.CurrentPage is TimersPage);

            void AssertSaved(MyTimer saved)
            {
                Assert.Equal(("My Power", "Notes here", "A band", Color.Orange.ToHex(), Color.Black.ToHex()),
                    (saved.Name, saved.Description, saved.Equipment, saved.TimerColor, saved.TimerTextColor));
                var savedGroup = saved.MyTimerGroups[1];
                Assert.Equal(("Power sets", 3, 4), (savedGroup.SetName, savedGroup.SetCount, savedGroup.RepCount));
                var savedStep = savedGroup.TimerSteps[1];
                Assert.Equal(("Pull", 90, Color.CornflowerBlue.ToHex(), Color.White.ToHex()), (savedStep.Name, savedStep.Duration, savedStep.StepColor, savedStep.StepTextColor));
            }

            // The first check reads the store in this launch. Disposing then ends the launch and
            // closes its database, and a new session on the same home reads the same files, so the
            // second check covers what a fresh process loads.
            AssertSaved(Saved(power.Id));
            var home = app.Home;
            app.Dispose();
            using var again = new AppSession(home);
            var listAgain = again.Run(() => (TimersViewModel)again.RootPage<TimersPage>().BindingContext);
            // The list must finish loading its four timers before the edited one can be found in
            // it.
            again.WaitUntil(() => listAgain.MyTimers.Count == 4);
            AssertSaved(again.Run(() => listAgain.MyTimers.Single(t => t.Id == power.Id)));
        }

        [Fact]
        public void AStepsDurationTypedKeyByKeyIsStoredAndATypoChangesNothing()
        {
            var (editor, vm) = Edit(list.MyTimers[0]);
            var step = app.Run(() => vm.TimerGroups[0].TimerSteps[0]);
            app.Run(() =>
            {
                var box = Ui.Find<Entry>(Template(editor.FindByName<CollectionView>("TimersCollectionView").ItemTemplate, step), e => e.Placeholder == "mm:ss");
                // Typed one key at a time, the text runs 1, 1:, 1:0, 1:05, and each change passes
                // through the binding. The last gives 65 s, and the field is rewritten as 01:05.
                box.Text = "1";
                foreach (var key in ":05")
                {
                    box.Text += key;
                }

                Assert.Equal((65, "01:05"), (step.Duration, box.Text));
                // A text that does not parse leaves the stored duration at its last valid value.
                box.Text += "x";
                Assert.Equal(65, step.Duration);
            });
        }

        [Fact]
        public void SaveNeedsANameAndAGroup()
        {
            var (editor, vm) = Edit(list.MyTimers[0]);
            var save = app.Run(() => Ui.Find<Button>(editor, b => b.Text == (string)Application.Current.Resources["SaveSolid"]));
            Assert.True(app.Run(() => save.IsEnabled));

            // A name of only spaces counts as no name, so Save is disabled.
            app.Run(() => vm.MyTimer.Name = "  ");
            Assert.False(app.Run(() => save.IsEnabled));
            app.Run(() => vm.MyTimer.Name = "Named");
            Assert.True(app.Run(() => save.IsEnabled));

            var groups = app.Run(() => vm.MyTimer.MyTimerGroups);
            // An empty list and a null list of groups both block saving.
            app.Run(() => vm.MyTimer.MyTimerGroups = new System.Collections.Generic.List<MyTimerGroup>());
            Assert.False(app.Run(() => vm.SaveCommand.CanExecute(null)));
            app.Run(() => vm.MyTimer.MyTimerGroups = null);
            Assert.False(app.Run(() => vm.SaveCommand.CanExecute(null)));
            app.Run(() => vm.MyTimer.MyTimerGroups = groups);
            Assert.True(app.Run(() => vm.SaveCommand.CanExecute(null)));
            // A view model created without a timer cannot save.
            Assert.False(new EditTimerViewModel().SaveCommand.CanExecute(null));
        }

        [Fact]
        public void SavingAnExistingTimerUpdatesItAndLeavingUnsavedSavesTheEdits()
        {
            var holding = list.MyTimers.Single(t => t.Name == "Holding SPT Timer");
            var (_, vm) = Edit(holding);
            // An existing timer is not new, so saving it updates it.
            Assert.False(vm.IsNew);
            app.Run(() => vm.MyTimer.Name = "Held");
            // Going back without pressing Save still writes the edit. The write runs
            // asynchronously, hence the polling read below.
            app.Run(() => Shell.Current.GoToAsync(".."));
            app.WaitUntil(() => Shell.Current.CurrentPage is TimersPage);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Saved(holding.Id).Name == "Held", 10000));
            // Still four timers: the existing row was updated, not added again as a copy.
            Assert.Equal(4, list.DataStore.GetTimersAsync().GetAwaiter().GetResult().Count());
        }

        [Fact]
        public void SaveAndPlaySavesAndRunsTheSavedTimer()
        {
            var (editor, vm) = Edit(list.MyTimers[1]);
            app.Run(() => vm.MyTimer.Name = "Play me");
            // Save and play stores the edit and then opens the timer page on the saved timer.
            app.Run(() => Ui.Click(editor.FindByName<Button>("SaveAndPlayButton")));
            app.WaitUntil(() => Shell.Current.CurrentPage is DisplayTimerPage page && page.displayTimerViewModel.MyTimer?.Name == "Play me");
            Assert.Equal("Play me", Saved(vm.MyTimer.Id).Name);
        }

        [Fact]
        public void TheTrashButtonDeletesOnlyAfterYes()
        {
            var bowRaise = list.MyTimers.Single(t => t.Name == "Bow Raise SPT Timer");
            var (editor, _) = Edit(bowRaise);
            app.Run(() => Ui.Click(editor.FindByName<Button>("DeleteTimer")));
            app.WaitUntil(() => app.Launcher.ShownPage is ConfirmDeletionPopup);
            // The popup's tappable grid is the choice that keeps the timer: tapping it closes the
            // popup and nothing is deleted.
            app.Run(() => Ui.Tap(Ui.Find<Grid>((Popup)app.Launcher.ShownPage, g => g.GestureRecognizers.Count > 0)));
            app.WaitUntil(() => app.Launcher.ShownPage == editor);
            Assert.Equal("Bow Raise SPT Timer", Saved(bowRaise.Id).Name);

            app.Run(() => Ui.Click(editor.FindByName<Button>("DeleteTimer")));
            app.WaitUntil(() => app.Launcher.ShownPage is ConfirmDeletionPopup);
            // The popup's first button confirms. The list then shows three timers and the store no
            // longer finds the id.
            app.Run(() => Ui.Click(Ui.Find<Button>((Popup)app.Launcher.ShownPage)));
            app.WaitUntil(() => Shell.Current.CurrentPage is TimersPage && list.MyTimers.Count == 3);
            Assert.Throws<InvalidOperationException>(() => Saved(bowRaise.Id));
        }

        [Fact]
        public void TheRepeatButtonRenamesItsGroup()
        {
            var (editor, vm) = Edit(list.MyTimers[0]);
            var group = app.Run(() => vm.TimerGroups[0]);
            // Pages enabled on the platform send their prompts as messages, so SetResult here acts
            // as the user typing Renamed. The unsubscribe in finally keeps later tests' prompts
            // from being answered.
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, prompt) => prompt.SetResult("Renamed"));
            try
            {
                app.Run(() => Ui.Click(Ui.Find<Button>(Template(editor.FindByName<CollectionView>("TimersCollectionView").GroupHeaderTemplate, group),
                    b => b.Text == (string)Application.Current.Resources["Repeat"])));
                app.WaitUntil(() => group.SetName == "Renamed");
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            }
        }
    }
}
