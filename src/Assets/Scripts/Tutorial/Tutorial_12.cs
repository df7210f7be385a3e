/*
 * Runs the tutorial after Tutorial_11 that shows a one-line dialog and then guides the player
 * until the first subtype 400 building is no longer STATUS_NOT_FINALIZED. While it is not
 * finalized, the arrow points at the building, or at the green button once the finalize window is
 * open, and Start returns false; after that the arrow, panels and popup are cleared and it returns
 * true.
 */
using SmartLocalization;

public class Tutorial_12 : TutorialBase
{
    public Tutorial_12()
    {
        Name = "Tutorial_12";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_11"))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        DisableManualMapScrool();
        DisableManualZoom();

        int stepId = 1;
        int leftHeroId = 0;
        int rightHeroId = -1;
        var lines = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial13_dialogue1_1")));
        ShowDialog(stepId, leftHeroId, rightHeroId, lines);

        if (!DialogIsClosed())
        {
            return false;
        }

        BlockEverything();

        // Index [0] needs at least one subtype 400 building; Tutorial_11 returns true only once
        // that count is above zero.
        if (GameManager.instance.gameState.GetBuildingsBySubType(400)[0].status == UserBuilding.STATUS_NOT_FINALIZED)
        {
            if (GameManager.instance.GUI.IsWindowVisible("FinalizeWindow"))
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial13_hint2"), new UnityEngine.Vector2(-560, 200), false);
                PointArrowToGuiElement("FinalizeWindow/Buttons/GreenButtonBig");
            }
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial13_hint1"), new UnityEngine.Vector2(-560, 140), false);
                PointArrowToBuildingBySubType(400);
            }

            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
