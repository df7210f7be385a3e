/*
 * Chooses which of sixteen road-piece variants a road tile shows, based on which of its four
 * diagonal neighbours, two cells away, have the same sub_type. updateBuilding first refreshes the
 * road neighbours found on the previous bind. It then calls UpdateBinds(true), which looks the
 * neighbours up again, picks a variant and refreshes the current neighbours as well.
 */
using UnityEngine;

public class CustomRoadBuilding : Building
{
    public GameObject All, NotTR, NotTL, NotBR, NotBL;
    // Two roads
    public GameObject TLBR, TRBL, TRBR, TLBL, TRTL, BRBL;
    // One road
    public GameObject TL, TR, BL, BR;
    // No roads
    public GameObject None;

    /// <summary>
    /// Cached by UpdateBinds and read by UpdateNeighbours; they stay null until the first
    /// UpdateBinds, so an earlier refresh reaches no neighbours.
    /// </summary>
    private Building topLeft, topRight, bottomLeft, bottomRight;

    public override void updateBuilding(bool onCreate = false) {
        // Uses the cached neighbours from the last bind, so a former neighbour that is no longer
        // adjacent still gets redrawn before the fresh lookup.
        UpdateNeighbours();
        UpdateBinds(true);
    }

    /// <summary>
    /// Neighbours are refreshed with propagation off, so the update spreads one step and never
    /// bounces back; the is-check also rejects null.
    /// </summary>
    private void UpdateNeighbours() {
        if (topLeft != null && topLeft is CustomRoadBuilding) {
            (topLeft as CustomRoadBuilding).UpdateBinds();
        }
        if(topRight != null && topRight is CustomRoadBuilding) {
            (topRight as CustomRoadBuilding).UpdateBinds();
        }
        if(bottomLeft != null && bottomLeft is CustomRoadBuilding) {
            (bottomLeft as CustomRoadBuilding).UpdateBinds();
        }
        if(bottomRight != null && bottomRight is CustomRoadBuilding) {
            (bottomRight as CustomRoadBuilding).UpdateBinds();
        }
    }

    public void UpdateBinds(bool updateNeighbours = false) {
        // Neighbours sit two grid units away on one axis; e.g. at (10,10) bottom-left is (10,8),
        // bottom-right (12,10), top-left (8,10), top-right (10,12).
        bottomLeft = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x, userBuilding.coords_y - 2);
        bottomRight = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x + 2, userBuilding.coords_y);
        topLeft = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x - 2, userBuilding.coords_y);
        topRight = GameManager.instance.location.GetBuildingOnPosition(userBuilding.coords_x, userBuilding.coords_y + 2);

        // Only a matching sub_type counts as a connection; any other building in that cell counts
        // as no road.
        bool hasBottomLeft = bottomLeft != null && bottomLeft.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type;
        bool hasBottomRight = bottomRight != null && bottomRight.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type;
        bool hasTopLeft = topLeft != null && topLeft.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type;
        bool hasTopRight = topRight != null && topRight.userBuilding.configuration.sub_type == userBuilding.configuration.sub_type;

        // Hide every variant first so exactly one stays visible after the chain below.
        All.SetActive(false);
        NotTR.SetActive(false);
        NotTL.SetActive(false);
        NotBR.SetActive(false);
        NotBL.SetActive(false);
        TLBR.SetActive(false);
        TRBL.SetActive(false);
        TRBR.SetActive(false);
        TLBL.SetActive(false);
        TRTL.SetActive(false);
        BRBL.SetActive(false);
        TL.SetActive(false);
        TR.SetActive(false);
        BL.SetActive(false);
        BR.SetActive(false);
        None.SetActive(false);

        // Cases go from most to fewest connections, so the first match wins; e.g. only top-left
        // and bottom-right skips the four three-way checks and shows TLBR.
        if (hasBottomLeft && hasBottomRight && hasTopLeft && hasTopRight) {
            All.SetActive(true);
        } else if (hasBottomLeft && hasBottomRight && hasTopLeft) {
            NotTR.SetActive(true);
        } else if (hasBottomLeft && hasBottomRight && hasTopRight) {
            NotTL.SetActive(true);
        } else if (hasTopLeft && hasTopRight && hasBottomLeft) {
            NotBR.SetActive(true);
        } else if (hasTopLeft && hasTopRight && hasBottomRight) {
            NotBL.SetActive(true);
        } else if (hasTopLeft && hasBottomRight) {
            TLBR.SetActive(true);
        } else if (hasTopRight && hasBottomLeft) {
            TRBL.SetActive(true);
        } else if (hasTopRight && hasBottomRight) {
            TRBR.SetActive(true);
        } else if (hasTopLeft && hasBottomLeft) {
            TLBL.SetActive(true);
        } else if (hasTopRight && hasTopLeft) {
            TRTL.SetActive(true);
        } else if (hasBottomRight && hasBottomLeft) {
            BRBL.SetActive(true);
        } else if (hasTopLeft) {
            TL.SetActive(true);
        } else if (hasTopRight) {
            TR.SetActive(true);
        } else if (hasBottomLeft) {
            BL.SetActive(true);
        } else if (hasBottomRight) {
            BR.SetActive(true);
        } else {
            None.SetActive(true);
        }

        // Neighbours call this with the default false, which stops the chain.
        if (updateNeighbours) {
            UpdateNeighbours();
        }
    }
}
