// Stand-in for Xamarin.Forms.Platform.Android (the renderers' platform, which needs an Android
// device). Forms.Init installs headless platform services: the main thread is the main looper,
// with its timers and animation ticker, the app's assemblies, a plain text measure and
// RuntimePlatform "Android". As ReactiveUI's Android build does, RxApp.MainThreadScheduler posts to
// the main looper. Nothing is drawn.
using System;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using ReactiveUI;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            // Init runs on the main looper, whose synchronization context posts to it.
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(SynchronizationContext.Current);
        }

        sealed class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 2340);

            public override Size ScaledScreenSize => new Size(411, 891);

            public override double ScalingFactor => 2.625;
        }

        sealed class HeadlessSystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        sealed class LooperTicker : Ticker
        {
            Timer _timer;

            protected override void EnableTimer()
                => _timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        sealed class HeadlessPlatformServices : IPlatformServices
        {
            readonly Handler _mainHandler = new Handler(Looper.MainLooper);

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always Light here; the Android platform follows the device's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => _mainHandler.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
                => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Title => 24,
                NamedSize.Caption => 12,
                _ => 14
            };

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// Always completes with a null stream, so a UriImageSource loads no image; the Android
            /// platform downloads the Uri.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(null);

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the stand-in.");

            /// <summary>
            /// Only prints the Uri; the Android platform starts a view intent for it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine($"Open {uri}");

            public void QuitApplication() => Looper.MainLooper.Quit();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }), null, interval, interval);
            }

            /// <summary>A plain text measure: each character is 0.6 em wide, a line 1.2 em high.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // The size is estimated here rather than measured by Android's text layout:
                // "Hello" at font size 14 is 42 wide and 16.8 high, and under a width constraint
                // of 20 it takes 3 lines, 20 by 50.4; views without text get 40 by 40.
                var (text, fontSize) = view switch
                {
                    Label label => (label.Text ?? string.Concat(label.FormattedText?.Spans.Select(s => s.Text) ?? Enumerable.Empty<string>()), label.FontSize),
                    Button button => (button.Text, button.FontSize),
                    Entry entry => (entry.Text ?? entry.Placeholder, entry.FontSize),
                    Editor editor => (editor.Text ?? editor.Placeholder, editor.FontSize),
                    _ => (null, 0d)
                };
                if (text == null)
                {
                    return new SizeRequest(new Size(40, 40));
                }

                var width = text.Length * fontSize * 0.6;
                var lines = double.IsInfinity(widthConstraint) || width <= widthConstraint || widthConstraint <= 0 ? 1 : Math.Ceiling(width / widthConstraint);
                return new SizeRequest(new Size(lines > 1 ? widthConstraint : width, lines * fontSize * 1.2));
            }
        }
    }
}
