/*
 * Once Tutorial_21 is done and the orders window is open, points at the map pin of special order
 * entry 11 until the selected order has the super pattern. Then it shows a second hint and returns
 * true.
 */
using UnityEngine;
using SmartLocalization;

public class Tutorial_27 : TutorialBase
{
    public Tutorial_27()
    {
        Name = "Tutorial_27";
    }
	
    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_21"))
            return false;
		
		if (!GameManager.instance.GUI.IsWindowVisible(Wnd.Orders))
			return false;
		
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		
		UserOrder order = GameManager.instance.GUI.GetWindow(Wnd.Orders).GetComponent<OrdersWindow>().GetCurrenlySelectedOrder();
		SpecialOrderConfiguration spCfg = GameConfiguration.specialOrderConfiguration.dict[11];
		
		
		if (order.pattern != UserOrder.PATTERN_SUPER)
		{
			GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial27_hint1"), new Vector2(-260f, 230f), false, false, true);
			// With region 2 and pin 5, the path would be
			// Orders/Map/MapMask/MapRegion2/PinPosition5/PinNewHero(Clone).
			PointArrowToGuiElement("Orders/Map/MapMask/MapRegion" + spCfg.region + "/PinPosition" + spCfg.pin + "/PinNewHero(Clone)");
			return false;
		}
		
		// Only HideAllPanels runs after this hint, not HideTutorialPopup.
		GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial27_hint2"), new Vector2(-260f, 230f), false, false, true);
		RemoveArrow();
		GameManager.instance.GUI.HideAllPanels();
			
		return true;
    }
}
