/*
 * Teaser window whose restriction label is filled in Init with a localized format string, using
 * the elevator level constant as its argument.
 */
using System;
using UnityEngine;
using SmartLocalization;
using UnityEngine.UI;

public class TeaserDungeonWindow : Window
{
    private GameObject _restrictionText;

    void Awake()
    {
        _restrictionText = transform.Find("RestrictionText").gameObject;
    }

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);
        _restrictionText.GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("teaser_dungeon_restriction_text"), ElevatorBuilding.ELEVATOR_LEVEL);
    }
}
