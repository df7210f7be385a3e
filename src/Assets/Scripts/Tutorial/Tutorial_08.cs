/*
 * Keeps the player on the orders window until every order in ordersHolder has a finish value other
 * than -1. While any order still has -1, each Start call shows a hint and an arrow and returns
 * false. Once none do, it clears the arrow, panels and popup and returns true.
 */
using System.Linq;
using SmartLocalization;
using UnityEngine;

public class Tutorial_08 : TutorialBase
{
    public Tutorial_08()
    {
        Name = "Tutorial_08";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial(TUTORIAL_ORDER_HOUSE))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        // All() is also true for an empty list, so with no orders this branch still runs and
        // returns false.
        if (GameManager.instance.gameState.ordersHolder.list.All(userOrder => userOrder.finish != -1))
        {
            if (GameManager.instance.GUI.IsWindowVisible("Orders"))
            {
                GameManager.instance.GUI.HideTutorialPopup();
                PointArrowToGuiElement("Orders/ButtonActive");
            }
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial9_hint1"), new Vector2(-560, 120), true);
                PointArrowToBuildingBySubType(20);
            }

            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
