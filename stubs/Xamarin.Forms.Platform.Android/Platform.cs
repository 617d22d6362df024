// Stand-in for Xamarin.Forms.Platform.Android's activity and renderers (the renderers' platform
// needs an Android device). LoadApplication starts the app and its main page as the renderers
// would, and the activity's lifecycle sends it sleep and resume. Nothing is drawn.
using System;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public class WebViewRenderer
    {
        public WebViewRenderer(Context context)
        {
        }

        public WebView Element { get; private set; }

        public global::Android.Webkit.WebView Control { get; private set; }

        /// <summary>Attaches the renderer to a WebView, making its native view.</summary>
        public void SetElement(WebView element)
        {
            var old = Element;
            Element = element;
            Control ??= new global::Android.Webkit.WebView();
            OnElementChanged(new ElementChangedEventArgs<WebView>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _paused;

        public static Application Current { get; private set; }

        protected void LoadApplication(Application application)
        {
            _application = Current = application;
            // As a renderer would, each page shown is enabled on the platform, which lets it send
            // its alerts and prompts to the platform as messages.
            application.PageAppearing += (sender, page) => page.IsPlatformEnabled = true;
            Invoke("SendStart");
            if (application.MainPage is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
            {
                content.GetOrCreateContent();
            }

            ((IPageController)application.MainPage)?.SendAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
            {
                _paused = false;
                Invoke("SendResume");
            }
        }

        protected override void OnPause()
        {
            _paused = true;
            Invoke("SendSleep");
            base.OnPause();
        }

        /// <summary>The app's lifecycle calls, some internal to Xamarin.Forms as they are for the real platform.</summary>
        void Invoke(string method)
            => typeof(Application).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(_application, null);
    }
}
