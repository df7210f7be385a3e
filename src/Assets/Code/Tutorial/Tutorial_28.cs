/*
 * Leads the player into the dungeon after Tutorial_25, at GUI level 8 or higher, with no window
 * open. After a two-line dialog, calls return false with an arrow at the elevator until the player
 * is in the dungeon. There a four-line dialog follows, and while the dungeon has neither an empty
 * nor an opened room, room 1 is focused and its closed-room button is pointed at. Start returns
 * true once either kind of room exists.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class Tutorial_28 : TutorialBase
{
    public Tutorial_28()
    {
        Name = "Tutorial_28";
    }
	
    public override bool Start()
    {
        if(!HasCompletedTutorial("Tutorial_25"))
            return false;
		
		if (GetCurrentLevelOnGui() < 8)
			return false;
		
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom(); 
		
		if (GameManager.instance.GUI.AnyWindowIsVisible())
			return false;
		
		int stepId = 1, leftHeroId = 1, rightHeroId = -1;
		List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial34_dialogue1_1")));
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial34_dialogue1_2")));
		ShowDialog(stepId, leftHeroId, rightHeroId, list); 
			
		if (!DialogIsClosed())
			return false;

		if (!GameManager.instance.atDungeon)
		{
			GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial34_hint1"), new Vector2(-220f, 230f), true);
			PointArrowToBuildingBySubType(BuildingConfiguration.BUILDING_SUBTYPE_ELEVATOR);
			return false;
		}
		
		// The check above already returned for the non-dungeon case, so this block runs on every
		// call that gets here.
		if (GameManager.instance.atDungeon)
		{
			int dungeonStepId = 2, dungeonLeftHeroId = 1, dungeonRightHeroId = -1;
			list = new List<KeyValuePair<int, string>>();
			list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial34_dialogue2_1")));
			list.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial34_dialogue2_2")));
			list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial34_dialogue2_3")));
			list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial34_dialogue2_4")));
			ShowDialog(dungeonStepId, dungeonLeftHeroId, dungeonRightHeroId, list); 
				
			if (!DialogIsClosed())
				return false;
			
			UserRoom emptyRoom = GameManager.instance.gameState.GetEmptyRoom();
			UserRoom openedRoom = GameManager.instance.gameState.GetOpenedRoom();
				
			// Either an empty or an opened room is enough to finish; the hint shows only while
			// both lookups return null.
			if (emptyRoom == null && openedRoom == null)
			{
				GameManager.instance.dungeon.FocusOnRoom(1);
				GameObject room1 = GameManager.instance.dungeon.GetRoomObject(1);
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial34_hint2"), new Vector2(-260f, 230f), true);
				// The path joins the room's parent name and its own name; for example, parent
				// Rooms and room Room1 give Rooms/Room1/RoomClosed/Button.
				PointArrowToDungeonElement(room1.transform.parent.gameObject.name +  "/" + room1.name + "/RoomClosed/Button");
				return false;
			}
		}
		
		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
