// Stand-in for Xamarin.Essentials Preferences and VersionTracking (the served package throws for
// them off a device). Preferences persist in an XML file in the app's data folder, as Android's
// shared preferences do; VersionTracking is computed from them at each launch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only int, bool, string and DateTime values in the default store are handled here;
    /// Xamarin.Essentials also has double, float and long overloads, shared names, ContainsKey,
    /// Remove and Clear.
    /// </summary>
    public static class Preferences
    {
        static readonly object Gate = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "shared_prefs.xml");

        public static int Get(string key, int defaultValue) => Read(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, bool.Parse);

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, s => s);

        public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue, s => DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture)));

        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, bool value) => Write(key, value.ToString());

        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, DateTime value) => Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

        static T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (Gate)
            {
                return Load().TryGetValue(key, out var text) ? parse(text) : defaultValue;
            }
        }

        static void Write(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }

                new XElement("map", values.Select(p => new XElement("entry", new XAttribute("name", p.Key), p.Value))).Save(FilePath);
            }
        }

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? XElement.Load(FilePath).Elements("entry").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
            : new Dictionary<string, string>();
    }

    /// <summary>
    /// Only the two first-launch flags exist here, and Track is internal; Xamarin.Essentials also
    /// gives the current, previous and first-installed versions and builds and the version history.
    /// </summary>
    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";
        static bool _tracked;
        static bool _isFirstLaunchEver;
        static bool _isFirstLaunchForCurrentVersion;

        public static bool IsFirstLaunchEver
        {
            get
            {
                EnsureTracked();
                return _isFirstLaunchEver;
            }
        }

        public static bool IsFirstLaunchForCurrentVersion
        {
            get
            {
                EnsureTracked();
                return _isFirstLaunchForCurrentVersion;
            }
        }

        static void EnsureTracked()
        {
            if (!_tracked)
            {
                Track();
            }
        }

        /// <summary>Records this launch's version; called once per launch of the app.</summary>
        internal static void Track()
        {
            _tracked = true;
            var versions = Preferences.Get(VersionsKey, "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            _isFirstLaunchEver = versions.Count == 0;
            _isFirstLaunchForCurrentVersion = !versions.Contains(AppInfo.VersionString);
            if (_isFirstLaunchForCurrentVersion)
            {
                versions.Add(AppInfo.VersionString);
                Preferences.Set(VersionsKey, string.Join("|", versions));
            }
        }
    }
}
