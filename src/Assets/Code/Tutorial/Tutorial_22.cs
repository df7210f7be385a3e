/*
 * Leads from a dialogue to the dungeon teaser after Tutorial_21. Each call re-checks in order: no
 * window but the dungeon teaser may be open, and the extended dialog must be closed. Then the
 * camera centres on the first elevator, and two delayed actions raise it halfway and point the
 * arrow at it. Start returns true only once the teaser window is visible, after clearing the
 * arrow, panels and popup.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class Tutorial_22 : TutorialBase
{
    public Tutorial_22()
    {
        Name = "Tutorial_22";
    }
	
    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_21"))
            return false;
		
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom();
		
		// The teaser is excepted because it is the window that ends this step; any other open
		// window holds the tutorial back.
		if (GameManager.instance.GUI.AnyWindowIsVisibleExcept(Wnd.TeaserDungeon))
			return false;
		
		int stepId = 1;
		// The key of each entry is a pair of ints, handed to ShowDialogExtended along with its
		// localized line.
		List<KeyValuePair<KeyValuePair<int, int>, string>> list = new List<KeyValuePair<KeyValuePair<int, int>, string>>();
		list.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, 1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue1_1")));
		list.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(2, -1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue1_2")));
		list.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, 2), LanguageManager.Instance.GetTextValue("tutorial32_dialogue2_1")));
		list.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, 2), LanguageManager.Instance.GetTextValue("tutorial32_dialogue2_2")));
		list.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, 2), LanguageManager.Instance.GetTextValue("tutorial32_dialogue2_3")));
		list.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(2, 1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue3_1")));
		list.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, 2), LanguageManager.Instance.GetTextValue("tutorial32_dialogue3_2")));
		list.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(1, -1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue4_1")));
		list.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(2, 1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue4_2")));
		list.Add(new KeyValuePair<KeyValuePair<int, int>, string>(new KeyValuePair<int, int>(2, 1), LanguageManager.Instance.GetTextValue("tutorial32_dialogue4_3")));
		ShowDialogExtended(stepId, list);
		
		if (!DialogIsClosed())
			return false;
		
		
		BlockEverything();
		// Maps the first elevator record to its placed Building; the lookup indexes the first
		// result, so an elevator must exist.
		Building elevatorBuilding = GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_ELEVATOR)[0]];
		// Converts the elevator's local position to world space through its parent so the
		// background can move to it.
		GameManager.instance.background.MoveToPosition(elevatorBuilding.transform.parent.TransformPoint(elevatorBuilding.transform.localPosition));
		MakeActionWithDelayOncePerLaunch(2, 1, () => {(elevatorBuilding as ElevatorBuilding).AnimateHalfUp();});
		MakeActionWithDelayOncePerLaunch(3, 3, () => {PointArrowToBuildingBySubType(BuildingConfiguration.BUILDING_SUBTYPE_ELEVATOR);});
		
		// Until the teaser window opens, the method stops here, and the next call repeats the
		// steps above.
		if (!GameManager.instance.GUI.IsWindowVisible(Wnd.TeaserDungeon))
			return false;
			
		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
			
		return true;
    }
}
