/*
 * Runs the tutorial after Tutorial_13 around loading the truck: a one-line dialog, then hints
 * while the truck waits for loading, then a second dialog. Start returns false at each unfinished
 * step and true once the second dialog is closed.
 */
using SmartLocalization;

public class Tutorial_14 : TutorialBase
{
    public Tutorial_14()
    {
        Name = "Tutorial_14";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_13"))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        int stepId = 1;
        int leftHeroId = 0;
        int rightHeroId = -1;
        var lines = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial16_dialogue1_1")));
        ShowDialog(stepId, leftHeroId, rightHeroId, lines);

        if (!DialogIsClosed())
        {
            return false;
        }

        // While the truck waits for loading, an open Orders window gets its ButtonActive pointed
        // at; otherwise the arrow points at the subtype 20 building.
        if (GameManager.instance.Truck.IsWaitingForLoading())
        {
            if (GameManager.instance.GUI.IsWindowVisible("Orders"))
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial16_hint2"), new UnityEngine.Vector2(-256, -120), false);
                PointArrowToGuiElement("Orders/ButtonActive");
            }
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial16_hint1"), new UnityEngine.Vector2(-560, 160), false);
                PointArrowToBuildingBySubType(20);
            }
            return false;
        }

        // This cleanup runs on every call that gets past the loading check, also while the second
        // dialog is still open, and is repeated before returning true.
        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();

        stepId = 2;
        leftHeroId = 1;
        // The second dialog sets both hero ids, 1 on the left and 0 on the right, where the first
        // one passes -1 on the right.
        rightHeroId = 0;
        lines = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial16_dialogue2_1")));
        ShowDialog(stepId, leftHeroId, rightHeroId, lines);

        if (!DialogIsClosed())
        {
            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
