/*
 * After Tutorial_04, waits until at least three cowshed cows count as fat. It points the arrow at
 * the speed-up panel's green button when that panel shows an animal, and at an eating cow
 * otherwise.
 */
using UnityEngine; 
using SmartLocalization; 
using Debug = UnityEngine.Debug;

public class Tutorial_05 : TutorialBase{

    public Tutorial_05()
    {
        Name = "Tutorial_05";
    } 

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_04")) return false;
        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        DisableManualMapScrool();
        DisableManualZoom(); 

        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial6_hint1"), new Vector2(-560, 140));

        // The body always returns false, so the loop only decides what to point at on this call.
        while (GameConfiguration.GetFatAnimalsCount(AnimalConfiguration.COW, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED) < 3)
        {
            if (GameManager.instance.GUI.IsPanelVisible("SpeedUpPanel") &&
                GameManager.instance.GUI.Panels["SpeedUpPanel"].GetComponent<Panel>().Animal != null)
            {
                PointArrowToGuiElement("SpeedUpPanel" + "/GreenButton");
            }
            else
            {
                PointArrowToEatingAnimal(AnimalConfiguration.COW, BuildingConfiguration.BUILDING_SUBTYPE_COWSHED);
            }
            return false;
        } 

        TutorialBase.RemoveArrow();
        GameManager.instance.GUI.HideAllPanels(true, false);
        GameManager.instance.GUI.HideTutorialPopup();

        return true;
    }
}
