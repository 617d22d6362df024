// Stand-in for Microsoft.AppCenter Analytics and Crashes (a server service that cannot be had
// here). Analytics is off until consent is given, and the choice persists in the app's data
// folder; events and errors are recorded and printed instead of being sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static string SettingPath(string name)
            => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), name);
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static string EnabledPath => AppCenter.SettingPath("appcenter_analytics_enabled");

        /// <summary>Every event tracked while analytics was on, in order.</summary>
        public static List<string> TrackedEvents { get; } = new List<string>();

        public static Task<bool> IsEnabledAsync() => Task.FromResult(File.Exists(EnabledPath) && File.ReadAllText(EnabledPath) == bool.TrueString);

        public static Task SetEnabledAsync(bool enabled)
        {
            File.WriteAllText(EnabledPath, enabled.ToString());
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name)
        {
            if (!IsEnabledAsync().Result)
            {
                return;
            }

            lock (TrackedEvents)
            {
                TrackedEvents.Add(name);
            }

            Console.WriteLine($"Analytics: {name}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>Every error tracked, in order.</summary>
        public static List<Exception> TrackedErrors { get; } = new List<Exception>();

        public static void TrackError(Exception exception)
        {
            lock (TrackedErrors)
            {
                TrackedErrors.Add(exception);
            }

            Console.WriteLine($"Crashes: {exception.GetType().Name}: {exception.Message}");
        }
    }
}
