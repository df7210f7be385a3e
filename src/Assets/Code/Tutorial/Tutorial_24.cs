/*
 * Walks the player through helping a neighbour after Tutorial_22, at GUI level 7 or higher. After
 * an opening dialog, while the neighbour has not been helped, hints at home lead from the friends
 * button through the friends panel to the neighbour's row. On the friend's farm, a second dialog
 * is followed by hints into the dock window. Once the neighbour is helped, a player still on the
 * friend's farm gets a third dialog and an arrow to the home button, so Start returns true only on
 * a call made back home.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class Tutorial_24 : TutorialBase
{
    public Tutorial_24()
    {
        Name = "Tutorial_24";
    }
	
    public override bool Start()
    {
        if(!HasCompletedTutorial("Tutorial_22"))
            return false;
		
		if (GetCurrentLevelOnGui() < 7)
			return false;
		
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom();
		
		// Holds back when two windows are open or one outside the allowed pair. With just the
		// friend panel up, the first test is false and the step goes on; with both the friend
		// panel and the dock window up, both tests are true and it returns false.
		if (GameManager.instance.GUI.AnyWindowIsVisibleExcept(Wnd.FriendPanel) && GameManager.instance.GUI.AnyWindowIsVisibleExcept(Wnd.DockWindow))
			return false;
					
		int stepId = 1, leftHeroId = -100, rightHeroId = -1;
		List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial28_dialogue1_1")));
		list.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial28_dialogue1_2")));
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial28_dialogue1_3")));
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial28_dialogue1_4")));
		ShowDialog(stepId, leftHeroId, rightHeroId, list);
			
		if (!DialogIsClosed())
			return false;
			
		if (!GameManager.instance.alwaysMyGameState.TutorialNeighbourHelped)
		{
			if (!GameManager.instance.atFriendsFarm)
			{
				if (GameManager.instance.GUI.IsWindowVisible(Wnd.FriendPanel))
				{
					string friendPath = "FriendPanel/Panel/ScrollView/Viewport/Content/Neighbor-100";
					Transform child = GameManager.instance.GUI.transform.Find(friendPath);
				
					// If the neighbour's row is found under the panel's content, the arrow goes to
					// the row's button; otherwise the hint and arrow point at Tab1 instead.
					if (child != null)
					{
						GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial28_hint3"), new Vector2(-260f, 230f), false, true);
						PointArrowToGuiElement(friendPath + "/GreenButtonBig");
					}
					else
					{
						GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial28_hint2"), new Vector2(-260f, 230f), false, true);
						PointArrowToGuiElement("FriendPanel/Panel/TabInactive/Tab1", 180);
					}
				}
				else
				{
					GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial28_hint1"), new Vector2(-460f, -160f), false, true);
					PointArrowToGuiElement("NormalModeGUI/BottomGUI/BottomLeftButtons/GUI_FriendsButton");
				}
				return false;
			}
			else
			{
				int neighbourHeroId = -100;
				list = new List<KeyValuePair<int, string>>();
				list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial28_dialogue2_1"))); 
				list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial28_dialogue2_2")));
				list.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial28_dialogue2_3")));
				ShowDialog(2, neighbourHeroId, -1, list);
				
				if (!DialogIsClosed())
					return false;
				
				
				if (GameManager.instance.GUI.IsWindowVisible(Wnd.DockWindow))
				{
					if (GameManager.instance.GUI.GetWindow(Wnd.DockWindow).transform.Find("LoadPanel").gameObject.activeSelf)
					{
						PointArrowToGuiElement("DockWindow/LoadPanel/GreenButton");
					}
					else
					{
						GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial28_hint5"), new Vector2(-250f, 160f), false, true);
						
						PointArrowToGuiElement("DockWindow/Mask/Ship2/ShipBack/Mask/BoxesGroup/Boxes/BoxesX4/ShipBox1");
					}
				}
				else
				{
					GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial28_hint4"), new Vector2(-400f, 80f), false, true);
					PointArrowToBuildingBySubType(30);
				}
				// Every branch under the unhelped check returns false; only
				// TutorialNeighbourHelped turning true lets a call get past it.
				return false;
			}
		}
        
		RemoveArrow();
		GameManager.instance.GUI.HideTutorialPopup();
			
		// Once the neighbour is helped, the player may still be on the friend's farm. Scrolling
		// and zoom are turned back on there, and the step waits at the home-button arrow,
		// finishing only on a call made back at home.
		if (GameManager.instance.atFriendsFarm)
		{
			EnableManualMapScrool();
			EnableManualZoom();
				
			int neighbourHeroId = -100;
				list = new List<KeyValuePair<int, string>>();
				list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial28_dialogue3_1")));
			ShowDialog(3, neighbourHeroId, -1, list);
				
			if (!DialogIsClosed())
				return false;
				
			PointArrowToGuiElement("NormalModeGUI/BottomGUI/BottomRightButtons/GUI_HomeButton");
			return false;
		}
		else
		{
			RemoveArrow();
			GameManager.instance.GUI.HideAllPanels();
			GameManager.instance.GUI.HideTutorialPopup();
		}
			
		return true;
    }
}
