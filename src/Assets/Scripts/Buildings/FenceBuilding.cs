/*
 * Shows or hides a fence piece's two side meshes based on whether a building of the same group and
 * sub-type sits two cells away, and keeps neighbouring fence pieces in step. Each refresh records
 * four neighbours, sets the two meshes from the lower ones, and asks the upper ones to refresh
 * themselves.
 */
using UnityEngine;

public class FenceBuilding : Building
{
	public GameObject leftFence;
	public GameObject rightFence;

    private Building topLeft;
    private Building topRight;
    private Building bottomLeft;
    private Building bottomRight;

    public override void OnClick (bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        Debug.Log("Fence click");
    }

    private void UpdateBinds()
    {
        // Neighbours sit two cells away: bottomLeft at (x, y-2), bottomRight at (x+2, y), topLeft
        // at (x-2, y) and topRight at (x, y+2). For example, a fence at (4, 6) checks (4, 4) and
        // (6, 6) for its meshes.
        bottomLeft = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x, userBuilding.coords_y - 2, userBuilding.configuration.group_type);

        leftFence.SetActive(bottomLeft != null && bottomLeft.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type);
       

        bottomRight = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x + 2, userBuilding.coords_y, userBuilding.configuration.group_type);

        rightFence.SetActive(bottomRight != null && bottomRight.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type);

        topLeft = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x - 2, userBuilding.coords_y, userBuilding.configuration.group_type);
        // Each upper fence repeats this lookup from its own position, so the refresh spreads
        // through the chain of fences in the upper directions until a cell holds no fence.
        if (topLeft != null && topLeft is FenceBuilding)
        {
            (topLeft as FenceBuilding).UpdateBinds();
        }
       

        topRight = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x, userBuilding.coords_y + 2, userBuilding.configuration.group_type);
        if(topRight != null && topRight is FenceBuilding)
        {
            (topRight as FenceBuilding).UpdateBinds();
        }

    }

    public override void updateBuilding(bool onCreate = false)
    {
        // These four are the neighbours recorded by the previous UpdateBinds call, and they are
        // refreshed before this piece finds its neighbours again. On the first call all four are
        // null, so only the final UpdateBinds runs.
        if (topLeft != null && topLeft is FenceBuilding)
        {
            (topLeft as FenceBuilding).UpdateBinds();
        }

        if (topRight != null && topRight is FenceBuilding)
        {
            (topRight as FenceBuilding).UpdateBinds();
        }

        if (bottomLeft != null && bottomLeft is FenceBuilding)
        {
            (bottomLeft as FenceBuilding).UpdateBinds();
        }

        if (bottomRight != null && bottomRight is FenceBuilding)
        {
            (bottomRight as FenceBuilding).UpdateBinds();
        }

        UpdateBinds();
    }
}
