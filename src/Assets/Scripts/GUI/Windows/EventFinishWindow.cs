/*
 * Lists reward items with their icons and counts, and hands them over on the window's button. Init
 * takes a pair of the item list and the event, rebuilds the rows from the hidden template found in
 * Awake, and keeps the callback. TakeRewards adds the items, marks every reward taken in
 * UFOGenerator and on the event if there is one, closes the window, then calls the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

// The rewards of the UFOs that left while the game was away (UFOGenerator.CheckOfflineRewards), with the finished event
public class EventFinishWindow : Window
{
    private GameObject _itemsContainer;
    private GameObject _itemExample;

    private List<ItemWithCount> _items;
    private UserEvent _userEvent;
    private Action _callback;

    void Awake()
    {
        _itemsContainer = transform.Find("Items").gameObject;
        _itemExample = transform.Find("Items/Item").gameObject;
        _itemExample.SetActive(false);
    }

    public override void Init(object payload, Action callback)
    {
        base.Init(payload, callback);
        _callback = callback;
        // The payload must be exactly this pair type; any other payload throws an invalid cast
        // here.
        var data = (KeyValuePair<List<ItemWithCount>, UserEvent>)payload;
        _items = data.Key;
        _userEvent = data.Value;

        Helpers.RemoveAllInactiveChildren(_itemsContainer);
        foreach (ItemWithCount item in _items)
        {
            GameObject newItem = Instantiate(_itemExample, _itemsContainer.transform);
            newItem.SetActive(true);
            newItem.transform.Find("Icon").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(item.item_id).IconName);
            newItem.transform.Find("Count").GetComponent<Text>().text = item.item_count.ToString();
        }
    }

    /// <summary>
    /// Empty override, so a tap on empty space does nothing and the rewards can only be taken
    /// through the button.
    /// </summary>
    public override void emptySpaceTap()
    {

    }

    // the window's button
    public void TakeRewards()
    {
        GameManager.instance.gameState.AddItems(_items, "EventFinishWindow", 0, false);
        UFOGenerator.MarkAllRewardsTaken();
        if (_userEvent != null)
        {
            _userEvent.all_rewards_taken = true;
        }
        closeWindow(true);
        _callback();
    }
}
