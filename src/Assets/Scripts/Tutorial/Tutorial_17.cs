/*
 * Runs the dock tutorial after Tutorial_16: at GUI level 5 or higher and with no window open, it
 * shows a two-line dialog, a comic and another two-line dialog. Start returns false at each
 * unfinished step and true once the last dialog is closed, after clearing the arrow, panels and
 * popup.
 */
using SmartLocalization;
using UnityEngine;

public class Tutorial_17 : TutorialBase
{
    public Tutorial_17()
    {
        Name = TUTORIAL_DOCK;
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_16"))
        {
            return false;
        }

        // Разрешаем этот туториал только на 5м уровне
        if (GetCurrentLevelOnGui() < 5)
        {
            return false;
        }

        // The level check comes first, so below level 5 this tutorial sets neither
        // HasWorkingTutorials nor the scroll and zoom locks.
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        DisableManualMapScrool();
        DisableManualZoom();

        if (GameManager.instance.GUI.AnyWindowIsVisible())
        {
            return false;
        }

        int stepId = 1;
        int leftHeroId = 1;
        int rightHeroId = -1;
        var lines = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial21_dialogue1_1")));
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial21_dialogue1_2")));
        ShowDialog(stepId, leftHeroId, rightHeroId, lines);

        if (!DialogIsClosed())
        {
            return false;
        }

        // Step 2 is the comic, so the dialogs around it use step ids 1 and 3.
        ShowComix3(2);

        if (!GameManager.instance.GUI.IsComix3Closed())
        {
            return false;
        }

        stepId = 3;
        leftHeroId = 1;
        rightHeroId = -1;
        lines = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial21_dialogue2_1")));
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial21_dialogue2_2")));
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
