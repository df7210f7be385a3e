/*
 * Handles taps on a closed land slot in three cases, checked in order. While the slot is being
 * cleared, the speed-up panel opens; when it waits for finalizing, it is paid for and opened. When
 * it borders open land, the next extension's configuration goes to FinalizeWindow if the user's
 * level allows it, and the window's callback starts the clearing timer. Finalizing frees the
 * slot's cells, removes it from the location's list, recomputes which slots are available, updates
 * the extensions achievement count and destroys the object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A closed 7x7 land slot on the map ("ext" prefab). Tapped: bought through FinalizeWindow when it borders open land,
/// sped up while it is being cleared, then finalized into open land.
/// </summary>
public class Extension : MonoBehaviour
{
    public int id;
    public int coordX;
    public int coordY;
    public UserExtension userExtension;

    public bool isAvaliable;

    public void OnClick()
    {
        if (userExtension.isBuilding)
        {
            GameManager.instance.GUI.ShowSpeedUpPanel(this);
        }
        else if (userExtension.needFinalize)
        {
            FinalizeExtension();
        }
        else if (isAvaliable)
        {
            // The slot to buy always uses configuration number started count plus one, whichever
            // slot is tapped; a missing configuration means there is nothing left to buy.
            ExtensionConfiguration configuration = GameConfiguration.GetExtension(GameManager.instance.gameState.GetStartedExtensionsCount() + 1);
            if (configuration == null || configuration.user_level > GameManager.instance.gameState.getUserLevel())
            {
                return;
            }

            GameManager.instance.GUI.showWindow("FinalizeWindow", configuration, () =>
            {
                int time = configuration.time;
                // An active subscription shortens the clearing time through SpeedUpProduction
                // before the timer starts.
                if (GameManager.instance.gameState.HasActiveSubscriptions())
                {
                    time = SubscriptionConfiguration.SpeedUpProduction(time);
                }
                userExtension.StartOpenExtension(time);
            });
        }
    }

    public void SetAvaliablity(bool isAvaliable)
    {
        this.isAvaliable = isAvaliable;
    }

    // trees and stones on the slot don't catch taps: the slot does
    public void SetBuildingsClickable(bool isClickable)
    {
        foreach (Collider2D childCollider in GetComponentsInChildren<Collider2D>())
        {
            if (childCollider.gameObject != gameObject)
            {
                childCollider.enabled = isClickable;
            }
        }
    }

    private void FinalizeExtension()
    {
        // started extensions follow the configuration's order
        int number = GameManager.instance.gameState.extensionsHolder.list.Count(
            extension => (extension.isReady || extension.isBuilding || extension.needFinalize) && extension.startTime <= userExtension.startTime);
        ExtensionConfiguration configuration = GameConfiguration.GetExtension(number);

        // The status change, rewards and map changes all run inside the callback passed to
        // TryToBuy.
        GameManager.instance.gameState.TryToBuy(GameConfiguration.GetExtesionFinalizeCost(configuration.id), "Extension", configuration.id.ToString(), () =>
        {
            userExtension.status = UserExtension.STATUS_READY;

            List<ExtensionFinalizeRewardConfiguration> reward = GameConfiguration.GetExtensionReward(configuration.id);
            GameManager.instance.gameState.AddItems(reward, "Extension", configuration.id);
            FlyingIcon.AnimateIcons(reward, transform);

            LocationController location = GameManager.instance.location;
            location.freeMapArea(new Vector2(coordX, coordY), ExtensionConfiguration.EXTENSION_SIZE, ExtensionConfiguration.EXTENSION_SIZE, LocationController.CELL_TYPE_EXTENSION);
            location.extensions.Remove(gameObject);
            location.SetExtensionsAvaliability();

            GameManager.instance.gameState.achievementCounter.SetCount(AchievementConfiguration.ACHIEVEMENT_TYPE_EXTENSIONS, GameManager.instance.gameState.GetUserExtensionsReadyCount());

            Destroy(gameObject);
        });
    }
}
