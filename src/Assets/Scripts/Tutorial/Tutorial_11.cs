/*
 * Runs the tutorial after Tutorial_10 that leads the player to place a building of subtype 400 and
 * ends once one exists. Until then each call picks one arrow target from the GUI state and returns
 * false: the save button when something is selected, otherwise the shop button, and inside the
 * shop either the ShopTab2 element or the fc_1 item.
 */
using SmartLocalization;
using UnityEngine;

public class Tutorial_11 : TutorialBase
{
    public Tutorial_11()
    {
        Name = "Tutorial_11";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_10"))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        if (GameManager.instance.gameState.GetBuildingsBySubType(400).Count == 0)
        {
            if (GameManager.instance.background.currentlySelected == null)
            {
                if (GameManager.instance.GUI.IsWindowVisible("ShopWindow"))
                {
                    // On the yard tab the arrow goes to ShopTab2 and on any other tab to fc_1,
                    // with the hint popup hidden in both cases.
                    if (GameManager.instance.GUI.GetWindow("ShopWindow").GetComponent<ShopWindow>().GetActiveTabNumber() == ShopWindow.TabIndexYard)
                    {
                        GameManager.instance.GUI.HideTutorialPopup();
                        PointArrowToGuiElement("ShopWindow/ShopTab2");
                    }
                    else
                    {
                        GameManager.instance.GUI.HideTutorialPopup();
                        PointArrowToGuiElement("ShopWindow/ScrollView/Viewport/Content/fc_1");
                    }
                }
                else
                {
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial12_hint1"), new Vector2(-70, -126), false);
                    PointArrowToGuiElement("NormalModeGUI/BottomGUI/BottomRightButtons/GUI_ShopButton");
                }
            }
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial12_hint2"), new Vector2(-560, 180), false);
                PointArrowToGuiElement("EditModeGUI/EditorPanel/ButtonSave");
            }

            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
