/*
 * After Tutorial_05, points the arrow until at least three cowshed cows are hungry. It targets the
 * a_fc_6_c_i item when the items panel is open, a fat cow while an item is dragged, and the
 * cowshed when the panel is closed.
 */
using UnityEngine; 
using SmartLocalization; 
using Debug = UnityEngine.Debug;

public class Tutorial_06 : TutorialBase{

    public Tutorial_06()
    {
        Name = "Tutorial_06";
    } 

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_05")) return false;
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        DisableManualMapScrool();
        DisableManualZoom(); 

        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial7_hint1"), new Vector2(-560, 140));

        while (GameConfiguration.GetHungryAnimalsCount(AnimalConfiguration.COW, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED) < 3)
        {
            // Unlike the earlier tutorials, any open items panel counts here; the building it
            // belongs to isn't checked.
            if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel"))
            {
                if (GameManager.instance.GUI.AnyGUIElementIsDragged)
                {
                    PointArrowToFatAnimal(AnimalConfiguration.COW, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED);
                }
                else
                {
                    PointArrowToGuiElement("BottomItemsPanel" + "/" + "ScrollView/Viewport/Content/" + "a_fc_6_c_i");
                }
            }
            else
            {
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
