/*
 * Once TUTORIAL_DOCK is complete, guides the loading of the first boat in boatsHolder while it has
 * boat_number 1 and start_time 0. With the dock window closed, it points at the building of
 * subtype 30. With it open, it points at the load panel's GreenButton if that panel is active, or
 * else at the next ship box based on how many boxes are full. It returns false while the boat
 * still matches, and true after clearing the arrow, panels and popup.
 */
using System.Linq;
using SmartLocalization;

public class Tutorial_18 : TutorialBase
{
    public Tutorial_18()
    {
        Name = "Tutorial_18";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial(TUTORIAL_DOCK))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        // list[0] is read without a count check, so boatsHolder must hold at least one boat once
        // the dock tutorial is done.
        if (GameManager.instance.gameState.boatsHolder.list[0].boat_number == 1
            && GameManager.instance.gameState.boatsHolder.list[0].start_time == 0)
        {
            if (GameManager.instance.GUI.IsWindowVisible("DockWindow"))
            {
                // An active LoadPanel takes priority over the box hints, and no popup call is made
                // in that case.
                if (GameManager.instance.GUI.GetWindow("DockWindow").transform.Find("LoadPanel").gameObject.activeSelf)
                {
                    PointArrowToGuiElement("DockWindow/LoadPanel/GreenButton");
                }
                else
                {
                    // A box counts only when item_count equals need_item_count exactly. For
                    // example, boxes at 2/2, 1/3 and 3/3 give 2, which selects hint4 and ShipBox3.
                    int loadedBoxesCount = GameManager.instance.gameState.boatsHolder.list[0].cost.Count(box => box.item_count == box.need_item_count);

                    if (loadedBoxesCount == 0)
                    {
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial22_hint2"), new UnityEngine.Vector2(-250, 160), true);
                        PointArrowToGuiElement("DockWindow/Mask/Ship1/ShipBack/Mask/BoxesGroup/Boxes/BoxesX3/ShipBox1");
                    }
                    else if (loadedBoxesCount == 1)
                    {
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial22_hint3"), new UnityEngine.Vector2(-250, 160), true);
                        PointArrowToGuiElement("DockWindow/Mask/Ship1/ShipBack/Mask/BoxesGroup/Boxes/BoxesX3/ShipBox2");
                    }
                    else
                    {
                        // Any count of two or more lands here, so counts above 2 still point at
                        // ShipBox3.
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial22_hint4"), new UnityEngine.Vector2(-250, 160), true);
                        PointArrowToGuiElement("DockWindow/Mask/Ship1/ShipBack/Mask/BoxesGroup/Boxes/BoxesX3/ShipBox3");
                    }
                }
            }
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial22_hint1"), new UnityEngine.Vector2(-400, 80), true);
                PointArrowToBuildingBySubType(30);
            }

            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
