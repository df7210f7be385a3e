/*
 * Runs the tutorial after Tutorial_08 that, while any order still has finish == -1, locks map
 * scroll and zoom, shows a one-line dialog and then waits on the truck. While the truck is away
 * the call returns false with nothing new shown; while it waits for unloading, a popup and an
 * arrow point at it. When no order has finish == -1, or the truck is in neither state, the arrow,
 * panels and popup are cleared and Start returns true.
 */
using System.Linq;
using SmartLocalization;

public class Tutorial_09 : TutorialBase
{
    public Tutorial_09()
    {
        Name = "Tutorial_09";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_08"))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        if (GameManager.instance.gameState.ordersHolder.list.Any(userOrder => userOrder.finish == -1))
        {
            DisableManualMapScrool();
            DisableManualZoom();

            int stepId = 1;
            int leftHeroId = 1;
            int rightHeroId = 0;
            var lines = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>();
            lines.Add(new System.Collections.Generic.KeyValuePair<int, string>(1, LanguageManager.Instance.GetTextValue("tutorial10_dialogue1_1")));
            ShowDialog(stepId, leftHeroId, rightHeroId, lines);

            if (!DialogIsClosed())
            {
                return false;
            }

            BlockEverything();

            if (GameManager.instance.Truck.IsAway())
            {
                return false;
            }

            if (GameManager.instance.Truck.IsWaitingForUnLoading())
            {
                GameManager.instance.GUI.ShowTutorialPopup(LanguageManager.Instance.GetTextValue("tutorial10_hint1"), new UnityEngine.Vector2(-560, 120), true);
                PointArrowToTruck();
                return false;
            }
        }

        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
