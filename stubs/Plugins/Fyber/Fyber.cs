// Stands in for the Fyber SDK (FyberPlugin), an ad service: a rewarded video request makes a video available
// (FyberCallback.AdAvailable); started, the video plays to its end: AdStarted, then AdFinished with AdStatus.OK and
// "CLOSE_FINISHED". Before the game asks for a video none is available; an offer wall never is (AdNotAvailable).
using System;

namespace FyberPlugin
{
    public enum AdFormat { OFFER_WALL, REWARDED_VIDEO, INTERSTITIAL, BANNER }

    public enum AdStatus { OK, Error }

    public class RequestError
    {
        public string Description { get; private set; }

        public RequestError(string description) { Description = description; }
    }

    public class AdResult
    {
        public AdFormat AdFormat { get; private set; }
        public AdStatus Status { get; private set; }
        public string Message { get; private set; }

        public AdResult(AdFormat format, AdStatus status, string message)
        {
            AdFormat = format;
            Status = status;
            Message = message;
        }
    }

    // An ad the service made available.
    public class Ad
    {
        public AdFormat AdFormat { get; private set; }

        internal Ad(AdFormat format) { AdFormat = format; }

        // Plays the video to its end, then closes it.
        public void Start()
        {
            FyberCallback.RaiseAdStarted(this);
            FyberCallback.RaiseAdFinished(new AdResult(AdFormat, AdStatus.OK, "CLOSE_FINISHED"));
        }
    }

    public static class FyberCallback
    {
#pragma warning disable 67 // requests do not fail and the stand-in has no native side, so these are never raised
        public static event Action<RequestError> RequestFail;
        public static event Action<string> NativeError;
#pragma warning restore 67
        public static event Action<Ad> AdAvailable;
        public static event Action<Ad> AdStarted;
        public static event Action<AdFormat> AdNotAvailable;
        public static event Action<AdResult> AdFinished;

        internal static void RaiseAdAvailable(Ad ad)
        {
            if (AdAvailable != null) AdAvailable(ad);
        }

        internal static void RaiseAdStarted(Ad ad)
        {
            if (AdStarted != null) AdStarted(ad);
        }

        internal static void RaiseAdNotAvailable(AdFormat format)
        {
            if (AdNotAvailable != null) AdNotAvailable(format);
        }

        internal static void RaiseAdFinished(AdResult result)
        {
            if (AdFinished != null) AdFinished(result);
        }
    }

    public class OfferWallRequester
    {
        public static OfferWallRequester Create() { return new OfferWallRequester(); }

        public void Request() { FyberCallback.RaiseAdNotAvailable(AdFormat.OFFER_WALL); }
    }

    public class VirtualCurrencyRequester
    {
        public bool notifyUserOnReward = true;

        public static VirtualCurrencyRequester Create() { return new VirtualCurrencyRequester(); }

        public VirtualCurrencyRequester NotifyUserOnReward(bool notify)
        {
            notifyUserOnReward = notify;
            return this;
        }
    }

    public class RewardedVideoRequester
    {
        public bool notifyUserOnCompletion = true;
        public VirtualCurrencyRequester virtualCurrencyRequester;

        public static RewardedVideoRequester Create() { return new RewardedVideoRequester(); }

        public RewardedVideoRequester NotifyUserOnCompletion(bool notify)
        {
            notifyUserOnCompletion = notify;
            return this;
        }

        public RewardedVideoRequester WithVirtualCurrencyRequester(VirtualCurrencyRequester requester)
        {
            virtualCurrencyRequester = requester;
            return this;
        }

        // A video is ready for each request.
        public void Request() { FyberCallback.RaiseAdAvailable(new Ad(AdFormat.REWARDED_VIDEO)); }
    }
}
