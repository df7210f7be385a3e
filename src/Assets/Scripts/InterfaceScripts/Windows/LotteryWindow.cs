/*
 * Runs one lottery round on screen: pay tickets to open the curtains, pick one of nine chests,
 * then reveal the rest. OpenCurtains charges SPIN_PRICE tickets and, once the purchase succeeds,
 * stores freshly generated chests in the game state and sets LotteryPayed. OpenChest awards
 * LotteryChests[0] whichever chest was tapped, clears LotteryPayed and allows only one pick.
 * TakeReward flies that reward out and fills the other eight chests with entries 1..8. PlayAgain
 * closes the curtains and shows the buy button for the next round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LotteryWindow : Window
{
    private GameObject _curtains;
    private GameObject _ticketsCount;
    private GameObject _playAgainButton;
    private GameObject _openButton;
    private GameObject _tapCatcher;

    /// <summary>
    /// Set by the first pick, so further taps on chests do nothing until PrepareChests resets it.
    /// </summary>
    private bool _chestOpened = false;

    private List<GameObject> _chests = new List<GameObject>();
    /// <summary>
    /// Index of the tapped chest in _chests; it is -1 until a chest is picked, and TakeReward
    /// relies on it being set.
    /// </summary>
    private int _selectedChest = -1;

    private void Awake()
    {
        _curtains = transform.Find("Back/Curtains").gameObject;

        _ticketsCount = transform.Find("Header/LotteryTicketsCounter/Text").gameObject;

        // Chests are named LotteryChest1..9, so chest n sits at list index n-1.
        for (int i = 1; i <= 9; i++)
        {
            _chests.Add(transform.Find("Back/Chests/LotteryChest" + i).gameObject);
        }

        _playAgainButton = transform.Find("Back/PlayAgainButton").gameObject;
        _openButton = transform.Find("Back/PlayButton").gameObject;
        _tapCatcher = transform.Find("TapCatcher").gameObject;
    }

    public override void Init(System.Object payload, Action callback)
    {
        base.Init(payload, callback);

        _openButton.transform.Find("Count").GetComponent<Text>().text = LotteryBuilding.SPIN_PRICE.ToString();
        _ticketsCount.GetComponent<Text>().text = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_TICKET).ToString();
        _tapCatcher.SetActive(false);

        PrepareChests();

        // A round that is paid for but not yet picked resumes with the curtains at the end of
        // their open animation and no buttons, so only the chests can be tapped.
        if (GameManager.instance.gameState.LotteryPayed)
        {
            _curtains.GetComponent<Animator>().Play("CurtainsOpen", -1, 1.0f);
            _curtains.GetComponent<Animator>().speed = 1;
            _playAgainButton.SetActive(false);
            _openButton.SetActive(false);
        }
        else
        {
            // Otherwise the curtains are held closed on the first frame at speed 0 until
            // OpenCurtains starts them.
            _curtains.GetComponent<Animator>().Play("CurtainsOpen", -1, 0f);
            _curtains.GetComponent<Animator>().speed = 0;
            _playAgainButton.SetActive(false);
            _openButton.SetActive(true);
        }
    }

    public void OpenCurtains()
    {
        GameManager.instance.gameState.TryToBuy(new List<ItemWithCount> { new ItemWithCount { item_id = ItemConfiguration.ITEM_TICKET, item_count = LotteryBuilding.SPIN_PRICE } }, "Lottery", "0", () => {
            _ticketsCount.GetComponent<Text>().text = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_TICKET).ToString();
            _playAgainButton.SetActive(false);
            _openButton.SetActive(false);
            // The new round is generated and marked paid before the chests are reset, so a window
            // reopened before picking resumes this round.
            GameManager.instance.gameState.LotteryChests = LotteryGenerator.GeneraterateLotteryChests();
            GameManager.instance.gameState.LotteryPayed = true;
            PrepareChests();
            _curtains.GetComponent<Animator>().Play("CurtainsOpen", -1, 0f);
            _curtains.GetComponent<Animator>().speed = 1;
        });
    }

    public void PrepareChests()
    {
        for (int i = 0; i < 9; i++)
        {
            // Plays the open animation from frame 0 at a tiny speed so the pose is reset, then
            // stopChestsAnimation freezes all nine chests at the end of the frame.
            _chests[i].GetComponent<Animator>().Play("LotteryChest_open", -1, 0f);
            _chests[i].GetComponent<Animator>().speed = 0.01f;  
            StartCoroutine("stopChestsAnimation");
            _chests[i].transform.Find("SkeletonGraphic (Lottery_chest)").GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "chest_idle", true);
            _chests[i].transform.Find("Shining").gameObject.SetActive(false);
            Helpers.RemoveAllInactiveChildren(_chests[i].transform.Find("Icon").gameObject);
            _chests[i].GetComponent<Button>().onClick.RemoveAllListeners();
            // Copied per iteration so each listener captures its own index; capturing i would give
            // every chest the value 9 after the loop.
            int chestIndex = i;
            _chests[i].GetComponent<Button>().onClick.AddListener(() => { OpenChest(chestIndex);});
        }
        _chestOpened = false;
    }

    private IEnumerator stopChestsAnimation()
    {
        yield return new WaitForEndOfFrame();
        for (int i = 0; i < 9; i++)
        {
            _chests[i].GetComponent<Animator>().speed = 0;
        }
    }

    public void PlayAgain()
    {
        _playAgainButton.SetActive(false);
        _openButton.SetActive(true);
        _curtains.GetComponent<Animator>().Play("CurtainsClose", -1, 0f);
        _curtains.GetComponent<Animator>().speed = 1;
    }

    public void OpenChest(int chestIndex)
    {
        if (_chestOpened)
            return;

        _selectedChest = chestIndex;
        GameManager.instance.gameState.LotteryPayed = false;
        _chestOpened = true;
        _tapCatcher.SetActive(true);

        // The prize is always entry 0 of LotteryChests, so the tapped chest only decides where it
        // is shown.
        GameManager.instance.gameState.AddItems(new List<ItemWithCount> { GameManager.instance.gameState.LotteryChests[0] }, "Lottery");

        AnimateChestsOpening(0, _chests[chestIndex], true);
        _ticketsCount.GetComponent<Text>().text = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_TICKET).ToString();
    }

    public void AnimateChestsOpening(int chestIndex, GameObject chest, bool openedByUser = false)
    {
        // openedByUser restarts the chest's Animator and shows the premium icon; other chests only
        // play the Spine open animation with the usual icon.
        if (openedByUser)
        {
            chest.GetComponent<Animator>().Play("LotteryChest_open", -1, 0f);
            chest.GetComponent<Animator>().speed = 1;
        }

        chest.transform.Find("SkeletonGraphic (Lottery_chest)").GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "chest_open", false);

        GameObject reward = GameObject.Instantiate(Resources.Load("AnimNewIcon") as GameObject);

        if (openedByUser)
        {
            reward.transform.Find("AnimItemUsual").gameObject.SetActive(false);
            reward.transform.Find("AnimItemPremium").gameObject.SetActive(true);
            reward.transform.Find("AnimItemPremium/AnimItem").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(GameManager.instance.gameState.LotteryChests[chestIndex].item_id).IconName);
            reward.transform.Find("AnimItemPremium/AnimItem/TextCount").GetComponent<Text>().text = "×" + GameManager.instance.gameState.LotteryChests[chestIndex].item_count;
        }
        else
        {
            reward.transform.Find("AnimItemUsual").gameObject.SetActive(true);
            reward.transform.Find("AnimItemUsual").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(GameManager.instance.gameState.LotteryChests[chestIndex].item_id).IconName);
            reward.transform.Find("AnimItemUsual/TextCount").GetComponent<Text>().text = "×" + GameManager.instance.gameState.LotteryChests[chestIndex].item_count;
            reward.transform.Find("AnimItemPremium").gameObject.SetActive(false);
        }

        // worldPositionStays false keeps the reward icon's local layout inside the chest's Icon
        // slot.
        reward.transform.SetParent(chest.transform.Find("Icon"), false);
    }

    public void TakeReward()
    {
        _tapCatcher.SetActive(false);

        FlyingIcon.AnimateIcons(new List<ItemWithCount>() { GameManager.instance.gameState.LotteryChests[0] }, _chests[_selectedChest].transform);

        Helpers.RemoveAllInactiveChildren(_chests[_selectedChest].transform.Find("Icon").gameObject);
        _chests[_selectedChest].GetComponent<Animator>().Play("LotteryChest_disappear", -1, 0f);
        _chests[_selectedChest].GetComponent<Animator>().speed = 1f;

        // Unpicked chests get entries 1..8 in slot order, skipping the picked slot; e.g. with slot
        // 2 picked, slots 0, 1, 3 get entries 1, 2, 3.
        int chestIndex = 1;
        for (int i = 0; i < 9; i++)
        {
            if (i == _selectedChest)
                continue;

            AnimateChestsOpening(chestIndex, _chests[i]);
            chestIndex++;

        }

        _playAgainButton.SetActive(true);
    }
}
