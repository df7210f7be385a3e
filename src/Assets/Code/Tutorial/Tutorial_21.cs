/*
 * Introduces the super hero once Tutorial_20 is done and the level shown on the GUI is at least 6.
 * Each call returns false until no window is open and the three-line dialog is closed. Then it
 * opens the hero share window and generates an order. It also leaves a callback so the hero
 * indicator animates in when all windows are closed, then cleans up and returns true.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class Tutorial_21 : TutorialBase
{
    public Tutorial_21()
    {
        Name = "Tutorial_21";
    }
	
    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_20"))
            return false;
		
		if (GetCurrentLevelOnGui() < 6)
			return false;
		
		// Set before the window check, so the flag is on even on calls that go on to return false.
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom();
			
		if (GameManager.instance.GUI.AnyWindowIsVisible())
			return false;
		
		GameManager.instance.GUI.normalMode.superHeroIndicator.SetState(SuperHeroIndicator.STATE_BLOCKED);
		int stepId = 1, leftHeroId = 2, rightHeroId = -1;
		List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("superHeroFigure_dialogue1")));
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("superHeroFigure_dialogue2")));
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("superHeroFigure_dialogue3")));
		ShowDialog(stepId, leftHeroId, rightHeroId, list);
		
		if (!DialogIsClosed())
			return false;
		
		ShowWindowOnce(2, "HeroShare", HeroConfiguration.HERO_TYPHOON);
		
		OrdersGenerator.GenerateAndInsertOrder();
		
		GameManager.instance.GUI.OnCloseAllWindows = delegate() 
		{
			GameManager.instance.GUI.normalMode.superHeroIndicator.AnimateEntrance(HeroConfiguration.HERO_STORM, 0);
		};
			
		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
			
		return true;
    }
}
