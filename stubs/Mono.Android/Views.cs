// Stand-in for Android.Views, Android.Graphics and Android.Webkit of Mono.Android, and for
// AndroidX.Core.View (the device): the window keeps every state set on it, so what the head does
// to the status and navigation bars can be read back.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public readonly struct Color : IEquatable<Color>
    {
        public Color(int argb) => Argb = argb;

        public int Argb { get; }

        public static Color Transparent => new Color(0);

        /// <summary>Parses #RRGGBB or #AARRGGBB, as Android does; anything else throws.</summary>
        public static Color ParseColor(string colorString)
        {
            // Colour names such as "red" throw here, whereas Android's parseColor accepts them.
            if (colorString == null || !colorString.StartsWith("#") || (colorString.Length != 7 && colorString.Length != 9)
                || !uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                throw new ArgumentException($"Unknown color: {colorString}");
            }

            return new Color(colorString.Length == 7 ? unchecked((int)(value | 0xFF000000)) : unchecked((int)value));
        }

        public bool Equals(Color other) => Argb == other.Argb;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => Argb;

        public override string ToString() => $"#{Argb:X8}";
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        TranslucentStatus = 0x04000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        HideNavigation = 0x2,
        Immersive = 0x800,
        ImmersiveSticky = 0x1000,
        LightStatusBar = 0x2000
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1
    }

    public class WindowManagerLayoutParams
    {
        public WindowManagerFlags Flags { get; set; }
    }

    public class Window
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public View DecorView { get; } = new View();

        public Graphics.Color StatusBarColor { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;

        public void SetStatusBarColor(Graphics.Color color) => StatusBarColor = color;
    }

    public class View
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }

        public Graphics.Color BackgroundColor { get; private set; }

        /// <summary>The system bar types hidden through the insets controller.</summary>
        internal int HiddenSystemBars { get; set; }

        public void SetBackgroundColor(Graphics.Color color) => BackgroundColor = color;
    }
}

namespace Android.Webkit
{
    public class WebView : Views.View
    {
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        public static WindowInsetsControllerCompat GetWindowInsetsController(Android.Views.View view) => new WindowInsetsControllerCompat(view);

        /// <summary>
        /// Always builds insets from the recorded hidden bars, even for a detached view, for which
        /// AndroidX returns null.
        /// </summary>
        public static WindowInsetsCompat GetRootWindowInsets(Android.Views.View view) => new WindowInsetsCompat(view.HiddenSystemBars);
    }

    public class WindowInsetsControllerCompat
    {
        public const int BehaviorShowTransientBarsBySwipe = 2;

        readonly Android.Views.View _view;

        internal WindowInsetsControllerCompat(Android.Views.View view) => _view = view;

        public int SystemBarsBehavior { get; set; }

        /// <summary>
        /// Hide and Show only record the type bits on the view; nothing is hidden on screen, and
        /// SystemBarsBehavior has no effect.
        /// </summary>
        public void Hide(int types) => _view.HiddenSystemBars |= types;

        public void Show(int types) => _view.HiddenSystemBars &= ~types;
    }

    public class WindowInsetsCompat
    {
        readonly int _hidden;

        internal WindowInsetsCompat(int hidden) => _hidden = hidden;

        public bool IsVisible(int types) => (_hidden & types) == 0;

        public static class Type
        {
            public static int NavigationBars() => 2;
        }
    }
}
