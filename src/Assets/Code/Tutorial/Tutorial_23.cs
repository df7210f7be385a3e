using UnityEngine;
using SmartLocalization;

public class Tutorial_23 : TutorialBase
{
    public Tutorial_23()
    {
        Name = "Tutorial_23";
    }
	
    /// <summary>
    /// Returns true only when the storage sell panel is already open; otherwise it returns false
    /// after the gates or the first hint.
    /// </summary>
    public override bool Start()
    {
        // Gates: Tutorial_24 done, GUI level at least 8, storage window visible.
        if (!HasCompletedTutorial("Tutorial_24"))
            return false;
		
		if (GetCurrentLevelOnGui() < 8)
			return false;
		
		if (!GameManager.instance.GUI.IsWindowVisible(Wnd.StorageWindow))
			return false;
		
		GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
		
		if(!GameManager.instance.GUI.transform.Find("StorageWindow/SellPanel").gameObject.activeSelf)
		{
			GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial33_hint1"), new Vector2(-260f, 230f));
			// GetChild(1) points at the second icon, so the grid needs two or more children.
			string pointedBuildingResource = GameManager.instance.GUI.transform.Find("StorageWindow/ScrollView/Viewport/Content/IconsGrid").GetChild(1).gameObject.name;
			PointArrowToGuiElement("StorageWindow/ScrollView/Viewport/Content/IconsGrid/" + pointedBuildingResource);
			return false;
		}
		
        // Clears the icon arrow before the second hint.
        RemoveArrow();

		GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial33_hint2"), new Vector2(60f, 230f));
			
		return true;
    }
}
