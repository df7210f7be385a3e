/*
 * UFO reward line that adds an index to an item count.
 */
using System;

[System.Serializable]
public class UserUfoReward : ItemWithCount
{
	public int index;
}
