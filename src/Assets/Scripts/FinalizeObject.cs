using UnityEngine;

// Marks a child collider of a building that is still to be finalized: a tap on it goes to the building (BackgroundController.GetTouchObject)
public class FinalizeObject : MonoBehaviour
{
}
