// Stand-in for Xamarin.Essentials AppInfo, DeviceInfo, DeviceDisplay, Launcher and Email (the
// served package throws for them off a device). The device is Android; there is no browser or
// mail app, so Launcher and Email record what they are asked and print it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>The app's assembly, set when the platform starts it.</summary>
        internal static Assembly AppAssembly { get; set; }

        public static Version Version => AppAssembly?.GetName().Version ?? new Version(1, 0, 0, 0);

        public static string VersionString => Version.ToString(3);
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Model => "Headless stand-in";

        public static string Manufacturer => "stubs/AndroidHost";

        public static Version Version => new Version(13, 0);
    }

    public static partial class DeviceDisplay
    {
        public static bool KeepScreenOn
        {
            get => GetKeepScreenOn();
            set => SetKeepScreenOn(value);
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public static class Launcher
    {
        /// <summary>Every Uri the app asked to open, in order.</summary>
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri != null);

        public static Task OpenAsync(Uri uri)
        {
            Opened.Add(uri);
            Console.WriteLine($"Launcher: open {uri}");
            return Task.CompletedTask;
        }
    }

    public enum EmailBodyFormat
    {
        PlainText,
        Html
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }

        public List<string> To { get; set; } = new List<string>();

        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        /// <summary>Whether the device has a mail composer; the stand-in's own switch.</summary>
        public static bool IsComposeSupported { get; set; } = true;

        /// <summary>Every message handed to the composer, in order.</summary>
        public static List<EmailMessage> Composed { get; } = new List<EmailMessage>();

        public static Task ComposeAsync(EmailMessage message)
        {
            if (!IsComposeSupported)
            {
                throw new FeatureNotSupportedException("No mail app is installed.");
            }

            Composed.Add(message);
            Console.WriteLine($"Email: to {string.Join(", ", message.To)}, subject '{message.Subject}' ({message.BodyFormat})");
            return Task.CompletedTask;
        }
    }
}
