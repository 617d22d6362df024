// The start: launches the Android head ("ArcheryTimers.Droid", or the assembly named as the first
// argument) on the main looper and prints a line whenever the page shown changes. End of input or
// Ctrl+C pauses the activity (the app goes to sleep) and stops.
using System;
using System.Reflection;
using System.Threading;
using Android.OS;
using AndroidHost;

var launcher = new Launcher(Assembly.Load(args.Length > 0 ? args[0] : "ArcheryTimers.Droid"));
var main = new Handler(Looper.MainLooper);
var stopping = 0;

void Stop()
{
    if (Interlocked.Exchange(ref stopping, 1) == 0)
    {
        main.Post(() =>
        {
            launcher.Pause();
            Console.WriteLine("Stopped.");
            Looper.MainLooper.Quit();
        });
    }
}

Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    Stop();
};

new Thread(() =>
{
    while (Console.ReadLine() != null)
    {
    }

    Stop();
}) { IsBackground = true }.Start();

string shown = null;

void WatchShownPage()
{
    var name = launcher.ShownPage?.GetType().Name;
    if (name != shown)
    {
        shown = name;
        Console.WriteLine($"Page shown: {name}");
    }

    main.PostDelayed(WatchShownPage, 100);
}

main.Post(() =>
{
    launcher.Launch();
    WatchShownPage();
});
Looper.Loop();
