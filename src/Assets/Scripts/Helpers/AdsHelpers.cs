/*
 * Decides whether a rewarded video may be offered and plays it through Fyber or Chartboost.
 * HasVideoToPlay resets the daily and hourly ad counters when the day or hour changes, filters the
 * configured ad conditions against the player's state, and checks the counters against the limits
 * of the highest-id match. PlayVideo stores the caller's action in VideoCallback and picks a
 * provider. InvokeCallback runs that action once, and AfterReward raises the counters that
 * HasVideoToPlay limits. All counters live in GameManager.instance.gameState.
 */
using System;
using System.Linq;
using ChartboostSDK;

public static class AdsHelpers
{
    /// <summary>
    /// Holds a single pending callback; each PlayVideo call overwrites it, even when no video is
    /// shown.
    /// </summary>
    public static Action VideoCallback;

    public static bool HasVideoToPlay(bool ignoreLevel = false)
    {
        var today = Helpers.GetTodayUnixTime();
        var nowHour = Helpers.GetCurrentHourUnixTime();

        // A new day resets both counters; a new hour within the same day resets only the hourly
        // one.
        if (GameManager.instance.gameState.AdsLastDay != today)
        {
            GameManager.instance.gameState.AdsLastDay = today;
            GameManager.instance.gameState.AdsLastHour = nowHour;
            GameManager.instance.gameState.AdsDailyCount = 0;
            GameManager.instance.gameState.AdsHourlyCount = 0;
        }
        else if (GameManager.instance.gameState.AdsLastHour != nowHour)
        {
            GameManager.instance.gameState.AdsLastHour = nowHour;
            GameManager.instance.gameState.AdsHourlyCount = 0;
        }

        var userLevel = GameManager.instance.gameState.getUserLevel();

        // A value of -1 disables the payer, ltv, diamonds and min_level checks, and an empty
        // country matches any system language. Payer 1 needs PaySum above 0 and payer 0 needs
        // PaySum of exactly 0. For example, ltv 10 passes with PaySum 12.
        var adsConditions = GameConfiguration.adsConditions.list.Where(condition =>
                 (condition.payer == -1 || (condition.payer == 1 && GameManager.instance.gameState.PaySum > 0) || (condition.payer == 0 && GameManager.instance.gameState.PaySum == 0))
            &&     (condition.ltv == -1 || (condition.ltv > 0 && GameManager.instance.gameState.PaySum >= condition.ltv))
            &&     (condition.diamonds == -1 || GameManager.instance.gameState.getItemCount((int)ItemType.Diamond) >= condition.diamonds)
            && (ignoreLevel ? true : (condition.min_level == -1 || ((condition.min_level > 0) && (userLevel >= condition.min_level))))
            &&     (string.IsNullOrEmpty(condition.country) || condition.country.Equals(UnityEngine.Application.systemLanguage.ToString()))
            ).OrderByDescending(condition => condition.id).ToList();

        bool conditionResult = false;
        // Only the highest-id matching condition supplies limits. With daily_count 5 and
        // AdsDailyCount already 5, no video is offered.
        if (adsConditions.Count > 0 && GameManager.instance.gameState.AdsDailyCount < adsConditions[0].daily_count &&
            GameManager.instance.gameState.AdsHourlyCount < adsConditions[0].hourly_count)
        {
            conditionResult = true;
        }

        return conditionResult && HasAd();
    }

    /// <summary>
    /// Uses the first configured condition's craft_count_for_period without filtering. The craft ad
    /// counter resets once more than the cooldown has passed since craftForAdTime, and the player
    /// must be level 8 or higher.
    /// </summary>
    public static bool CanAccelerateCraft()
    {
        var adsConditions = GameConfiguration.adsConditions.list[0];
        var COOLDOWN_TIME = GameConfiguration.CRAFT_SPEEDUP_AD_COOLDOWN; //15 минут

        bool cooldown = Helpers.GetCurrentTime() - GameManager.instance.gameState.craftForAdTime > COOLDOWN_TIME;
        if (cooldown)
        {
            GameManager.instance.gameState.craftForAdCount = 0;
        }

        bool adsCountConstraint = GameManager.instance.gameState.craftForAdCount < adsConditions.craft_count_for_period;
        bool checkOnLevel = GameManager.instance.gameState.getUserLevel() >= 8;

        return adsCountConstraint && HasAd() && checkOnLevel;
    }

    public static bool CanProlongUfo(UserUfo ufo)
    {
        return HasAd() && !ufo.prolonged;
    }

    /// <summary>
    /// True when a Fyber video object exists or Chartboost has a rewarded video at either location.
    /// </summary>
    public static bool HasAd()
    {
        var result = true;
        result = GameManager.instance.FyberVideo != null || Chartboost.hasRewardedVideo(CBLocation.locationFromName("CrossPromo")) || Chartboost.hasRewardedVideo(CBLocation.Default);
        return result;
    }

    /// <summary>
    /// Fyber is used unless adVideoNumber is 2 and Chartboost has a video, in which case CrossPromo
    /// is tried before Default. For example, with adVideoNumber 2 and CrossPromo ready, the Fyber
    /// branch fails and CrossPromo plays. With nothing available, no video starts and the counter
    /// is unchanged.
    /// </summary>
    public static void PlayVideo(Action callback)
    {
        VideoCallback = callback;

        if (GameManager.instance.FyberVideo != null
            && (GameManager.instance.gameState.adVideoNumber != 2
                || (!Chartboost.hasRewardedVideo(CBLocation.locationFromName("CrossPromo")) && !Chartboost.hasRewardedVideo(CBLocation.Default))))
        {
            UnityEngine.Debug.Log("__AD FYBER");
            GameManager.instance.FyberVideo.Start();

            IncrementAdCount();
            return;
        }
        else if (Chartboost.hasRewardedVideo(CBLocation.locationFromName("CrossPromo"))
            && (GameManager.instance.gameState.adVideoNumber == 2 || GameManager.instance.FyberVideo == null))
        {
            UnityEngine.Debug.Log("__AD CHARTBOOST CROSS PROBO");
            Chartboost.showRewardedVideo(CBLocation.locationFromName("CrossPromo"));

            IncrementAdCount();
            return;
        }
        else if (Chartboost.hasRewardedVideo(CBLocation.Default)
            && (GameManager.instance.gameState.adVideoNumber == 2 || GameManager.instance.FyberVideo == null))
        {
            UnityEngine.Debug.Log("__AD CHARTBOOST SIMPLE");
            Chartboost.showRewardedVideo(CBLocation.Default);

            IncrementAdCount();
            return;
        }
    }

    /// <summary>
    /// Cycles adVideoNumber through 1 to 4 (4 becomes 5, then wraps to 1), so Chartboost is
    /// preferred on one play in each cycle.
    /// </summary>
    private static void IncrementAdCount()
    {
        GameManager.instance.gameState.adVideoNumber++;
        if (GameManager.instance.gameState.adVideoNumber > 4)
        {
            GameManager.instance.gameState.adVideoNumber = 1;
        }
    }

    /// <summary>
    /// Runs the stored callback at most once, then clears it.
    /// </summary>
    public static void InvokeCallback()
    {
        if (VideoCallback != null)
        {
            VideoCallback();
            VideoCallback = null;
        }
    }

    /// <summary>
    /// Raises the counters that HasVideoToPlay compares against daily_count and hourly_count.
    /// </summary>
    public static void AfterReward()
    {
        GameManager.instance.gameState.AdsDailyCount += 1;
        GameManager.instance.gameState.AdsHourlyCount += 1;
    }
}
