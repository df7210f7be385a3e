/*
 * Item-and-count cost row linked to a room by room_id; RoomConfiguration.cost holds rows of this
 * type.
 */
using UnityEngine;

public class RoomCostConfiguration : ItemWithCount 
{
    public int room_id;
}
