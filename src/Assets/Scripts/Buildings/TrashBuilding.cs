/*
 * Clears a trash building on click in exchange for a tool item and a reward. The bottom panel is
 * shown with the tool's id. Its action calls TryToCollect on the reward, and that call's callback
 * calls TryToBuy on the cost. The building is removed only from the innermost callback.
 */
using SmartLocalization;

public class TrashBuilding : Building
{
    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        PulseThisBuilding();

        var cutCost = GameConfiguration.GetBuildingFinalizeCost(userBuilding.building_id);
        var finalizeReward = GameConfiguration.GetBuildingFinalizeReward(userBuilding.building_id);

        // The first cost entry's item gives the tool id shown in the panel and passed to the trash
        // sound; the full cost list is still charged.
        var finalizeToolId = cutCost[0].item_id;

        GameManager.instance.GUI.ShowBottomPanelForCropsAndAnimals(this, finalizeToolId.ToString(),
            () =>
            {
                GameManager.instance.gameState.TryToCollect(finalizeReward, "Trash", 0,
                    () =>
                    {
                        GameManager.instance.gameState.TryToBuy(cutCost, "Trash",
                            userBuilding.building_id.ToString(),
                            () =>
                            {
                                // Runs only from the TryToBuy callback. It adds the reward, flies
                                // its icons from this building, removes the building, advances the
                                // cut-trees achievement by one and hides all panels.
                                SoundPlayer.instance.PlayTrashSound(finalizeToolId);

                                GameManager.instance.gameState.AddItems(finalizeReward, "Trash", userBuilding.building_id);
                                FlyingIcon.AnimateIcons(finalizeReward, transform);
                                RemoveBuilding();

                                GameManager.instance.gameState.achievementCounter.IncrementAchievement(AchievementConfiguration.ACHIEVEMENT_TYPE_CUT_TREES, 1);

                                GameManager.instance.GUI.HideAllPanels();
                            }, true, false);
                    }, false, false);
            });
    }
}
