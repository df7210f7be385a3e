/*
 * Row that links a room_id to an item id and an item count.
 */
using UnityEngine;

public class RoomCollectionItemConfiguration : BaseIdClass 
{
    public int room_id;
    public int item_id;
    public int item_count;
}
