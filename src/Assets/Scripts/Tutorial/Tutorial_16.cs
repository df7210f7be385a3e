/*
 * Runs the tutorial after Tutorial_15 that waits for GUI level 3 with no window open, shows a
 * four-line dialog and then starts the typhoon hero. Map scroll and zoom are locked on each call
 * before the level check.
 */
using SmartLocalization;

public class Tutorial_16 : TutorialBase
{
    public Tutorial_16()
    {
        Name = "Tutorial_16";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_15"))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        DisableManualMapScrool();
        DisableManualZoom();

        // Below level 3 the call returns false with HasWorkingTutorials already set.
        if (GetCurrentLevelOnGui() < 3)
        {
            return false;
        }

        if (GameManager.instance.GUI.AnyWindowIsVisible())
        {
            return false;
        }

        int stepId = 1;
        int leftHeroId = 1;
        int rightHeroId = -1;
        var lines = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial20_dialogue1_1")));
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial20_dialogue1_2")));
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial20_dialogue1_3")));
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial20_dialogue1_4")));
        ShowDialog(stepId, leftHeroId, rightHeroId, lines);

        if (!DialogIsClosed())
        {
            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        // The timer and the entrance animation run only on the call that returns true, after the
        // dialog is closed; the timer is set to the current time from Helpers.GetCurrentTime.
        GameManager.instance.gameState.typhoonTimer = Helpers.GetCurrentTime();
        GameManager.instance.GUI.normalMode.superHeroIndicator.AnimateEntrance(HeroConfiguration.HERO_TYPHOON, 0);
        return true;
    }
}
