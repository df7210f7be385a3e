// Stands in for the Fyber SDK (FyberPlugin), an ad service: every ad request answers that no ad is
// available (FyberCallback.AdNotAvailable), so no ad starts and no reward is given.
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

    // An ad that is available to show. The stand-in never has one to hand out.
    public class Ad
    {
        public AdFormat AdFormat { get; private set; }

        Ad(AdFormat format) { AdFormat = format; }

        public void Start()
        {
            FyberCallback.RaiseAdFinished(new AdResult(AdFormat, AdStatus.Error, "NO_AD"));
        }
    }

    public static class FyberCallback
    {
#pragma warning disable 67 // no ad becomes available or starts, so these are never raised
        public static event Action<Ad> AdAvailable;
        public static event Action<Ad> AdStarted;
        public static event Action<RequestError> RequestFail;
        public static event Action<string> NativeError;
#pragma warning restore 67
        public static event Action<AdFormat> AdNotAvailable;
        public static event Action<AdResult> AdFinished;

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

        public void Request() { FyberCallback.RaiseAdNotAvailable(AdFormat.REWARDED_VIDEO); }
    }
}
