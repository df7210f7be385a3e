// Stands in for the Chartboost SDK (ChartboostSDK), an ad service: no ad is ever available, so nothing
// is shown and no reward is given. Cache requests are kept for inspection.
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
        // Locations the game asked to cache a rewarded video for.
        public static readonly List<CBLocation> cacheRequests = new List<CBLocation>();

#pragma warning disable 67 // no ad is shown, so these are never raised
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;
        public static event Func<CBLocation, bool> shouldDisplayRewardedVideo;
#pragma warning restore 67

        public static void cacheRewardedVideo(CBLocation location)
        {
            cacheRequests.Add(location);
        }

        public static bool hasRewardedVideo(CBLocation location)
        {
            return false;
        }

        // Nothing to show: no display, completion or close is reported.
        public static void showRewardedVideo(CBLocation location)
        {
        }
    }
}
