using UnityEngine;

/* Collection reward configuration (collection_reward_configuration): 

"id":1,
"room_id":6,
"reward_number":1,
"reward_type":1,
"reward_id":88,
"reward_count":1
*/

[System.Serializable]
public class CollectionRewardConfiguration : BaseIdClass { 
	public const int TYPE_ITEM = 1;
	public const int TYPE_BUILDING = 2;

	public int room_id;
	public int reward_number;
	public int reward_type;
	public int reward_id;
	public int reward_count;
}
