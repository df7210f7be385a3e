/*
 * A building whose click runs the base Building handling and then writes a debug log.
 */
using UnityEngine;

public class DecorBuilding : Building
{
    public DecorBuilding()
    { }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);
        Debug.Log("Decor click");
    }
}
