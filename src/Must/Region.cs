/*
 * Gives seven continental regions the ids 1 to 7 and maps each id to a localization key made by
 * appending the id to a fixed prefix, so id 3 gives map_region_name_3.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using SmartLocalization;
using DG.Tweening;

public class Region
{
    public const int NORTH_AMERICA = 1;
    public const int SOUTH_AMERICA = 2;
    public const int EUROPE = 3;
    public const int AFRICA = 4;
    public const int ASIA = 5;
    public const int AUSTRALIA = 6;
    public const int ANTARCTICA = 7;

    /// <summary>
    /// The keys are built from the constants, so renumbering a constant changes which localization
    /// key that region reads.
    /// </summary>
    public static Dictionary<int, string> regionsNameKeys = new Dictionary<int, string>
    {
        { NORTH_AMERICA,    "map_region_name_" + NORTH_AMERICA },
        { SOUTH_AMERICA,    "map_region_name_" + SOUTH_AMERICA },
        { EUROPE,           "map_region_name_" + EUROPE },
        { AFRICA,           "map_region_name_" + AFRICA },
        { ASIA,             "map_region_name_" + ASIA },
        { AUSTRALIA,        "map_region_name_" + AUSTRALIA },
        { ANTARCTICA,       "map_region_name_" + ANTARCTICA }
    };
}
