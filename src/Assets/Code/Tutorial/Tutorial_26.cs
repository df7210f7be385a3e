/*
 * Introduces the event building after Tutorial_25, at GUI level 10 or higher. Having both the
 * event window and its info window open ends the step at once, even before the dialog. Otherwise,
 * after a three-line dialog, calls return false while guiding the player. First the camera moves
 * to the first event building, with a delayed UFO arrival, hint and arrow. Then, inside the event
 * window, the arrow points to an item or, once the load panel is active, to the info button.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class Tutorial_26 : TutorialBase
{
    public Tutorial_26()
    {
        Name = "Tutorial_26";
    }
	
    public override bool Start()
    {
        if(!HasCompletedTutorial("Tutorial_25"))
            return false;
		
		if (GetCurrentLevelOnGui() < 10)
			return false;
		
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		DisableManualMapScrool();
		DisableManualZoom();
		
		// Checked before anything else, so a player who has already reached the info window
		// finishes without the dialog being shown.
		if (GameManager.instance.GUI.IsWindowVisible(Wnd.EventWindow) && GameManager.instance.GUI.IsWindowVisible(Wnd.EventInfoWindow))
		{
			RemoveArrow();
			GameManager.instance.GUI.HideAllPanels();
			GameManager.instance.GUI.HideTutorialPopup();
			
			return true;
		}
		
		// With only the event window open, the first test is false and the step goes on. Two open
		// windows, or one outside the pair, make both tests true and hold the step back.
		if (GameManager.instance.GUI.AnyWindowIsVisibleExcept(Wnd.EventWindow) && GameManager.instance.GUI.AnyWindowIsVisibleExcept(Wnd.EventInfoWindow))
			return false;
		
		
		int stepId = 1, leftHeroId = 1, rightHeroId = -1;
		List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial36_dialogue1_1")));
		list.Add(new KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial36_dialogue1_2")));
		list.Add(new KeyValuePair<int, string>(2, LanguageManager.Instance.GetTextValue("tutorial36_dialogue1_3")));
		ShowDialog(stepId, leftHeroId, rightHeroId, list); 
			
		if (!DialogIsClosed())
			return false;
			
		
		
		if (!GameManager.instance.GUI.IsWindowVisible(Wnd.EventWindow))
		{
			// Indexes the first event building, so one must exist.
			Building eventBuilding = GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_EVENT)[0]];
			GameManager.instance.background.MoveToPosition(eventBuilding.transform.parent.TransformPoint(eventBuilding.transform.localPosition));
			MakeActionWithDelayOncePerLaunch(3, 0, () => 
			{
				(eventBuilding as EventsBuilding).PlayUFOArrive();
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial36_hint1"), new Vector2(-160f, 230f), true);
				
				PointArrowToBuildingBySubType(BuildingConfiguration.BUILDING_SUBTYPE_EVENT);
			});
			return false;
		}
		
		if (!GameManager.instance.GUI.IsWindowVisible(Wnd.EventInfoWindow))
		{
			GameObject loadPanel = GameManager.instance.GUI.transform.Find("EventWindow/LoadPanel").gameObject;
			
			if (!loadPanel.activeSelf)
			{
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial36_hint2"), new Vector2(-260f, 200f), true);
					
				GameObject itemPlace1 = GameManager.instance.GUI.transform.Find("EventWindow/ItemPlaceMask/ItemPlace").gameObject;
				
				// Points at an item on whichever item place is active, ItemPlace or ItemPlace2.
				if (itemPlace1.activeSelf)
				{
					PointArrowToGuiElement("EventWindow/ItemPlaceMask/ItemPlace/Shelf1/Place3/Item");
				}
				else
				{
					PointArrowToGuiElement("EventWindow/ItemPlaceMask/ItemPlace2/Shelf1/Place2/Item");
				}
			}
			else
			{
				GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial36_hint3"), new Vector2(-160f, 200f), true);
				PointArrowToGuiElement("EventWindow/ButtonInfo");
			}
			
			return false;
		}
			
		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
		
		return true;
    }
}
