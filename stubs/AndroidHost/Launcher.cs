// The stand-in for what Android does to launch the head: it finds the [Application] class and the
// MainLauncher activity in the head's assembly, creates them and runs their lifecycle on the main
// looper, and tells which page is shown. It does nothing more.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Xamarin.CommunityToolkit.UI.Views;

namespace AndroidHost
{
    public sealed class Launcher
    {
        readonly Assembly _head;
        readonly Handler _main = new Handler(Looper.MainLooper);

        public Launcher(Assembly head) => _head = head;

        public Activity Activity { get; private set; }

        /// <summary>Runs the main looper on a thread of its own, for a host that keeps its own thread.</summary>
        public static void StartLooperThread()
        {
            if (Looper.MainLooper.Thread == null)
            {
                new Thread(Looper.Loop) { IsBackground = true, Name = "main" }.Start();
                SpinWait.SpinUntil(() => Looper.MainLooper.Thread != null);
            }
        }

        /// <summary>Runs work on the main looper and waits for its result.</summary>
        public T Run<T>(Func<T> work)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                return work();
            }

            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            _main.Post(() =>
            {
                try
                {
                    result.SetResult(work());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Run(Action work) => Run(() =>
        {
            work();
            return true;
        });

        /// <summary>Creates the application and its launcher activity, then starts and resumes it.</summary>
        public void Launch() => Run(() =>
        {
            // Android makes the app's data folder when it installs the app.
            if (Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) == "")
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
            }

            var types = _head.GetTypes();
            var applicationType = types.Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var activityType = types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

            var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();

            Activity = (Activity)Activator.CreateInstance(activityType);
            Activity.PerformCreate(null);
            Activity.PerformResume();
        });

        /// <summary>The activity leaves the screen: the app goes to sleep.</summary>
        public void Pause() => Run(() => Activity?.PerformPause());

        /// <summary>The activity comes back: the app resumes.</summary>
        public void Resume() => Run(() => Activity?.PerformResume());

        /// <summary>What the user sees on top: a popup, a modal page or the Shell's current page.</summary>
        public object ShownPage => Run(() =>
        {
            if (Popup.Shown.Count > 0)
            {
                return (object)Popup.Shown.Last();
            }

            var main = Xamarin.Forms.Application.Current?.MainPage;
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            return modal ?? (main as Xamarin.Forms.Shell)?.CurrentPage ?? main;
        });
    }
}
