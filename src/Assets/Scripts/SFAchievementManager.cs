/*
 * Tracks achievement levels for each counter type against the configuration's sorted list.
 * CheckCompletion records a user achievement for each level whose requirement the counter has just
 * crossed, then refreshes the house indicator and reports to Google Play Games. Rewards are taken
 * level by level: GetNextAchievement finds the first level in the list without a taken reward,
 * CanTake compares the counter with it, and TakeAchievement marks it, creating the record if
 * needed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Achievements of the farm: completion by the counters of AchievementCounter, rewards taken level by level,
/// the house indicator and the progress sent to Google Play Games (Unity's Social API)
/// </summary>
public class SFAchievementManager
{
    // called by AchievementCounter when a counter changes
    public void CheckCompletion(int achievementType, int previousCount, int count)
    {
        bool completed = false;

        foreach (AchievementConfiguration achievement in GameConfiguration.sortedAchievementList)
        {
            // A level completes only when the counter crosses its requirement in this change:
            // previous 4 and count 10 complete requirements 5 and 10 but not 4. A level that
            // already has a record is not added again.
            if (achievement.achievement_type == achievementType
                && previousCount < achievement.requirement
                && achievement.requirement <= count
                && GameManager.instance.gameState.GetAchievement(achievement.id) == null)
            {
                GameManager.instance.gameState.userAchievements.add(new UserAchievement(achievement.id));
                completed = true;
            }
        }

        if (completed)
        {
            UpdateBuildingIndicator();
            UpdateGPGSAchievements();
        }
    }

    public UserAchievement GetMaxTakenAchievement(int achievementType)
    {
        UserAchievement result = null;

        foreach (UserAchievement userAchievement in GameManager.instance.gameState.userAchievements.list)
        {
            // Keeps the highest level among records of this type with a taken reward, or null if
            // there is none.
            if (userAchievement.rewardTaken
                && userAchievement.Configuration.achievement_type == achievementType
                && (result == null || userAchievement.Configuration.level > result.Configuration.level))
            {
                result = userAchievement;
            }
        }

        return result;
    }

    // the lowest level whose reward is not taken yet
    public AchievementConfiguration GetNextAchievement(int achievementType)
    {
        foreach (AchievementConfiguration achievement in GameConfiguration.sortedAchievementList)
        {
            if (achievement.achievement_type != achievementType)
            {
                continue;
            }

            UserAchievement userAchievement = GameManager.instance.gameState.GetAchievement(achievement.id);
            // A level with no record or with an untaken reward stops the search, so levels are
            // offered one at a time in list order even if later ones are complete.
            if (userAchievement == null || !userAchievement.rewardTaken)
            {
                return achievement;
            }
        }

        return null;
    }

    public bool CanTake(int achievementType, int currentCount)
    {
        AchievementConfiguration nextAchievement = GetNextAchievement(achievementType);
        // The counter is compared with the next level's requirement rather than with a record, so
        // a level can be taken without CheckCompletion having stored it.
        return nextAchievement != null && currentCount >= nextAchievement.requirement;
    }

    public void TakeAchievement(AchievementConfiguration achievement)
    {
        UserAchievement userAchievement = GameManager.instance.gameState.GetAchievement(achievement.id);
        // Taking a level that was never recorded creates its record, so this also works without an
        // earlier CheckCompletion.
        if (userAchievement == null)
        {
            userAchievement = new UserAchievement(achievement.id);
            GameManager.instance.gameState.userAchievements.add(userAchievement);
        }

        userAchievement.rewardTaken = true;
    }

    // the first achievement type (in the window's order) with a reward to take, -1 when none
    public int NotTakenAchievementType
    {
        get
        {
            foreach (int achievementType in AchievementConfiguration.achievements)
            {
                if (CanTake(achievementType, GameManager.instance.gameState.achievementCounter.GetCount(achievementType)))
                {
                    return achievementType;
                }
            }

            return -1;
        }
    }

    // the house opens the achievements window: it shows an indicator while a reward waits
    public void UpdateBuildingIndicator()
    {
        if (GameManager.instance.location == null)
        {
            return;
        }

        List<UserBuilding> houses = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_HOUSE);
        // Only the first house in the game state is checked; with no house, or no building object
        // for it, the indicator is left as it is.
        Building house = houses.Count > 0 ? GameManager.instance.location.GetBuildingWithUserBuilding(houses[0]) : null;

        if (house != null)
        {
            house.SetBuildingIndicator(!GameManager.instance.atFriendsFarm && NotTakenAchievementType != -1);
        }
    }

    // Google Play Games: simple achievements unlock at the requirement, incremental ones report the percent done
    public static void UpdateGPGSAchievements()
    {
        // Authenticates first and reports nothing if that fails; each achievement with a gpgs_id
        // is then reported from its current counter.
        Social.localUser.Authenticate(success =>
        {
            if (!success)
            {
                return;
            }

            foreach (AchievementConfiguration achievement in GameConfiguration.sortedAchievementList)
            {
                if (string.IsNullOrEmpty(achievement.gpgs_id))
                {
                    continue;
                }

                int count = GameManager.instance.gameState.achievementCounter.GetCount(achievement.achievement_type);
                // Incremental achievements report count over requirement as a percent, capped at
                // 100, so 3 of 12 gives 25; the others report 100 or 0.
                double progress = achievement.gpgs_type == AchievementConfiguration.GPGS_TYPE_INCREMENT
                    ? Mathf.Min(100f, count * 100f / achievement.requirement)
                    : (count >= achievement.requirement ? 100.0 : 0.0);

                Social.ReportProgress(achievement.gpgs_id, progress, reported => { });
            }
        });
    }
}
