using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using ArcheryTimers.Services;
using ArcheryTimers.ViewModels;
using SQLite;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ArcheryTimers.Tests
{
    /// <summary>
    /// One launch of the app as stubs/AndroidHost launches it, on a data folder of its own (or the
    /// one of an earlier launch, for a restart). Disposing it ends the launch as the end of the
    /// app's process would.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        static readonly List<string> Homes = new List<string>();

        static AppSession() => AppDomain.CurrentDomain.ProcessExit += (_, __) => Homes.ForEach(home =>
        {
            try
            {
                Directory.Delete(home, true);
            }
            catch (IOException)
            {
            }
        });

        public AppSession(string home = null)
        {
            Launcher.StartLooperThread();
            Launcher = new Launcher(typeof(Droid.MainActivity).Assembly);
            EndProcessState();
            if (home == null)
            {
                Homes.Add(home = Directory.CreateTempSubdirectory("archerytimers-").FullName);
            }

            Home = home;
            Environment.SetEnvironmentVariable("HOME", Home);
            Launcher.Launch();
        }

        public string Home { get; }

        public Launcher Launcher { get; }

        public Shell Shell => Run(() => Shell.Current);

        /// <summary>Runs work on the main looper, as a user's touch would, and gives its result.</summary>
        public T Run<T>(Func<T> work)
        {
            if (Android.OS.Looper.MainLooper.IsCurrentThread)
            {
                return work();
            }

            var run = Task.Run(() => Launcher.Run(work));
            if (!run.Wait(30000))
            {
                throw new TimeoutException("The main looper stayed busy.");
            }

            return run.Result;
        }

        public void Run(Action work) => Launcher.Run(work);

        /// <summary>The page the Shell shows at the root of its first tab.</summary>
        public T RootPage<T>() where T : Page
            => Run(() => (T)((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).Page);

        /// <summary>
        /// Waits for the timer list of a first launch to load, and leaves the log consent page
        /// that opens over it.
        /// </summary>
        public TimersViewModel OpenTimerList()
        {
            var list = RootPage<Views.TimersPage>();
            var viewModel = Run(() => (TimersViewModel)list.BindingContext);
            WaitUntil(() => viewModel.MyTimers.Count == 4 && Launcher.ShownPage is Views.SettingsRequestLogConsent, what: () => $"{viewModel.MyTimers.Count} timers");
            Run(() => Shell.Current.GoToAsync(".."));
            WaitUntil(() => Launcher.ShownPage == list);
            return viewModel;
        }

        /// <summary>Waits until the condition, checked on the main looper, holds.</summary>
        public void WaitUntil(Func<bool> condition, int timeoutMs = 10000, Func<string> what = null)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException($"The app did not reach the expected state; it shows {Launcher.ShownPage} {(what == null ? "" : Run(what))}.");
                }

                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Launcher.Pause();
            // What the app still has queued ends with its process: let it run out (sleep leaves a
            // running timer for the list, which reloads), then drop it, so none of it reaches the
            // next launch's data.
            Thread.Sleep(300);
            var list = RootPage<Views.TimersPage>().BindingContext as TimersViewModel;
            SpinWait.SpinUntil(() => Run(() => !(Shell.Current?.CurrentPage is Views.DisplayTimerPage) && list?.IsBusy != true), 5000);
            Thread.Sleep(200);
            EndProcessState();
        }

        /// <summary>Drops what a process of the app keeps in memory: its shown popups and its database connection.</summary>
        void EndProcessState()
        {
            Run(() => Popup.Shown.Clear());
            var db = typeof(DataStore).GetField("_db", BindingFlags.NonPublic | BindingFlags.Static);
            (db.GetValue(null) as SQLiteAsyncConnection)?.CloseAsync().Wait();
            db.SetValue(null, null);
        }
    }
}
