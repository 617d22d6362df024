// Stand-in for Plugin.StoreReview (an app store that cannot be had here): it records each request
// and prints it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        void OpenStoreListing(string appId);

        Task RequestReview(bool testMode);
    }

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new StoreReviewStandIn();
    }

    public class StoreReviewStandIn : IStoreReview
    {
        /// <summary>Every request made of the store, in order ("listing:ID" or "review").</summary>
        public List<string> Requests { get; } = new List<string>();

        public void OpenStoreListing(string appId)
        {
            Requests.Add($"listing:{appId}");
            Console.WriteLine($"Store: open listing {appId}");
        }

        public Task RequestReview(bool testMode)
        {
            Requests.Add("review");
            Console.WriteLine("Store: review requested");
            return Task.CompletedTask;
        }
    }
}
