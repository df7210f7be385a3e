/*
 * Leads the player through crafting item 400 until the game state holds at least one of it. Each
 * Start call checks three counts in turn: held items, then ready crafts, then queued crafts. From
 * these and the Craft panel's visibility it picks one popup and one arrow target, then returns
 * false. Once the item is held, it clears the arrow, panels and popup and returns true.
 */
using SmartLocalization;
using UnityEngine;

public class Tutorial_13 : TutorialBase
{
    public Tutorial_13()
    {
        Name = "Tutorial_13";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_12"))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        // Scrolling and zoom are turned off on every call past the gate, before the item check, so
        // the call that returns true also turns them off.
        DisableManualMapScrool();
        DisableManualZoom();

        if (GameManager.instance.gameState.getItemCount(400, false) < 1)
        {
            if (GetReadyCraftsCount(400) < 1)
            {
                // With fewer than two crafts queued, the player is steered toward dragging bread
                // from the bottom items panel into the Craft panel.
                if (GetCraftsCount(400) < 2)
                {
                    if (GameManager.instance.GUI.IsPanelVisible("Craft"))
                    {
                        // While any GUI element is dragged, no popup call is made and the arrow
                        // moves from the bread slot to the building.
                        if (GameManager.instance.GUI.AnyGUIElementIsDragged)
                        {
                            PointArrowToBuildingBySubType(400, false);
                        }
                        else
                        {
                            // The count is below 2 here, so these two checks cover every case: 0
                            // queued shows hint2 and 1 queued shows hint3, and both keep the arrow
                            // on the bread slot.
                            if (GetCraftsCount(400) == 0)
                            {
                                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint2"), new UnityEngine.Vector2(-580, 20), false);
                            }
                            else if (GetCraftsCount(400) == 1)
                            {
                                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint3"), new UnityEngine.Vector2(-580, 20), false);
                            }

                            PointArrowToGuiElement("BottomItemsPanel/ScrollView/Viewport/Content/bread");
                        }
                    }
                    else
                    {
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint1"), new UnityEngine.Vector2(-560, 120), false);
                        PointArrowToBuildingBySubType(400);
                    }
                }
                else
                {
                    // With two or more crafts queued, the player is guided through bread_active's
                    // ActionsPanel. The arrow points at the slot while the panel is inactive and
                    // at its GreenButton once it is active.
                    if (GameManager.instance.GUI.IsPanelVisible("Craft"))
                    {
                        GameObject actionsPanel = GameManager.instance.GUI.transform.Find("Craft/bread_active/ActionsPanel").gameObject;
                        Debug.Log("actionsPanel " + actionsPanel.activeSelf);

                        if (!actionsPanel.activeSelf)
                        {
                            GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint3_2"), new UnityEngine.Vector2(-580, -120), false);
                            PointArrowToGuiElement("Craft/bread_active", 180);
                        }
                        else
                        {
                            GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint4"), new UnityEngine.Vector2(-580, -120), false);
                            PointArrowToGuiElement("Craft/bread_active/ActionsPanel/GreenButton", 231);
                        }
                    }
                    else
                    {
                        GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint1"), new UnityEngine.Vector2(-560, 120), false);
                        PointArrowToBuildingBySubType(400);
                    }
                }
            }
            else
            {
                // At least one craft is ready but the held count is still below 1, so the arrow
                // points at bread_ready, or at the building if the panel is closed.
                if (GameManager.instance.GUI.IsPanelVisible("Craft"))
                {
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_1_hint1"), new UnityEngine.Vector2(-580, -120), false);
                    PointArrowToGuiElement("Craft/bread_ready", 180);
                }
                else
                {
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial15_hint1"), new UnityEngine.Vector2(-560, 120), false);
                    PointArrowToBuildingBySubType(400);
                }
            }

            // Every path with no item held returns false and leaves the arrow and popup as set
            // above.
            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
