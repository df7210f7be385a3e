/*
 * Holds static utilities shared across the game: time kept relative to the server, weighted and
 * probability-based random picks, reflection-based reads of item_id and item_count fields, object
 * and colour helpers, and pointer tests against the GUI. Time functions depend on
 * GameManager.ServerTime and UnityTimeCorrection, which SetServerTime must fill before
 * GetCurrentTime stops using the device clock. GUI functions need EventSystem.current, Camera.main
 * and GameManager.instance to be present.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public static class Helpers
{
    /// <summary>
    /// Tolerance of FloatEqueal and Vector2Equal: values less than 0.0001 apart count as equal.
    /// </summary>
    private const float EPSILON = 0.0001f;

    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    #region Time

    // Seconds since the application started: does not depend on the device clock.
    public static int GetUnityTime()
    {
        return (int)Time.realtimeSinceStartup;
    }

    public static void SetServerTime(int serverTime)
    {
        GameManager.ServerTime = serverTime;
        // Stores the offset between server seconds and seconds since start: server 1000000 at
        // start time 40 gives 999960, so 10 seconds later GetCurrentTime returns 1000010.
        GameManager.UnityTimeCorrection = serverTime - GetUnityTime();
    }

    // Unix seconds: the server's time once it is known, the device's before.
    public static int GetCurrentTime()
    {
        // A ServerTime of 0 means SetServerTime has not run or was given 0, and the device clock
        // is used then.
        if (GameManager.ServerTime == 0)
            return LocalTimeToUnixTime(DateTime.Now);

        return GetUnityTime() + GameManager.UnityTimeCorrection;
    }

    public static long GetCurrentTimeInMilliseconds()
    {
        if (GameManager.ServerTime == 0)
            return (long)(DateTime.UtcNow - UnixEpoch).TotalMilliseconds;

        // Keeps the fraction of realtimeSinceStartup, so dividing by 1000 and truncating gives the
        // same value as GetCurrentTime.
        return (long)(((double)Time.realtimeSinceStartup + GameManager.UnityTimeCorrection) * 1000);
    }

    public static DateTime GetServerDateTime()
    {
        return UnixTimeStampToDateTime(GetCurrentTime());
    }

    // Local midnight of the current day, in unix seconds.
    public static int GetTodayUnixTime()
    {
        return LocalTimeToUnixTime(GetServerDateTime().Date);
    }

    public static int GetCurrentHourUnixTime()
    {
        DateTime now = GetServerDateTime();
        // Drops minutes and seconds: at 14:37:12 local time this returns the unix time of 14:00:00
        // local time.
        return LocalTimeToUnixTime(SetDateHours(now.Hour, now));
    }

    public static DateTime SetDateHours(int hours, DateTime date)
    {
        return new DateTime(date.Year, date.Month, date.Day, hours, 0, 0, date.Kind);
    }

    public static int LocalTimeToUnixTime(DateTime localTime)
    {
        // ToUniversalTime treats a Local or Unspecified DateTime as local and keeps a Utc one; the
        // seconds are truncated to int.
        return (int)(localTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }

    public static DateTime UnixTimeStampToDateTime(int unixTime)
    {
        return UnixEpoch.AddSeconds(unixTime).ToLocalTime();
    }

    public static string SecondsToHHMMSS(int seconds)
    {
        // Negative input shows as 00:00:00, and hours do not wrap at 24, so 90061 seconds gives
        // 25:01:01.
        return SecondsToHH(seconds) + ":" + SecondsToMM(seconds) + ":" + SecondsToSS(seconds);
    }

    public static string SecondsToHH(int seconds)
    {
        return (Math.Max(seconds, 0) / 3600).ToString("00");
    }

    public static string SecondsToMM(int seconds)
    {
        return (Math.Max(seconds, 0) / 60 % 60).ToString("00");
    }

    public static string SecondsToSS(int seconds)
    {
        return (Math.Max(seconds, 0) % 60).ToString("00");
    }

    #endregion

    #region Random

    public static GeneratorItem GetRandomByWeight(List<GeneratorItem> items)
    {
        // Two passes: the first sums the positive weights, and the second walks the
        // positive-weight items, subtracting each weight from a point in [0, total]. Weights 1 and
        // 3 with value 0.5 give point 2; minus 1 leaves 1, and minus 3 goes below 0 and picks the
        // second. If the point equals the total, the last positive item is kept; with no positive
        // weight the result is null.
        float totalWeight = 0;
        foreach (GeneratorItem item in items)
            totalWeight += Math.Max(item.weight, 0);

        float random = UnityEngine.Random.value * totalWeight;
        GeneratorItem chosen = null;
        foreach (GeneratorItem item in items)
        {
            if (item.weight <= 0)
                continue;

            chosen = item;
            random -= item.weight;
            if (random < 0)
                break;
        }
        return chosen;
    }

    // Returns the key of the chosen weight (weights need not sum to 1), -1 when there are none.
    public static int GetRandomByWeight(Dictionary<int, float> weights)
    {
        // Same walk as the list overload, over the dictionary's enumeration order; with no
        // positive weight it returns -1.
        float totalWeight = 0;
        foreach (float weight in weights.Values)
            totalWeight += Math.Max(weight, 0);

        float random = UnityEngine.Random.value * totalWeight;
        int chosen = -1;
        foreach (KeyValuePair<int, float> weight in weights)
        {
            if (weight.Value <= 0)
                continue;

            chosen = weight.Key;
            random -= weight.Value;
            if (random < 0)
                break;
        }
        return chosen;
    }

    // Index of the event that happened, -1 when none (probabilities sum to 1 or less).
    public static int GetEventIndex(List<float> probabilities)
    {
        // Subtracts each probability from one random value: 0.2 and 0.5 with value 0.6 pass the
        // first with 0.4 left and return 1 at the second. Any value left after the whole list
        // gives -1.
        float random = UnityEngine.Random.value;
        for (int i = 0; i < probabilities.Count; i++)
        {
            random -= probabilities[i];
            if (random < 0)
                return i;
        }
        return -1;
    }

    public static bool HasEventHappened(float probability)
    {
        return UnityEngine.Random.value < probability;
    }

    public static void Shuffle<T>(List<T> list)
    {
        // Fisher–Yates: each position from the end swaps with a random index at or before it; the
        // int overload of Random.Range excludes its upper bound, hence i + 1.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    #endregion

    #region Items

    public static List<T> GetAllItemsWithFieldValueFromList<T>(List<T> list, string fieldName, int value)
    {
        // The field is looked up by name on T's public fields on every call; a missing name leaves
        // field null, which throws as soon as any item is checked.
        FieldInfo field = typeof(T).GetField(fieldName);
        return list.FindAll(item => Convert.ToInt32(field.GetValue(item)) == value);
    }

    public static int GetMaxFieldValueFromList<T>(List<T> list, string fieldName)
    {
        FieldInfo field = typeof(T).GetField(fieldName);
        // Starts at 0, so an empty list or only negative values give 0.
        int max = 0;
        foreach (T item in list)
            max = Math.Max(max, Convert.ToInt32(field.GetValue(item)));
        return max;
    }

    // Speed-up price in crystals for the seconds left, from the speed_ups configuration; 0 is free.
    public static int GetSpeedUpCost(int seconds)
    {
        if (seconds <= 0)
            return 0;

        // Returns the cost of the first band in list order that contains the seconds. Past every
        // band, the band with the largest max_sec sets the cost; a gap between bands or an empty
        // list gives 0. With bands 1–60 costing 1 and 61–3600 costing 5, 30 seconds gives 1 and
        // 7200 gives 5.
        SpeedUpConfiguration longest = null;
        foreach (SpeedUpConfiguration speedUp in GameConfiguration.speedUpConfiguration.list)
        {
            if (seconds >= speedUp.min_sec && seconds <= speedUp.max_sec)
                return speedUp.cost;

            if (longest == null || speedUp.max_sec > longest.max_sec)
                longest = speedUp;
        }
        return longest != null && seconds > longest.max_sec ? longest.cost : 0;
    }

    public static List<ItemWithCount> CrystalsToCost(int crystals)
    {
        return new List<ItemWithCount> { new ItemWithCount { item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = crystals } };
    }

    // Crystals for buying the items.
    public static int GetItemsCost(List<UserItem> items)
    {
        // Sums buy_price times count as a float and rounds up once: prices 0.4 for 3 items and 0.5
        // for 1 total 1.7, which gives 2.
        float cost = 0;
        foreach (UserItem item in items)
            cost += GameConfiguration.GetItem(item.item_id).buy_price * item.item_count;
        return Mathf.CeilToInt(cost);
    }

    public static T GetItemWithCount<T>(List<T> items, int itemId)
    {
        foreach (T item in items)
        {
            // Reads item_id by reflection on each item's runtime type, so any T with a public
            // item_id field works; with no match it returns default, which is null for classes.
            if (GetItemId(item) == itemId)
                return item;
        }
        return default(T);
    }

    public static bool HasItem<T>(List<T> items, int itemId)
    {
        return GetItemWithCount(items, itemId) != null;
    }

    // The product among the items (not currency or experience).
    public static int GetValuableItemId<T>(List<T> items)
    {
        foreach (T item in items)
        {
            // Items with an id at or above MINIMUM_VALUABLE_ITEM count as valuable; the first such
            // id in list order is returned, or 0 if there is none.
            if (GetItemId(item) >= ItemConfiguration.MINIMUM_VALUABLE_ITEM)
                return GetItemId(item);
        }
        return 0;
    }

    public static int GetValuableItemCount<T>(List<T> items)
    {
        int count = 0;
        foreach (T item in items)
        {
            if (GetItemId(item) >= ItemConfiguration.MINIMUM_VALUABLE_ITEM)
                count += Convert.ToInt32(item.GetType().GetField("item_count").GetValue(item));
        }
        return count;
    }

    public static int GetHeroId(List<UserOrderResult> result)
    {
        foreach (UserOrderResult item in result)
        {
            if (ItemConfiguration.IsHeroReputation(item.item_id))
                return HeroConfiguration.HeroReputationToHeroId(item.item_id);
        }
        return 0;
    }

    private static int GetItemId(object item)
    {
        return Convert.ToInt32(item.GetType().GetField("item_id").GetValue(item));
    }

    #endregion

    #region Objects

    // Removes the drawn copies: the active children. The inactive ones are the templates they are made from.
    public static void RemoveAllInactiveChildren(GameObject parent)
    {
        // Destroy is deferred to the end of the frame, so the loop over the children is not
        // disturbed, and the copies still exist until then.
        foreach (Transform child in parent.transform)
        {
            if (child.gameObject.activeSelf)
                UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public static GameObject getChildByName(GameObject parent, string name)
    {
        // Depth-first: each child is checked before its own children, so a match deep in an
        // earlier sibling's subtree wins over a later direct child.
        foreach (Transform child in parent.transform)
        {
            if (child.name == name)
                return child.gameObject;

            GameObject found = getChildByName(child.gameObject, name);
            if (found != null)
                return found;
        }
        return null;
    }

    public static string GetGameObjectPath(GameObject gameObject)
    {
        string path = gameObject.name;
        for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
            path = parent.name + "/" + path;
        return path;
    }

    public static bool HasParentWithNameWhichContains(GameObject gameObject, string name, bool checkSelf)
    {
        // With checkSelf false the search starts at the parent; a case-sensitive substring of any
        // ancestor's name counts as a match.
        Transform current = checkSelf ? gameObject.transform : gameObject.transform.parent;
        for (; current != null; current = current.parent)
        {
            if (current.name.Contains(name))
                return true;
        }
        return false;
    }

    public static void SetAlpha(Renderer renderer, float alpha)
    {
        Color color = GetColor(renderer);
        color.a = alpha;
        SetColor(renderer, color);
    }

    public static void SetColor(Renderer renderer, Color color)
    {
        SpriteRenderer spriteRenderer = renderer as SpriteRenderer;
        if (spriteRenderer != null)
            spriteRenderer.color = color;
        else
            renderer.material.color = color;
    }

    private static Color GetColor(Renderer renderer)
    {
        SpriteRenderer spriteRenderer = renderer as SpriteRenderer;
        return spriteRenderer != null ? spriteRenderer.color : renderer.material.color;
    }

    public static Color RedColor()
    {
        return new Color(1f, 0.3f, 0.3f);
    }

    public static bool FloatEqueal(float a, float b)
    {
        return Mathf.Abs(a - b) < EPSILON;
    }

    public static bool Vector2Equal(Vector2 a, Vector2 b)
    {
        return FloatEqueal(a.x, b.x) && FloatEqueal(a.y, b.y);
    }

    #endregion

    #region GUI

    // A point given in the local space of one GUI object, in the local space of another.
    public static Vector2 ConvertLocalGUIPointInObjectToOtherObject(Transform pointParent, Vector3 localPoint, GameObject other)
    {
        return other.transform.InverseTransformPoint(pointParent.TransformPoint(localPoint));
    }

    // The pointer's position in the main GUI's space.
    public static Vector2 GetGlobalGUIMousePosition()
    {
        Vector2 position;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform, Input.mousePosition, Camera.main, out position);
        return position;
    }

    // The element or one of its children is under the pointer.
    public static bool CheckIfGUIElementTouched(GameObject element)
    {
        foreach (RaycastResult result in RaycastGUI())
        {
            // IsChildOf also holds for the element itself, and every hit is checked, so the
            // element counts even when another GUI object covers it.
            if (result.gameObject.transform.IsChildOf(element.transform))
                return true;
        }
        return false;
    }

    // The element or one of its children is the topmost GUI object under the pointer.
    public static bool CheckIfGUIElementTouchedFirst(GameObject element)
    {
        List<RaycastResult> results = RaycastGUI();
        // RaycastAll sorts hits with the topmost first, so only the first hit is checked.
        return results.Count > 0 && results[0].gameObject.transform.IsChildOf(element.transform);
    }

    private static List<RaycastResult> RaycastGUI()
    {
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, results);
        return results;
    }

    #endregion
}
