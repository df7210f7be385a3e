/*
 * Guides the player to upgrade the first warehouse once Tutorial_19 is done. While that warehouse
 * is at level 1, each call picks one hint and arrow from what is open (no storage window, the
 * storage window, then its finalize window) and returns false. Once the level differs from 1, it
 * clears the arrow, panels and popup, queues the daily bonus window if a bonus can be taken, and
 * returns true.
 */
using UnityEngine;
using SmartLocalization;

public class Tutorial_20 : TutorialBase
{
    public Tutorial_20()
    {
        Name = "Tutorial_20";
    }
	
    public override bool Start()
    {
        if(!HasCompletedTutorial("Tutorial_19"))
            return false;
		
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom();
			
		// Takes the first warehouse in the list, so at least one must exist by this step.
		UserBuilding storageB = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0];
			
		if (storageB.configuration.level == 1)
		{
			if (GameManager.instance.GUI.IsWindowVisible("StorageWindow"))
			{
				if (GameManager.instance.GUI.IsWindowVisible("FinalizeWindow"))
				{
					GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial30_hint3"), new Vector2(-560f, -100f));
					PointArrowToGuiElement("FinalizeWindow/Buttons/GreenButtonBig");
				}
				else
				{
					GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial30_hint2"), new Vector2(-560f, -100f));
					PointArrowToGuiElement("StorageWindow/GreenButtonBig");
				}
			}
			else
			{
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial30_hint1"), new Vector2(-560f, 140f));
				PointArrowToBuildingBySubType(1000);
			}
			return false;
		}
			
		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
			
		if (DailyBonusWindow.CanTakeDailyBonus())
		{
			QueueWindowOnce(2, "DailyBonusWindow");
		}
			
		return true;
    }
}
