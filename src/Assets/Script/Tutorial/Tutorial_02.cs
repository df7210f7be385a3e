/*
 * Runs a three-step tutorial after Tutorial_01 is complete, with map scrolling and zoom switched
 * off: a one-phrase dialog, then comic 1, then a two-phrase dialog. Each call to Start walks the
 * steps in order from the first and returns false at the first one still open, so it returns true
 * only once the last dialog closes.
 */
using System.Collections.Generic; 
using UnityEngine;
using SmartLocalization; 

public class Tutorial_02 : TutorialBase{ 

    public Tutorial_02()
    {
        Name = TUTORIAL_SUPERFARM_LAND;
    } 

    public override bool Start()
    {
        // Until Tutorial_01 is recorded as complete, nothing below runs.
        if (!HasCompletedTutorial("Tutorial_01")) return false;
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        // Nothing here turns scrolling or zooming back on, even after Start returns true.
        DisableManualMapScrool();
        DisableManualZoom();
    
	    int stepId = 1;
        int leftHeroId = 0;
        int rightHeroId = -1;
        List<KeyValuePair<int, string>> phrases = new List<KeyValuePair<int, string>>();
        phrases.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial3_dialogue1_1")));
        ShowDialog(stepId, leftHeroId, rightHeroId, phrases);
        if (!DialogIsClosed())
        {
            return false;
        }

        stepId = 2;
        ShowComix1(stepId);
        if (!GameManager.instance.GUI.IsComix1Closed()) return false;

        stepId = 3;
        leftHeroId = 1;
        rightHeroId = -1;
        // A fresh list keeps the first dialog's phrase out of this one.
        phrases = new List<KeyValuePair<int, string>>();
        phrases.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial3_dialogue2_1")));
        phrases.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial3_dialogue2_2")));
        ShowDialog(stepId, leftHeroId, rightHeroId, phrases);
        if (!DialogIsClosed())
        {
            return false;
        }

        return true;
    }
}
