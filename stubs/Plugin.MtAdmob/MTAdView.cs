// Stand-in for Plugin.MtAdmob's banner view (an ad service that cannot be had here): a plain view.
// There is no ad network, so when its page appears the load it is asked for fails and
// AdsFailedToLoad is raised, which the pages answer with their house ad.
using System;
using Xamarin.Forms;

namespace MarcTron.Plugin.Controls
{
    public class MTAdView : View
    {
        public static readonly BindableProperty AdsIdProperty = BindableProperty.Create(nameof(AdsId), typeof(string), typeof(MTAdView));

        Page _page;

        public string AdsId
        {
            get => (string)GetValue(AdsIdProperty);
            set => SetValue(AdsIdProperty, value);
        }

        public event EventHandler AdsLoaded;

        public event EventHandler AdsFailedToLoad;

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (_page != null)
            {
                _page.Appearing -= OnPageAppearing;
            }

            _page = null;
            for (Element element = Parent; element != null; element = element.Parent)
            {
                if (element is Page page)
                {
                    _page = page;
                    _page.Appearing += OnPageAppearing;
                    break;
                }
            }
        }

        void OnPageAppearing(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(AdsId))
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                Console.WriteLine($"Ads: no ad network here, the load of {AdsId} failed");
                AdsFailedToLoad?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
