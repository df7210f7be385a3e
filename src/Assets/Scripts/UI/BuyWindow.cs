/*
 * Shows a list of items (the Init payload) as tiles cloned from a hidden template, with their
 * total cost on the green button, and offers two ways to get them. onAction pays the whole cost,
 * converted with Helpers.CrystalsToCost, and adds every item. OnBuyForAd plays a video and grants
 * one unit of a random non-money item, and can repeat until the list is empty. The callback passed
 * to Init runs once the items are obtained. The daily ad-purchase counter and its start time live
 * in the shared game state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BuyWindow : Window
{
    GameObject _itemsContainer;
    GameObject _exampleItem;
    GameObject _buyButton;
    GameObject _greenButton;
    GameObject _adButton;
    Text _countLabel;
    List<UserItem> _items;
    System.Action _onBuy;

    /// <summary>
    /// When false, closeWindow skips the GUI.setMode call; purchase paths clear it around their own
    /// close so the mode switch happens only on ordinary closes.
    /// </summary>
    bool setNormalMode = true;

    void Awake()
    {
        _itemsContainer = transform.Find("ItemContainer").gameObject;
        _exampleItem = transform.Find("ItemContainer/Item").gameObject;
        // The template stays inactive, which keeps it hidden and lets UpdateBuyInfo tell it apart
        // from its clones.
        _exampleItem.SetActive(false);

        _greenButton = transform.Find("Buttons/GreenButton").gameObject;
        _countLabel = transform.Find("Buttons/GreenButton/Count").GetComponent<Text>();

        _adButton = transform.Find("Buttons/VideoAdButton").gameObject;
        _adButton.SetActive(false);
    }

    public override void Init(object payload, System.Action callback)
    {
        base.Init(payload, callback);

        // The payload must be a List<UserItem> or the cast throws; the list is held by reference,
        // so ad purchases change the caller's list too.
        _items = (List<UserItem>)payload;
        _onBuy = callback;

        UpdateBuyInfo();
    }

    public void UpdateBuyInfo()
    {
        // CanBuyForAd can also reset the daily counter in game state as a side effect.
        _adButton.SetActive(AdsHelpers.HasVideoToPlay() && CanBuyForAd());

        foreach(Transform child in _itemsContainer.transform) 
        {
            // Only active children are removed, so the inactive template survives every rebuild.
            if(child.gameObject.activeSelf)
                Destroy(child.gameObject);
        }

        for (int i = 0; i < _items.Count; i++)
        {
            GameObject item = Instantiate(_exampleItem, _itemsContainer.transform);
            item.SetActive(true);
            item.GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(_items[i].item_id).IconName);
            item.transform.Find("Text").GetComponent<Text>().text = _items[i].item_count.ToString();

            item.GetComponent<ItemWithHint>().Init(GameConfiguration.GetItem(_items[i].item_id), item.GetComponent<RectTransform>());
        }
        _countLabel.text = Helpers.GetItemsCost(_items).ToString();
        // The label is rebuilt before the button so the button can resize to the new cost text in
        // this same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_countLabel.transform);
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_greenButton.transform);
    }

    public void OnBuyForAd()
    {
        AdsHelpers.PlayVideo(() =>
        {
            // Money entries are never drawn. For example, [money×50, wheat×2] gives indices [1];
            // two videos take wheat to 0 and remove it, leaving only money, and CanBuyForAd then
            // hides the ad button.
            List<int> itemIndices = new List<int>();
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].item_id != ItemConfiguration.ITEM_MONEY)
                    itemIndices.Add(i);
            }
            int randomIndex = itemIndices[Random.Range(0, itemIndices.Count)];

            UserItem userItemToCheck = _items[randomIndex];
            GameManager.instance.gameState.addWarehouse(userItemToCheck.item_id, 1);

            userItemToCheck.item_count -= 1;

            if (userItemToCheck.item_count == 0)
            {
                _items.RemoveAt(randomIndex);
            }
            IncreaseForAdCount();

            if (_items.Count == 0)
            {
                if (_onBuy != null)
                {
                    setNormalMode = false;
                    // Closing immediately with setNormalMode cleared bypasses CanBeClosed and the
                    // mode switch before the callback runs.
                    closeWindow(true);
                    setNormalMode = true;
                    _onBuy();
                }
            }
            else
            {
                UpdateBuyInfo();
            }

            // The FinalizeWindow is refreshed only when its object is active.
            GameObject gameGui = GameManager.instance.GUI.GetWindow("FinalizeWindow");
            if (gameGui.activeSelf)
            {
                gameGui.GetComponent<FinalizeWindow>().UpdateWindow();
            }

        });
    }

    /// <summary>
    /// Returns false when every entry is money. After more than SECONDS_IN_DAY since the first ad
    /// purchase, it zeroes the counter and allows the purchase. Otherwise it compares the counter
    /// with the level's limit; with a limit of 3 and a count of 3 it returns false.
    /// </summary>
    bool CanBuyForAd()
    {
        //buy without one wheat
        bool hasOnlyMoney = true;
        for (int i = 0; i < _items.Count; i++)
        {
            if (_items[i].item_id != ItemConfiguration.ITEM_MONEY)
                hasOnlyMoney = false;
        }
        if (hasOnlyMoney)
            return false;
        bool isNewDay = Helpers.GetCurrentTime() - GameManager.instance.gameState.firstBuyForAdTime > GameConfiguration.SECONDS_IN_DAY;
        if (isNewDay)
        {
            GameManager.instance.gameState.buyForAdCount = 0;
            Debug.Log("DAY IS OVER");
            return true;
        }

        int maxCount = GameConfiguration.GetItemForAdCount(GameManager.instance.gameState.getUserLevel());
        Debug.Log("BUY COUNT " + GameManager.instance.gameState.buyForAdCount);
        return GameManager.instance.gameState.buyForAdCount < maxCount;
    }

    void IncreaseForAdCount()
    {
        // The day window starts at the first ad purchase after a reset, or whenever no start time
        // is stored.
        if (GameManager.instance.gameState.buyForAdCount == 0 || GameManager.instance.gameState.firstBuyForAdTime == 0)
            GameManager.instance.gameState.firstBuyForAdTime = Helpers.GetCurrentTime();
        GameManager.instance.gameState.buyForAdCount++;
    }

    public void onAction(bool bought)
    {
        // The window closes whether or not the player bought. On a successful TryToBuy the
        // remaining items in the live list are added.
        setNormalMode = false;
        closeWindow(true);
        setNormalMode = true;

        if (bought)
        {
            GameManager.instance.gameState.TryToBuy(Helpers.CrystalsToCost(Helpers.GetItemsCost(_items)), "BuyWindow", "0", delegate()
            {
                GameManager.instance.gameState.AddItems(_items,"BuyWindow",0,GameManager.instance.atFriendsFarm);

                if(_onBuy!=null)
                    _onBuy();
            },true, GameManager.instance.atFriendsFarm);
        }
    }

    public override void closeWindow(bool immediately = false)
    {
        // Only a non-immediate close respects CanBeClosed.
        if (!immediately && !CanBeClosed)
            return;

        base.closeWindow(immediately);

        if (setNormalMode && GameManager.instance.background.isEditMode)
            GameManager.instance.GUI.setMode();
    }
}
