/*
 * Sends the player back to the neighbour's row to take the reward after Tutorial_24. While
 * TutorialNeighbourRewardTaken is false, each call shows a hint and arrow matched to how far the
 * player has got in the friends panel, and returns false. Once the flag is true, a one-line dialog
 * is shown, and Start returns true after it is closed.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class Tutorial_25 : TutorialBase
{
    public Tutorial_25()
    {
        Name = "Tutorial_25";
    }
	
    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_24"))
            return false;
		
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom();
		
		if (!GameManager.instance.alwaysMyGameState.TutorialNeighbourRewardTaken)
		{
			if (GameManager.instance.GUI.IsWindowVisible(Wnd.FriendPanel))
			{
				string friendPath = "FriendPanel/Panel/ScrollView/Viewport/Content/Neighbor-100";
				Transform child = GameManager.instance.GUI.transform.Find(friendPath);
				
				// Without the row under the panel's content, the arrow goes to Tab1 instead of the
				// row's button.
				if (child != null)
				{
					GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial29_hint3"), new Vector2(-260f, 230f), false, true);
					PointArrowToGuiElement(friendPath + "/GreenButtonBig");
				}
				else
				{
					GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial29_hint2"), new Vector2(-260f, 230f), false, true);
					PointArrowToGuiElement("FriendPanel/Panel/TabInactive/Tab1", 180);
				}
			}
			else
			{
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial29_hint1"), new Vector2(-260f, 230f), false, true);
				PointArrowToGuiElement("NormalModeGUI/BottomGUI/BottomLeftButtons/GUI_FriendsButton");
			}
			
			return false;
		}
			
		// The arrow and popup from the hint phase are cleared before the dialog appears.
		RemoveArrow();
		GameManager.instance.GUI.HideTutorialPopup();
			
		int stepId = 1, leftHeroId = -100, rightHeroId = -1;
		List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial29_dialogue1_1")));
		ShowDialog(stepId, leftHeroId, rightHeroId, list); 
			
		if (!DialogIsClosed())
			return false;
		
		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
		
		return true;
    }
}
