/*
 * Exposes a usage count kept in device preferences under the key "Usage", which reads 0 until
 * first set.
 */
using Xamarin.Essentials;

namespace ArcheryTimers.Models
{
    class StoreReviewSettings
    {
        public static int Usage
        {
            get => Preferences.Get("Usage", 0);
            set => Preferences.Set("Usage", value);
        }
    }
}
