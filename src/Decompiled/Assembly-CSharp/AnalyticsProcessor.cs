/*
 * Sends the game's analytics events to AppMetrica. Each Track method names an event and passes its
 * parameters to Report as name and value pairs. Report turns those pairs into a dictionary and
 * sends it with ReportEvent. ReportError passes its message and stack trace straight to
 * AppMetrica's error report, without Report.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary> The game's analytics events, reported to AppMetrica. </summary>
public static class AnalyticsProcessor
{
    public static void TrackTutorialCompletion(string tutorialName)
    {
        Report("Tutorial", "name", tutorialName);
    }

    public static void TrackLevelUp()
    {
        // Sends the level as it is at the moment of the call.
        Report("LevelUp", "level", GameManager.instance.gameState.getUserLevel());
    }

    public static void TrackAppLoadTime()
    {
        // Time since startup rounded to whole seconds; 12.6 becomes 13.
        Report("AppLoadTime", "seconds", Mathf.RoundToInt(Time.realtimeSinceStartup));
    }

    public static void TrackWindowOpen(string windowName, string additionalParam)
    {
        // With a null extra parameter the window name is sent alone; otherwise the two are joined
        // with an underscore.
        Report("WindowOpen", "window", additionalParam == null ? windowName : windowName + "_" + additionalParam);
    }

    public static void TrackWindowClose(string windowName)
    {
        Report("WindowClose", "window", windowName);
    }

    public static void TrackGUIElementClick(string path)
    {
        Report("GUIClick", "path", path);
    }

    public static void TrackBuildingClick(int buildingId)
    {
        Report("BuildingClick", "building", buildingId);
    }

    public static void TrackBuildingStart(int groupType)
    {
        Report("BuildingStart", "group_type", groupType);
    }

    public static void TrackBuildingUpgrade(int groupType, int capacity)
    {
        Report("BuildingUpgrade", "group_type", groupType, "capacity", capacity);
    }

    public static void TrackFillBuildingQueue(int buildingId, int capacity)
    {
        Report("FillBuildingQueue", "building", buildingId, "capacity", capacity);
    }

    public static void TrackHouseBuildingTap()
    {
        Report("HouseBuildingTap");
    }

    public static void TrackBalloonsTap()
    {
        Report("BalloonsTap");
    }

    public static void TrackWarehouseCapacityIncrease()
    {
        Report("WarehouseCapacityIncrease");
    }

    public static void TrackWarehouseFull()
    {
        Report("WarehouseFull");
    }

    public static void TrackAnimalBuy(int animalId, int count)
    {
        Report("AnimalBuy", "animal", animalId, "count", count);
    }

    public static void TrackAnimalClick(int animalId)
    {
        Report("AnimalClick", "animal", animalId);
    }

    public static void TrackBoatSend(int wasHelp)
    {
        Report("BoatSend", "was_help", wasHelp);
    }

    public static void TrackOrderSend(int pattern, int index)
    {
        Report("OrderSend", "pattern", pattern, "index", index);
    }

    public static void TrackOrderCanceled(int pattern, int index)
    {
        Report("OrderCanceled", "pattern", pattern, "index", index);
    }

    public static void TrackHeroLevelUp(int heroId, int level)
    {
        Report("HeroLevelUp", "hero", heroId, "level", level);
    }

    public static void TrackResourceIncrease(int itemId, int count, string source, int sourceId)
    {
        // The source and its id go in one value, such as "Order_5".
        Report("ResourceIncrease", "item", itemId, "count", count, "source", source + "_" + sourceId);
    }

    /// <summary>
    /// Unlike the increase event, the source id here is a string.
    /// </summary>
    public static void TrackResourceDecrease(int itemId, int count, string source, string sourceId)
    {
        Report("ResourceDecrease", "item", itemId, "count", count, "source", source + "_" + sourceId);
    }

    public static void TrackNotEnoughGold(string sourceId)
    {
        Report("NotEnoughGold", "source", sourceId);
    }

    public static void TrackSocialLogin(string network)
    {
        Report("SocialLogin", "network", network);
    }

    public static void TrackPurchase(string currencyCode, decimal localizedPrice, int price, string currencyType, string purchaseType, string productId)
    {
        // The decimal is formatted by ToString in the current culture, followed by a space and the
        // currency code.
        Report("Purchase", "product", productId, "type", purchaseType, "currency_type", currencyType,
            "price", price, "localized_price", localizedPrice.ToString() + " " + currencyCode);
    }

    public static void ReportError(string condition, string stackTrace)
    {
        AppMetrica.Instance.ReportError(condition, stackTrace);
    }

    // Parameters as name, value pairs.
    private static void Report(string eventName, params object[] parameters)
    {
        Dictionary<string, object> eventParameters = new Dictionary<string, object>();
        // Takes the values two at a time; an odd last name has no value and is dropped, and a
        // repeated name keeps its last value. For ("building", 7, "capacity", 3) the dictionary is
        // building 7, capacity 3. Events with no parameters send an empty dictionary.
        for (int i = 0; i + 1 < parameters.Length; i += 2)
            eventParameters[(string)parameters[i]] = parameters[i + 1];

        AppMetrica.Instance.ReportEvent(eventName, eventParameters);
    }
}
