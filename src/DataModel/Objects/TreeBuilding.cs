/*
 * Drives a farm tree through repeated growth cycles, using a UserTree record in game state that
 * holds its start time, finish time, grow count and watered flag. inProgress, isReady and isDead
 * are derived from those times on every read. A click harvests a ready tree, offers a paid tool to
 * clear a dead one, or opens the speed-up panel. Update shows one of five visual objects to match
 * the state. OnCreateBuilding links or creates the UserTree, and RemoveBuilding deletes it from
 * treesHolder before the base removal.
 */
using UnityEngine;
using System.Collections.Generic;

public class TreeBuilding : Building
{
    public GameObject stateOne,stateTwo,stateThree;
    public GameObject stateReady;
    public GameObject stateDead;
    /// <summary>
    /// Last stage object shown; lets Update skip re-applying the dead visuals every frame.
    /// </summary>
    GameObject prevActiveObject;

    public UserTree userTree;


    override public void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);
        if (isReady)
        {
            PickTree();
        }
        else if(isDead)
        {
            List<BuildingFinalizeCostConfiguration> cutCost = GameConfiguration.GetBuildingFinalizeCost(userBuilding.building_id);
            // The first cost entry's item is treated as the cutting tool, so the finalize cost
            // list must not be empty.
            int finalizeToolId = cutCost[0].item_id;

            // Nested callbacks: confirming the panel attempts the purchase, and only a successful
            // purchase plays the sound, grants rewards and removes the tree.
            GameManager.instance.GUI.ShowBottomPanelForCropsAndAnimals(this, finalizeToolId.ToString(), delegate ()
            {
                GameManager.instance.gameState.TryToBuy(cutCost, "Tree", userBuilding.building_id.ToString(), delegate ()
                {   //add sound of using tool for cut
                    SoundPlayer.instance.PlayTrashSound(finalizeToolId);

                    List<BuildingFinalizeRewardConfiguration> rewards = GameConfiguration.GetBuildingFinalizeReward(userBuilding.building_id);

                    GameManager.instance.gameState.AddItems(rewards, "Tree", userBuilding.building_id);
                    FlyingIcon.AnimateIcons(rewards, transform);

                    RemoveBuilding();

                    GameManager.instance.GUI.HideAllPanels();
                });
                
            });
        }
        else if(inProgress)
        {
            GameManager.instance.GUI.ShowSpeedUpPanel(this);
        }
    }

    void PickTree()
    {
        // The reward is looked up for the upcoming harvest number, so the first pick (growCount 0)
        // asks for harvest 1.
        List<TreeRewardConfiguration> reward = GameConfiguration.GetTreeReward(userBuilding.building_id,userTree.growCount+1);
        GameManager.instance.gameState.TryToCollect(reward, "Tree", userBuilding.building_id, delegate ()
        {
            FlyingIcon.AnimateIcons(reward, transform);

            int gotRewardCount = Helpers.GetValuableItemCount(reward);
            GameManager.instance.gameState.achievementCounter.IncrementAchievement(AchievementConfiguration.ACHIEVEMENT_TYPE_TREES, gotRewardCount);

            userTree.growCount++;
            // With maxGrowCount 3, picks 1 and 2 restart the timer. After pick 3 the finish time
            // stays in the past with growCount at 3, so isDead turns true unless the tree is
            // watered.
            if (userTree.growCount < maxGrowCount)
            {
                userTree.startTime = Helpers.GetCurrentTime();
                userTree.finishTime = Helpers.GetCurrentTime() + growTime;
            }
        });
    }

    override public void Update()
    {
        base.Update();
        // The dead check comes first; the other states exclude dead.
        if(prevActiveObject!=stateDead && isDead)
        {
            prevActiveObject = stateDead;
            stateOne.SetActive(false);
            stateTwo.SetActive(false);
            stateThree.SetActive(false);
            stateReady.SetActive(false);

            stateDead.SetActive(true);
        }
        else if((prevActiveObject!=stateOne || prevActiveObject != stateTwo || prevActiveObject != stateThree) && inProgress)
        {
            SetNormalState();
        }
        else if(prevActiveObject!=stateReady && isReady)
        {
            stateOne.SetActive(false);
            stateTwo.SetActive(false);
            stateThree.SetActive(false);
            stateReady.SetActive(true);
            stateDead.SetActive(false);
        }
    }

    /// <summary>
    /// Hides every state object, then activates one based on how much of the current cycle has
    /// elapsed.
    /// </summary>
    void SetNormalState()
    {
        stateOne.SetActive(false);
        stateTwo.SetActive(false);
        stateThree.SetActive(false);
        stateReady.SetActive(false);
        stateDead.SetActive(false);

        float totalTime = userTree.finishTime - userTree.startTime;
        float currentTime = Helpers.GetCurrentTime() - userTree.startTime;

        // The first cycle is split into thirds. With 300 total and 150 elapsed, 100 ≤ 150 < 200
        // selects stateTwo.
        if (userTree.growCount == 0)
        {
            if (currentTime < totalTime / 3d)
            {
                prevActiveObject = stateOne;
                stateOne.SetActive(true);
            }
            else if (currentTime >= totalTime / 3d && currentTime < (totalTime*2f) / 3d)
            {
                prevActiveObject = stateTwo;
                stateTwo.SetActive(true);
            }
            else if (currentTime >= (totalTime*2f) / 3d && currentTime <= totalTime)
            {
                prevActiveObject = stateThree;
                stateThree.SetActive(true);
            }
        }
        else
        {
            // Later cycles start from stateTwo and split in halves: 100 of 300 elapsed shows
            // stateTwo, and 150 or more shows stateThree.
            if (currentTime < totalTime / 2d)
            {
                prevActiveObject = stateTwo;
                stateTwo.SetActive(true);
            }
            else
            {
                prevActiveObject = stateThree;
                stateThree.SetActive(true);
            }
        }
    }

    #region implemented abstract members of Building

    public override void OnCreateBuilding ()
    {
        base.OnCreateBuilding ();

        // Reuses the tree record stored for this building id, or creates one and registers it so
        // it is found next time.
        var tree = GameManager.instance.gameState.GetUserTree(userBuilding.id);
        if (tree == null)
        {
            userTree = new UserTree(this);
            GameManager.instance.gameState.treesHolder.add(userTree);
        }
        else
        {
            userTree = tree;
        }
    }

    public override void updateBuilding (bool onCreate = false)
    {
        // The base is always called with false; only when onCreate is true is the tree record
        // fetched again from game state.
        base.updateBuilding (false);

        if (onCreate) {
            userTree = GameManager.instance.gameState.GetUserTree(userBuilding.id);
        }
    }

    public override void RemoveBuilding()
    {
        GameManager.instance.gameState.treesHolder.delete(userTree);
        base.RemoveBuilding();
    }

    #endregion

    public int growTime
    {
        get{
            // specific_2 holds the cycle length; any active subscription shortens it through
            // SpeedUpProduction.
            int result = userBuilding.configuration.specific_2;
            if (GameManager.instance.gameState.HasActiveSubscriptions())
            	result = SubscriptionConfiguration.SpeedUpProduction(result);
            
            return result;
        }
    }

    public int maxGrowCount
    {
        get{
            return userBuilding.configuration.specific_1;
        }
    }

    public bool isDead
    {
        get{
            // Dead means every growth has been used, the last timer has expired and the tree is
            // not watered.
            return (userTree!=null && userTree.finishTime>0 && userTree.finishTime<=Helpers.GetCurrentTime() && userTree.growCount>=maxGrowCount && !userTree.isWatered);
        }
    }

    public bool isReady
    {
        get{
            // isReady and inProgress split the non-dead case at the finish time; both are false
            // without a tree or with a finish time of 0 or less.
            return (userTree!=null && !isDead && userTree.finishTime>0 && !(userTree.finishTime>Helpers.GetCurrentTime()));
        }
    }

    public bool inProgress
    {
        get{
            return (userTree!=null && !isDead && userTree.finishTime>0 && userTree.finishTime>Helpers.GetCurrentTime());
        }
    }

}
