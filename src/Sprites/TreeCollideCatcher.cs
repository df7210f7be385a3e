/*
 * Component that only holds a public TreeBuilding reference, null by default.
 */
using UnityEngine;

public class TreeCollideCatcher : MonoBehaviour
{
    public TreeBuilding tree = null;
}
