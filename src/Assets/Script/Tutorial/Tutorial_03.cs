/*
 * Once the prerequisite land tutorial is done, waits until the cowshed holds at least three cows,
 * steering the player on each call. With the items panel open for an animal building, the arrow
 * goes to the a_fc_6 item, or to the cowshed while something is dragged. Otherwise it points at
 * the cowshed itself. Returns true only after the count is reached and the arrow, panels and popup
 * are cleared.
 */
using UnityEngine;
using SmartLocalization; 

using Debug = UnityEngine.Debug;

public class Tutorial_03 : TutorialBase{

    public Tutorial_03()
    {
        Name = "Tutorial_03";
    } 

    public override bool Start()
    {
        if (!HasCompletedTutorial(TUTORIAL_SUPERFARM_LAND)) return false;
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        DisableManualMapScrool();
        DisableManualZoom(); 

	    // The body always returns false, so the loop runs at most once per call.
	    while (GameConfiguration.GetAnimalsCount(AnimalConfiguration.COW, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED) < 3)
        { 
            if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel") &&
                GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<Panel>().Building is AnimalBuilding)
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial4_hint2"), new Vector2(-560, 140));
                if (GameManager.instance.GUI.AnyGUIElementIsDragged) 
                {
                    PointArrowToBuildingBySubType(BuildingConfiguration.BUILDING_SUBTYPE_COWSHED);
                }
                else
                {
                    PointArrowToGuiElement("BottomItemsPanel" + "/" + "ScrollView/Viewport/Content/" + "a_fc_6");
                }
            }
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial4_hint1"), new Vector2(-560, 140));
                PointArrowToBuildingBySubType(BuildingConfiguration.BUILDING_SUBTYPE_COWSHED);
            }
            return false;
        }

        TutorialBase.RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true, false);
        GameManager.instance.GUI.HideTutorialPopup();

        return true;
    }
}
