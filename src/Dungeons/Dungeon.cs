/*
 * Registers itself as the game's dungeon on Start, refreshes every collection room, then marks
 * itself ready and asks GameManager to check readiness. Rooms can be focused or fetched by roomId.
 */
using UnityEngine;
using System.Collections.Generic;

public class Dungeon : MonoBehaviour {

    public List<CollectionRoom> collectionRooms;

    public bool IsReady;

    private void Start () {
        GameManager.instance.dungeon = this;
        // Rooms are refreshed before IsReady is set, so readiness implies up-to-date rooms.
        UpdateRooms();
        IsReady = true;
        GameManager.instance.CheckReady();
    }

    private void UpdateRooms() {
        foreach(CollectionRoom room in collectionRooms) {
            room.UpdateRoom();
        }
    }

    public void FocusOnRoom(int roomId) {
        // Every room with a matching id is focused, not just the first.
        foreach(CollectionRoom room in collectionRooms) {
            if(room.roomId == roomId) {
                room.GetComponent<RoomFocusController>().FocusOnRoom();
            }
        }
    }

    public GameObject GetRoomObject(int roomId) {
        foreach(CollectionRoom room in collectionRooms) {
            if(room.roomId == roomId) {
                return room.gameObject;
            }
        }
        // Returns the first match, or null when no room has that id.
        return null;
    }
}
