/*
 * Crafting job whose IsReady becomes true only once the current time has passed finish_time.
 */
using System;

[System.Serializable]
public class UserCraft : BaseIdClass
{
	public int recipe_id;
	public int start_time;
	public int finish_time;

	public bool IsReady {
		get { 
			// The comparison is strict, so at exactly finish_time the craft is not ready yet.
			return finish_time < Helpers.GetCurrentTime ();
		}
	}
}
