/*
 * Tree growth record whose constructor takes the building id and grow time from a TreeBuilding and
 * starts a new, unwatered cycle at the current time.
 */
using System;

[System.Serializable]
public class UserTree : BaseIdClass
{
	public int userBuildingId;
	public int startTime;
	public int finishTime;
	public int growCount;
	public bool isWatered;

	public UserTree (TreeBuilding tree)
	{
		userBuildingId = tree.userBuilding.id;
		startTime = Helpers.GetCurrentTime ();
		finishTime = Helpers.GetCurrentTime () + tree.growTime;
		growCount = 0;
		isWatered = false;
	}
}
