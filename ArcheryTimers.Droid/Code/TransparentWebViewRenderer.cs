/*
 * Gives every Xamarin.Forms WebView a transparent native background, so whatever lies behind the
 * page shows through areas the page leaves unpainted.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WebView), typeof(ArcheryTimers.Droid.Code.TransparentWebViewRenderer))]

namespace ArcheryTimers.Droid.Code
{
    public class TransparentWebViewRenderer : WebViewRenderer
    {
        public TransparentWebViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            // The base call runs first so that the native Control exists before its background is
            // set.
            base.OnElementChanged(e);

            // set the background to be transparent
            Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }
    }
}
