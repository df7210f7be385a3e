/*
 * A window for a timed offer. Init takes the first user action whose finish_time is still in the
 * future, uses its action_id as the item pack id to find cost and result configurations, and asks
 * the store controller for a product with that id to get its price. It then restarts the Spine
 * animation and fills the profit, reward and price labels. Update recounts the remaining time
 * every frame from the first active action. Buy looks up the action by the id stored during Init,
 * starts a purchase when a store controller exists, closes the window and refreshes the action
 * badge.
 */
using UnityEngine;
using Spine.Unity;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using SmartLocalization;


public class ActionWindow : Window
{
    private GameObject _animation;
    private GameObject _profitLabel;
    private GameObject _timer;

    private GameObject _rewardLabel;

    private GameObject _buyButtonCost;

    /// <summary>
    /// The user action id captured in Init so that Buy acts on the same offer.
    /// </summary>
    private int _actionId;

    void Awake()
    {
        _animation = transform.Find("Animation").gameObject;
        _profitLabel = transform.Find("Label/TextPersents").gameObject;
        _timer = transform.Find("TextTimer").gameObject;
        _rewardLabel = transform.Find("Text").gameObject;
        _buyButtonCost = transform.Find("GreenButtonBig").gameObject;
    }

    void Update()
    {
        int currentTime = Helpers.GetCurrentTime();
        // Active actions are filtered again every frame and kept in list order.
        List<UserAction> userActions = GameManager.instance.gameState.actionsHolder.list.Where(userAction => currentTime < userAction.finish_time).ToList();

        if (userActions.Count > 0 && currentTime < userActions[0].finish_time)
        {
            _timer.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(userActions[0].finish_time - currentTime);
        }
        else
        {
            // With no active action, the timer shows a zero duration.
            _timer.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(0);
        }

    }

    public override void Init(System.Object payload, System.Action callback)
    {
        base.Init(payload, callback);

        int currentTime = Helpers.GetCurrentTime();
        List<UserAction> userActions = GameManager.instance.gameState.actionsHolder.list.Where(userAction => (currentTime < userAction.finish_time)).ToList();

        // Requires at least one active action; only the first one is used.
        _actionId = userActions[0].id;

        // Takes the first cost and result entries whose item_pack_id equals the action_id; both
        // must exist.
        ItemPackCostConfiguration itemPackCost = GameConfiguration.itemPackCostConfiguration.list.Where(cost => cost.item_pack_id == userActions[0].action_id).ToList()[0];

        ItemPackResultConfiguration itemPackResult = GameConfiguration.itemPackResultConfiguration.list.Where(result => result.item_pack_id == userActions[0].action_id).ToList()[0];

        // Product is null when there is no store controller or no product with that id; the price
        // label then falls back to the configured cost.
        UnityEngine.Purchasing.Product product = GameManager.instance.StoreController == null ? null : GameManager.instance.StoreController.products.WithID(userActions[0].action_id.ToString());

        // Clearing the tracks and resetting to the setup pose makes the looping "animation" start
        // from its beginning each time the window opens.
        _animation.GetComponent<SkeletonGraphic>().AnimationState.ClearTracks();
        _animation.GetComponent<SkeletonGraphic>().Skeleton.SetToSetupPose();
        _animation.GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, "animation", true);

        _profitLabel.GetComponent<Text>().text = itemPackResult.ProfitString;

        // An item_id of 2 selects the coins label; any other id shows the crystal label.
        _rewardLabel.GetComponent<Text>().text = itemPackResult.item_count + " " + (itemPackResult.item_id == 2 ? LanguageManager.Instance.GetTextValue("bank_count_coins") : LanguageManager.Instance.GetTextValue("bank_count_crystal"));

        if (product != null)
        {
            _buyButtonCost.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("general_buy_for") + " " + product.metadata.localizedPriceString;
        }
        else
        {
            _buyButtonCost.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("general_buy_for") + " " + itemPackCost.item_count + "$";
        }
    }

    public void Buy()
    {
        // If several actions share the id, the one with the latest finish_time is used.
        List<UserAction> userActions = GameManager.instance.gameState.actionsHolder.list.Where(userAction => userAction.id == _actionId).OrderByDescending(userAction => userAction.finish_time).ToList();
        if (userActions.Count == 0) { return; }

        if (GameManager.instance.StoreController != null)
        {
            GameManager.instance.StoreController.InitiatePurchase(userActions[0].action_id.ToString());
        }

        // The window closes and the badge refreshes whether or not a purchase was started.
        closeWindow(true);

        GameManager.instance.GUI.normalMode.UpdateActionBadge();
    }

}
