/*
 * Teaches feeding: after Tutorial_03 it shows a one-phrase dialog and the feed animation window
 * once. It then points the arrow until at least three cows in the cowshed are eating. Start
 * returns false while the dialog or window is open or the goal is unmet. It returns true after
 * clearing the arrow, panels and popup.
 */
using System.Collections.Generic;
using UnityEngine; 
using SmartLocalization; 
using Debug = UnityEngine.Debug;

public class Tutorial_04 : TutorialBase{

    public Tutorial_04()
    {
        Name = "Tutorial_04";
    } 

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_03")) return false;
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        DisableManualMapScrool();
        DisableManualZoom(); 

        int stepId = 1;
        int leftHeroId = 0;
        int rightHeroId = -1;
        List<KeyValuePair<int, string>> phrases = new List<KeyValuePair<int, string>>();
        phrases.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial5_dialogue1_1")));
        ShowDialog(stepId, leftHeroId, rightHeroId, phrases);
        if (!DialogIsClosed())
        {
            return false;
        }

        stepId = 2;
        ShowWindowOnce(stepId, "TutorAnimWindow", TutorialAnimationWindow.STATE_FEED);
        if (GameManager.instance.GUI.IsWindowVisible("TutorAnimWindow"))
        {
            return false;
        }
        // Shown again on every call that gets past the window step, including the final one just
        // before HideTutorialPopup.
        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial5_hint1"), new Vector2(-560, 140));

	    while (GameConfiguration.GetEatingAnimalsCount(AnimalConfiguration.COW, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED) < 3)
        { 
            if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel") &&
                GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<Panel>().Building is AnimalBuilding)
            {
                // While food is dragged, the arrow points at the first hungry cow in the last
                // matching cowshed; otherwise it points at the cow-food item in the panel.
                if (GameManager.instance.GUI.AnyGUIElementIsDragged)
                {
                    PointArrowToHungryAnimal(AnimalConfiguration.COW, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED);
                }
                else
                {
                    PointArrowToGuiElement("BottomItemsPanel" + "/" + "ScrollView/Viewport/Content/" + "cow-food");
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
