/*
 * UFO cost line that adds an index and a loaded count to an item count.
 */
using System;

[System.Serializable]
public class UserUfoCost : ItemWithCount
{
	public int index;
	public int item_count_loaded;
}
