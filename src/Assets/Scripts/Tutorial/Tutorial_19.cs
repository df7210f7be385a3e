/*
 * Runs the tutorial after Tutorial_18 that walks the player through the first boat in boatsHolder
 * and then closes the dock window before a closing dialog. While that boat's boat_number is 1,
 * each call shows one hint and arrow picked from the dock window state and the time, and returns
 * false. After that the dock window is closed and its closing awaited, then a two-line dialog runs
 * and Start returns true.
 */
using SmartLocalization;
using UnityEngine;

public class Tutorial_19 : TutorialBase
{
    public Tutorial_19()
    {
        Name = "Tutorial_19";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_18"))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;
        BlockEverything();

        if (GameManager.instance.gameState.boatsHolder.list[0].boat_number == 1)
        {
            if (GameManager.instance.GUI.IsWindowVisible("DockWindow"))
            {
                int time = Helpers.GetCurrentTime();

                // Before finish_time the arrow goes to the speed-up button only while it is
                // active; if it is not, no new hint is shown this call. At or after finish_time it
                // points at the container.
                if (time < GameManager.instance.gameState.boatsHolder.list[0].finish_time && GameManager.instance.GUI.transform.Find("DockWindow/SpeedUp1/GreenButton").gameObject.activeSelf)
                {
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial23_hint2"), new UnityEngine.Vector2(-250, 160), true);
                    PointArrowToGuiElement("DockWindow/SpeedUp1/GreenButton");
                }
                else if (time >= GameManager.instance.gameState.boatsHolder.list[0].finish_time)
                {
                    GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial23_hint3"), new UnityEngine.Vector2(-250, 160), true);
                    PointArrowToGuiElement("DockWindow/Mask/Ship1/ShipFront/Mask/BoxesGroup/Container");
                }
            }
            else
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial23_hint1"), new UnityEngine.Vector2(80, -120), true);
                PointArrowToBuildingBySubType(30);
            }

            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        GameObject dock = GameManager.instance.GUI.GetWindow("DockWindow");

        // Returns false while the window is closing, and starts the close when it is still
        // visible, so the dialog below only shows once the dock window is gone.
        if (dock != null && dock.GetComponent<Window>().IsClosing)
        {
            return false;
        }

        if (dock != null && GameManager.instance.GUI.IsWindowVisible("DockWindow"))
        {
            dock.GetComponent<Window>().closeWindow(true);
            return false;
        }

        int stepId = 1;
        int leftHeroId = 1;
        int rightHeroId = -1;
        var lines = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial24_dialogue1_1")));
        lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial24_dialogue1_2")));
        ShowDialog(stepId, leftHeroId, rightHeroId, lines);

        if (!DialogIsClosed())
        {
            return false;
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
