// Stand-in for Xamarin.CommunityToolkit's popups (not served here). ShowPopupAsync completes with
// the value given to Dismiss; a light dismiss gives GetLightDismissResult. A shown popup stays in
// Popup.Shown until it is dismissed, so the host and tests can reach it.
using System;
using System.Collections.Generic;

using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Extensions")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : VisualElement
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
            propertyChanged: (b, o, n) =>
            {
                if (n is View view)
                {
                    view.Parent = (Element)b;
                }
            });

        readonly TaskCompletionSource<object> _result = new TaskCompletionSource<object>();

        /// <summary>The popups shown and not yet dismissed, the newest last.</summary>
        public static List<Popup> Shown { get; } = new List<Popup>();

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        [TypeConverter(typeof(SizeTypeConverter))]
        public Size Size { get; set; }

        public bool IsLightDismissEnabled { get; set; } = true;

        internal Task<object> Result => _result.Task;

        public void Dismiss(object result)
        {
            Shown.Remove(this);
            _result.TrySetResult(result);
        }

        /// <summary>A tap outside the popup: dismisses it with GetLightDismissResult when allowed.</summary>
        public void LightDismiss()
        {
            if (IsLightDismissEnabled)
            {
                Dismiss(GetLightDismissResult());
            }
        }

        protected virtual object GetLightDismissResult() => null;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null)
            {
                SetInheritedBindingContext(Content, BindingContext);
            }
        }
    }

    /// <summary>Lays its children out in equal cells, row by row, in as many columns as rows.</summary>
    public class UniformGrid : Grid
    {
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var count = Children.Count;
            var columns = (int)Math.Ceiling(Math.Sqrt(count));
            var rows = columns == 0 ? 0 : (int)Math.Ceiling(count / (double)columns);
            for (var i = 0; i < count; i++)
            {
                var cellWidth = width / columns;
                var cellHeight = height / rows;
                LayoutChildIntoBoundingRegion(Children[i], new Rectangle(x + (i % columns) * cellWidth, y + (i / columns) * cellHeight, cellWidth, cellHeight));
            }
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    using Xamarin.CommunityToolkit.UI.Views;

    public static class NavigationExtensions
    {
        public static void ShowPopup(this INavigation navigation, Popup popup) => Show(popup);

        public static Task<object> ShowPopupAsync(this INavigation navigation, Popup popup) => Show(popup);

        static Task<object> Show(Popup popup)
        {
            popup.Parent = Application.Current?.MainPage;
            Popup.Shown.Add(popup);
            return popup.Result;
        }
    }

    /// <summary>Loads an image embedded in the app's assembly.</summary>
    [ContentProperty(nameof(Id))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Id { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
            => Id == null ? null : ImageSource.FromResource(Id, Application.Current?.GetType().Assembly);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>Fades a view out and back in.</summary>
    public class FadeAnimation
    {
        public uint Duration { get; set; } = 250;

        public Easing Easing { get; set; } = Easing.Linear;

        public double Fade { get; set; } = 0.3;

        public async Task Animate(View view)
        {
            if (view == null)
            {
                return;
            }

            await view.FadeTo(Fade, Duration, Easing);
            await view.FadeTo(1, Duration, Easing);
        }
    }
}
