/*
 * An airport building whose click opens the airport teaser window, with a completion callback that
 * does nothing.
 */
using UnityEngine;

public class AirportBuilding : Building
{
    public const int AIRPORT_LEVEL = 50;

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        GameManager.instance.GUI.showWindow("TeaserWindow", TeaserWindow.TEASER_AIRPORT, () =>
        {
            return;
        });
    }
}
