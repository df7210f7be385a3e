/*
 * Planted seed record whose constructor works out the finish time from the given start time.
 */
using System;

[System.Serializable]
public class UserSeed : BaseIdClass
{
	public int userBuildingId;
	public int seedId;
	public int startTime;
	public int finishTime;

	public UserSeed (int buildingId, SeedConfiguration seed, int seedStartTime)
	{
		userBuildingId = buildingId;
		seedId = seed.id;
		startTime = seedStartTime;

		// Until the Tutorial_01 quest is completed, every seed finishes 10 units after it starts.
		// After that it uses the seed's grow_time, shortened by SpeedUpProduction while a
		// subscription is active.
		var isTutorialQuestPassed = GameManager.instance.TutorialEngine.IsQuestCompleted ("Tutorial_01");
		if (isTutorialQuestPassed) {
			int seedDuration = seed.grow_time;
			if (GameManager.instance.gameState.HasActiveSubscriptions ())
				seedDuration = SubscriptionConfiguration.SpeedUpProduction (seedDuration);
			finishTime = startTime + seedDuration;
		} else {
			finishTime = startTime + 10;
		}
	}

	public bool IsReady {
		get { 
			// Unlike UserCraft, reaching finishTime exactly already counts as ready.
			return finishTime <= Helpers.GetCurrentTime ();
		}
	}
}
