/*
 * Decides whether the tutorial step that walks the player from the farm to the dungeon during an
 * active event should run, and shows its guidance. Start needs tutorial "Tutorial_26" to be done
 * and a GUI level of at least 10. It returns true at once if more than one room is already open.
 * Otherwise it needs an active event with a UFO sent. On the farm it points at the elevator and
 * returns false. In the dungeon it shows a dialog and returns true.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;

public class Tutorial_LeadToDungeonAfterEvent : TutorialBase
{
 	public Tutorial_LeadToDungeonAfterEvent() : base()
  {
    Name = "Tutorial_LeadToDungeonAfterEvent";
  }

  public override bool Start()
  {
    if (!HasCompletedTutorial("Tutorial_26"))
      return false;
    if (GetCurrentLevelOnGui() < 10)
      return false;

    bool hasUnlockedRooms = GameManager.instance.gameState.GetOpenRoomCount() > 1;
    if (hasUnlockedRooms)
      return true;

    if (!GameManager.instance.gameState.HasActiveEvent)
      return false;
    if (!GameManager.instance.ufoSended)
      return false;
    
    // Set before the window check below, so the engine is marked as having a working tutorial even
    // when this call then returns false.
    GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
    
    // On the farm, guidance starts only while the event window is open.
    if (!GameManager.instance.atDungeon && !GameManager.instance.GUI.IsWindowVisible("EventWindow"))
      return false;

    DisableManualMapScrool();
    DisableManualZoom();

    if (!GameManager.instance.atDungeon)
    {
      GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial42_hint1"), new Vector2(-220.0f, 230.0f), true, false);
      PointArrowToBuildingBySubType(BuildingConfiguration.BUILDING_SUBTYPE_ELEVATOR, true);
      return false;
    }

    if (GameManager.instance.atDungeon)
    {
      GameManager.instance.dungeon.FocusOnRoom(5);

      int dialogCharacterId = 1;
      int dialogCharacterEmotion = 1;
      
      int rightBottomCharacterId = -1;
      
      List<KeyValuePair<int, string>> dialogMessages = new  List<KeyValuePair<int, string>>();
      dialogMessages.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial42_hint2")));
      ShowDialog(dialogCharacterId, dialogCharacterEmotion, rightBottomCharacterId, dialogMessages);
    }
    
		return true;
  }
}
