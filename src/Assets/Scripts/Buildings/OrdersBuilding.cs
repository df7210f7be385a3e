/*
 * Shows the orders building in three stages driven by tutorial progress. Once the building is
 * finished, it picks a skin showing how many orders can be filled or are still pending. Awake
 * starts with the old look and smoke, UpdateState moves between the stages, and clicks are passed
 * on to the truck.
 */
using System.Linq;
using Spine.Unity;
using UnityEngine;

public class OrdersBuilding : Building
{
    private GameObject _buildingSmoke;
    private GameObject _buildingOld;
    private GameObject _building;

    private void Awake ()
    {
        _building = transform.Find("ScaleObject/Building").gameObject;
        _buildingOld = transform.Find("ScaleObject/BuildingOld").gameObject;
        _buildingSmoke = transform.Find("ScaleObject/BuildingSmoke").gameObject;

        _building.SetActive(false);
        _buildingOld.SetActive(true);
        _buildingSmoke.SetActive(true);
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        GameManager.instance.Truck.OnClick();
    }

    public override void UpdateState()
    {
        base.UpdateState();

        // Before Tutorial_02 (or its step Tutorial_02_2) only the old building shows. After that
        // but before Tutorial_07 (or its step Tutorial_07_1) only smoke shows. After both, the
        // finished building shows.
        if (GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains("Tutorial_02_2")
            || GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_02"))
        {
            if (GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains("Tutorial_07_1")
                || GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_07"))
            {
                // Swaps to the finished building only while an earlier look is still visible.
                if (_buildingOld.activeSelf || _buildingSmoke.activeSelf)
                {
                    _building.SetActive(true);
                    _buildingOld.SetActive(false);
                    _buildingSmoke.SetActive(false);
                }

                _building.GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();

                // Ready orders leave out the super order and need finish not equal to -1,
                // cancel_finish_time of 0 and every cost item in stock.
                var readyOrdersCount = GameManager.instance.gameState.ordersHolder.list.Count(order =>
                    order.pattern != UserOrder.PATTERN_SUPER && order.finish != -1 && order.cancel_finish_time == 0 &&
                    GameManager.instance.gameState.HasItems(order.cost));

                var superOrderCount = 0;
                var superOrder = GameManager.instance.gameState.GetSuperOrder();
                if (superOrder != null)
                {
                    var superOrderConfiguration =
                        GameConfiguration.specialOrderConfiguration.dict[superOrder.start_order_id];

                    var heroRep = GameManager.instance.gameState.getItemCount(
                        HeroConfiguration.HeroIdToHeroReputation(superOrderConfiguration.restriction_hero_id));
                    // Hero level rises by one for each 100 reputation; for example, 250 reputation
                    // gives level 3.
                    var heroLevel = Mathf.FloorToInt(heroRep / 100f) + 1;

                    // The super order adds one to the ready count only when the hero level meets
                    // its restriction and its cost items are held.
                    if (heroLevel < superOrderConfiguration.restriction_hero_level ||
                        !GameManager.instance.gameState.HasItems(superOrder.cost))
                    {
                        superOrderCount = 0;
                    }
                    else
                    {
                        superOrderCount = 1;
                    }
                }

                // Waiting orders use the same finish and cancel checks but have no pattern or
                // stock filter, so the super order counts here too.
                var waitingOrdersCount = GameManager.instance.gameState.ordersHolder.list.Count(order =>
                    order.finish != -1 && order.cancel_finish_time == 0);

                // Ready orders take priority over waiting ones. Two ready orders plus a ready
                // super order give skin "Ready3"; with none ready, three pending orders give
                // "Wait3".
                if (readyOrdersCount + superOrderCount > 0)
                {
                    _building.GetComponent<SkeletonAnimation>().skeleton
                        .SetSkin("Ready" + (readyOrdersCount + superOrderCount));
                }
                else if (waitingOrdersCount > 0)
                {
                    _building.GetComponent<SkeletonAnimation>().skeleton.SetSkin("Wait" + waitingOrdersCount);
                }
                else
                {
                    _building.GetComponent<SkeletonAnimation>().skeleton.SetSkin("default");
                }

                // Reapplies the setup pose so the newly chosen skin's attachments show.
                _building.GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
            }
            else
            {
                _buildingSmoke.SetActive(true);
                _buildingOld.SetActive(false);
                _building.SetActive(false);
            }
        }
        else
        {
            _buildingOld.SetActive(true);
            _buildingSmoke.SetActive(false);
            _building.SetActive(false);
        }
    }
}
