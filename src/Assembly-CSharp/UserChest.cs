/*
 * Serializable chest record that adds paid, taken and skipped flags and creation and opening times
 * to an item count.
 */
using System;

[System.Serializable]
public class UserChest : ItemWithCount
{
	public bool hard_paid;
	public bool is_taken;
	public bool is_skipped;
	public int time_created;
	public int time_opened;
}
