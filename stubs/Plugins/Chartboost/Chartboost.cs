// Stands in for the Chartboost SDK (ChartboostSDK), an ad service: a rewarded video cached for a location is available
// there (hasRewardedVideo); shown, it asks shouldDisplayRewardedVideo, then plays to its end: didCompleteRewardedVideo,
// then didCloseRewardedVideo, after which the location has its next video cached by the service itself. Nothing is
// cached before the game asks.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");

        readonly string name;

        CBLocation(string name) { this.name = name; }

        public static CBLocation locationFromName(string name)
        {
            return name == Default.name ? Default : new CBLocation(name);
        }

        public override string ToString() { return name; }
    }

    public static class Chartboost
    {
        // The locations with a cached rewarded video.
        static readonly List<string> cached = new List<string>();

        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;
        public static event Func<CBLocation, bool> shouldDisplayRewardedVideo;

        public static void cacheRewardedVideo(CBLocation location)
        {
            if (!cached.Contains(location.ToString()))
                cached.Add(location.ToString());
        }

        public static bool hasRewardedVideo(CBLocation location)
        {
            return cached.Contains(location.ToString());
        }

        // The reward is the amount set for the app on Chartboost's dashboard: none here (0).
        public static void showRewardedVideo(CBLocation location)
        {
            if (!hasRewardedVideo(location) || (shouldDisplayRewardedVideo != null && !shouldDisplayRewardedVideo(location)))
                return;

            cached.Remove(location.ToString());
            if (didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, 0);
            if (didCloseRewardedVideo != null) didCloseRewardedVideo(location);
            cacheRewardedVideo(location);
        }

        // The cache lives as long as the program: a test that starts the game again in the same process forgets it.
        public static void ForgetCacheForTest()
        {
            cached.Clear();
        }
    }
}
