/*
 * Shows the opened dungeon room's info after Tutorial_28. It returns false until the player is in
 * the dungeon with an opened room and no window open except the collection prize info. Then, after
 * a three-line dialog, it points at that room's Info button until the prize info window opens, and
 * returns true.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class Tutorial_29 : TutorialBase
{
    public Tutorial_29()
    {
        Name = "Tutorial_29";
    }
	
    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_28"))
            return false;
		
		if (!GameManager.instance.atDungeon)
			return false;
		
		if (GameManager.instance.GUI.AnyWindowIsVisibleExcept(Wnd.CollectionPrizeInfo))
			return false;
		
		UserRoom openedRoom = GameManager.instance.gameState.GetOpenedRoom();
		
		if (openedRoom == null)
			return false;
		
		// Set only after all entry checks pass, so calls that return earlier leave the flag as it
		// was.
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		
		GameManager.instance.dungeon.FocusOnRoom(1);
		DisableManualMapScrool();
		DisableManualZoom();
		
		int stepId = 1, leftHeroId = 1, rightHeroId = -1;
		List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial35_dialogue1_1")));
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial35_dialogue1_2")));
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial35_dialogue1_3")));
		
		ShowDialog(stepId, leftHeroId, rightHeroId, list);
			
		if (!DialogIsClosed())
			return false;

		if (!GameManager.instance.GUI.IsWindowVisible(Wnd.CollectionPrizeInfo))
		{
			// The arrow targets the opened room by its id, while the camera focuses on room 1.
			GameObject pointedRoomObj = GameManager.instance.dungeon.GetRoomObject(openedRoom.id);
			GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial35_hint1"), new Vector2(-260f, 230f), true);
			PointArrowToDungeonElement(pointedRoomObj.transform.parent.gameObject.name +  "/" + pointedRoomObj.name + "/RoomDecorated/Info");
			return false;
		}
		
		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels();
		GameManager.instance.GUI.HideTutorialPopup();
		
		return true;
    }
}
