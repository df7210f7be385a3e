/*
 * Runs the tutorial after Tutorial_09 that waits for GUI level 2 and no open window, shows a
 * two-line dialog and an animation window, then guides the player until HasNonEmptyBeds is false.
 * Input, map scroll and zoom are locked on every call from the start. Start returns false at each
 * unfinished step and true once the beds check passes, after clearing the arrow, panels and popup.
 */
using SmartLocalization;
using UnityEngine;

public class Tutorial_10 : TutorialBase
{
    public Tutorial_10()
    {
        Name = "Tutorial_10";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_09"))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        BlockEverything();
        DisableManualMapScrool();
        DisableManualZoom();

        if (GetCurrentLevelOnGui() < 2)
        {
            return false;
        }

        RemoveArrow();

        if (GameManager.instance.GUI.AnyWindowIsVisible())
        {
            return false;
        }

        int stepId = 1;
        int leftHeroId = 1;
        int rightHeroId = -1;
        var lines = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial11_dialogue1_1")));
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial11_dialogue1_2")));
        ShowDialog(stepId, leftHeroId, rightHeroId, lines);

        if (!DialogIsClosed())
        {
            return false;
        }

        // Step 2 is the animation window in crop state; the next check waits until it is hidden
        // again.
        ShowWindowOnce(2, "TutorAnimWindow", TutorialAnimationWindow.STATE_CROP);

        if (GameManager.instance.GUI.IsWindowVisible("TutorAnimWindow"))
        {
            return false;
        }

        // The body always returns, so this loop runs at most once and acts as a single check per
        // call.
        while (HasNonEmptyBeds())
        {
            GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial11_hint1"), new Vector2(-560, 120), false);

            // With the bottom items panel open for a bed building, the arrow goes to the panel
            // item pl_c_i until something is dragged, then back to a bed.
            if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel") && GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<Panel>().Building is BedBuilding)
            {
                if (GameManager.instance.GUI.AnyGUIElementIsDragged)
                {
                    PointArrowToBed(true, string.Empty, !GameManager.instance.TutorialEngine.ArrowIsPointing);
                }
                else
                {
                    PointArrowToGuiElement("BottomItemsPanel/ScrollView/Viewport/Content/pl_c_i");
                }
            }
            else
            {
                PointArrowToBed(true, string.Empty, !GameManager.instance.TutorialEngine.ArrowIsPointing);
            }

            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
