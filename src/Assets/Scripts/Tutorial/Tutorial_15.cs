/*
 * Watches the truck while any order still has finish == -1, locking scrolling, zoom and other
 * input. It returns false while the truck is away and points at the truck while it waits for
 * unloading.
 */
using System.Linq;

public class Tutorial_15 : TutorialBase
{
    public Tutorial_15()
    {
        Name = "Tutorial_15";
    }

    public override bool Start()
    {
        if (!HasCompletedTutorial("Tutorial_14"))
        {
            return false;
        }

        GameManager.instance.TutorialEngine.HasWorkingTutorials = true;

        if (GameManager.instance.gameState.ordersHolder.list.Any(userOrder => userOrder.finish == -1))
        {
            DisableManualMapScrool();
            DisableManualZoom();
            BlockEverything();

            if (GameManager.instance.Truck.IsAway())
            {
                return false;
            }

            if (GameManager.instance.Truck.IsWaitingForUnLoading())
            {
                PointArrowToTruck();
                return false;
            }
        }

        // Reached when no order is unfinished, or when the truck is neither away nor waiting; both
        // cases clean up and return true.
        RemoveArrow();
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
        return true;
    }
}
