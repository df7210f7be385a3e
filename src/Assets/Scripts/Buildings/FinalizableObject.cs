using UnityEngine;

// A building whose finalizing is its own (Building.ProcessTouch hands it the FinalizeWindow's callback)
public class FinalizableObject : MonoBehaviour
{
    public void Finalize()
    {
        Building building = GetComponent<Building>();
        building.userBuilding.status = UserBuilding.STATUS_FINALIZED;
        building.UpdateState();
    }
}
