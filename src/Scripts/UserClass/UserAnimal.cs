/*
 * Serializable animal placed in a user's animal building; its feeding state is derived from its
 * timestamps.
 */
using System;

[Serializable]
public class UserAnimal : BaseIdClass
{
    public int user_id;
    public int user_level;
    public int city_building_id;
    public int animal_id;
		public int start_time;
		public int finish_time;

		public UserAnimal(AnimalConfiguration animal, AnimalBuilding building)
		{
			animal_id = animal.id;
			city_building_id = building.userBuilding.id;
		}

		public bool isFat 
		{	
			// Fat once a nonzero finish_time has been reached, eating while it is still ahead, and
			// hungry only when both times are zero.
			get { return finish_time != 0 && !(finish_time > Helpers.GetCurrentTime()); }	
		}

		public bool isHungry 
		{
			get { return finish_time == 0 && start_time == 0; }	
		}

		public bool isEating 
		{	
			get { return finish_time != 0 && finish_time > Helpers.GetCurrentTime()	; }
		}
}
