/*
 * Keeps a running count per achievement type in a shared state holder keyed by type.
 * IncrementAchievement adds to the stored value and SetCount only ever raises it. Both go through
 * SetNewCount, which updates or creates the entry and then hands the old and new values to the
 * achievement manager's completion check. Every mutating entry point does nothing while the player
 * is at a friend's farm. SetCalculatableCounts reads totals from the game state (warehouse
 * capacity, building counts, friends, daily day, unlocked regions) and pushes them through
 * SetCount, so these counts can rise but never fall.
 */
using System;

[Serializable]
public class AchievementCounter
{
    /// <summary>
    /// The single member takes its numeric value from the configuration constant, so casting it to
    /// int gives a type id the int-based methods accept.
    /// </summary>
    public enum AchievementType { decoration = AchievementConfiguration.ACHIEVEMENT_TYPE_DECORATIONS_MONEY }

    /// <summary>
    /// Entries are keyed by achievement type; new entries get an id equal to that type.
    /// </summary>
    StateHolder<AchievementCount> _counts;

    public AchievementCounter(StateHolder<AchievementCount> counts)
    {
        _counts = counts;
    }

    #region Game actions

    /// <summary>
    /// A missing type counts as zero: stored 5 plus count 3 gives 8, while no entry plus count 3
    /// gives 3. A negative count lowers the stored value.
    /// </summary>
    public void IncrementAchievement(int achievementType, int count)
    {
        GameManager gm = GameManager.instance;
        if (gm.atFriendsFarm) { return; }

        bool have = _counts.dict.ContainsKey(achievementType);

        int finalCount = have ? 
            _counts.dict[achievementType].count + count 
            : count;
        SetNewCount(achievementType, finalCount);
    }

    #endregion

    #region Achievement actions
    
    /// <summary>
    /// Reading an unknown type returns 0 and does not create an entry.
    /// </summary>
    public int GetCount(int achievementType)
    {
        if (_counts.dict.ContainsKey(achievementType))
        {
            return _counts.dict[achievementType].count;
        }

        return 0;
    }

    // changes only if new count is higher
    public void SetCount(int achievementType, int count)
    {
        GameManager gm = GameManager.instance;
        if (gm.atFriendsFarm) { return; }

        bool have = _counts.dict.ContainsKey(achievementType);

        // With stored 10, a count of 7 leaves the value as is and 12 replaces it; a missing entry
        // is always written, even with 0.
        if (!have || count > _counts.dict[achievementType].count)
        {
            SetNewCount(achievementType, count);
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// For a new entry previousCount stays 0, so the completion check sees a move from 0 to the new
    /// count.
    /// </summary>
    void SetNewCount(int achievementType, int count)
    {
        bool have = _counts.dict.ContainsKey(achievementType);
        int previousCount = 0;

        if (have)
        {
            previousCount = _counts.dict[achievementType].count;
            _counts.dict[achievementType].count = count;
        }
        else
        {
            AchievementCount achievementCount = new AchievementCount
            {
                id = achievementType, 
                achievementType = achievementType, 
                count = count
            };
            _counts.add(achievementCount);
        }

        // Runs after the store is updated and on every write, even when the value did not change.
        GameManager.instance.achievementManager.CheckCompletion(achievementType, previousCount, count);
    }

    #endregion

    public void SetCalculatableCounts()
    {
        GameManager gm = GameManager.instance;
        if (gm.atFriendsFarm) { return; }

        // Requires at least one warehouse building; the first one's configured specific_1 value is
        // taken as the capacity.
        int warehouseCapacity = GameConfiguration.GetBuilding(gm.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).specific_1;
        // These calls go through gm.gameState.achievementCounter rather than this instance, and
        // each still passes through SetCount's only-if-higher rule.
        gm.gameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_WAREHOUSE, warehouseCapacity);
        gm.gameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_FACTORIES, gm.gameState.GetBuildingCountWithType(BuildingConfiguration.BUILDING_TYPE_FACTORY));
        gm.gameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_BEDS, gm.gameState.GetBuildingCountWithType(BuildingConfiguration.BUILDING_TYPE_PLANT));
        // number of users friends
        gm.gameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_FRIENDS, gm.userFriends.Count); 
        // number of logged in days
        gm.gameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_DAILY, gm.gameState.CurrentDailyDay);
        gm.gameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_WORLD_MAP, OrdersGenerator.GetUnlockedRegions(false).Count);
    }
}
