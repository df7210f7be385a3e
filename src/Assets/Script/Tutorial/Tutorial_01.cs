/*
 * Guides the player through planting once the start comix is completed. It shows a two-phrase
 * dialog, then a planting animation window once, then points the arrow until no bed is left
 * without a seed. Start returns false at each pending step and true after clearing the arrow,
 * panels and popup. The once-only steps are skipped on later calls because their keys are
 * remembered.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class Tutorial_01 : TutorialBase{ 
    public Tutorial_01()
    {
        Name = "Tutorial_01";
    } 

    public override bool Start()
    {
        // Nothing is changed, not even HasWorkingTutorials, until the prerequisite is met.
        if (!HasCompletedTutorial(TUTORIAL_START_COMIX)) return false;
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        DisableManualMapScrool();
        DisableManualZoom();
    
	    int stepId = 1;
        int leftHeroId = 0;
        int rightHeroId = -1;
        List<KeyValuePair<int, string>> phrases = new List<KeyValuePair<int, string>>();
        phrases.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial2_dialogue1_1")));
        phrases.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial2_dialogue1_2")));
        ShowDialog(stepId, leftHeroId, rightHeroId, phrases);
        // ShowDialog returns right away, so this check is what holds the tutorial on step 1 while
        // the panel is open.
        if (!DialogIsClosed())
        {
            return false;
        }
        stepId = 2;
        ShowWindowOnce(stepId, "TutorAnimWindow", TutorialAnimationWindow.STATE_PLANT);
        if (GameManager.instance.GUI.IsWindowVisible("TutorAnimWindow"))
        {
            return false;
        }

	    // The body always returns false, so the while acts as a single check per call.
	    while (HasEmptyBeds())
        { 
            if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel") &&
                GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<Panel>().Building is BedBuilding)
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial2_hint2"), new Vector2(-530, 150));
                // While an item is dragged, the arrow moves to an empty bed; the camera moves only
                // if ArrowIsPointing was false.
                if (GameManager.instance.GUI.AnyGUIElementIsDragged) 
                {
                    PointArrowToBed(false, string.Empty, !GameManager.instance.TutorialEngine.ArrowIsPointing);
                }
                else
                {
                    PointArrowToGuiElement("BottomItemsPanel" + "/" + "ScrollView/Viewport/Content/" + "pl_1");
                }
            }
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial2_hint1"), new Vector2(-530, 150));
                PointArrowToBed(false, string.Empty, !GameManager.instance.TutorialEngine.ArrowIsPointing);
            }
            return false;
        }

        TutorialBase.RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true, false);
        GameManager.instance.GUI.HideTutorialPopup();

        return true;  
    }
}
