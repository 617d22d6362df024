/*
 * Checks that a fresh app session lists the four built-in timers in order, and that a second
 * session opened on the first one's home lists the same four. ListedTimers reads the names from
 * the list page's view model on the app thread.
 */
using System.Linq;
using ArcheryTimers.ViewModels;
using ArcheryTimers.Views;
using Xunit;

namespace ArcheryTimers.Tests
{
    public class StartTests
    {
        static readonly string[] BuiltIns = { "Bow Raise SPT Timer", "Flexibility SPT Timer", "Power SPT Timer", "Holding SPT Timer" };

        static string[] ListedTimers(AppSession app)
        {
            var list = app.RootPage<TimersPage>();
            var viewModel = app.Run(() => (TimersViewModel)list.BindingContext);
            // Names are read only once at least four have loaded, so a list still filling in is
            // not compared.
            app.WaitUntil(() => viewModel.MyTimers.Count >= 4);
            return app.Run(() => viewModel.MyTimers.Select(t => t.Name).ToArray());
        }

        [Fact]
        public void FirstLaunchOpensTheListWithTheFourBuiltInsAndARestartKeepsThem()
        {
            string home;
            using (var app = new AppSession())
            {
                home = app.Home;
                Assert.Equal(BuiltIns, ListedTimers(app));
            }

            // Passing the earlier home reopens the app on the data the first session left.
            using (var again = new AppSession(home))
            {
                Assert.Equal(BuiltIns, ListedTimers(again));
            }
        }
    }
}
