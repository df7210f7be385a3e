/*
 * Shows a building's craft queue as a row of six cards, cloned from hidden template children, and
 * handles the player's actions on them. Init remembers the camera, zooms onto the building and
 * calls RedrawContents; Hide moves the camera back. RedrawContents throws away the old cards and
 * builds new ones from Building.userBuilding.crafts and the building configuration. Button
 * callbacks change craft times or the building id and then redraw, except collecting a ready
 * craft. That only sets needToRedraw, and Update acts on it when a single touch ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

public class CraftPanel : Panel
{

    /// <summary>
    /// Templates found by child name in Awake and kept inactive. RedrawContents clones them with
    /// Instantiate and activates each clone.
    /// </summary>
    GameObject _exampleReadyCraft;
    GameObject _exampleActiveCraft;
    GameObject _examplePauseCraft;
    GameObject _exampleEmptyCraft;
    GameObject _exampleBuyCraft;
    GameObject _exampleBuyLockedCraft;

    /// <summary>
    /// NaN means no camera state is remembered. Init sets it and Hide resets it to NaN.
    /// </summary>
    float _rememberedCameraZoom = float.NaN;
    Vector3 _rememberedCameraPosition = Vector3.zero;

    /// <summary>
    /// Building ids whose next slot can be unlocked by watching a video instead of paying crystals.
    /// </summary>
    List<int> forAdBuildings = new List<int>() { 309, 319, 409, 419 };
    /// <summary>
    /// Only the active and paused cards from the latest redraw go in this list, so
    /// HideAllCraftPopups can close their action panels. Ready cards are not added.
    /// </summary>
    List<CraftCard> craftCards = new List<CraftCard>();

    void Awake ()
    {
        _animatorPrefix = "Craft";
        _exampleReadyCraft = transform.Find ("CraftReady").gameObject;
        _exampleReadyCraft.SetActive (false);
        _exampleActiveCraft = transform.Find ("CraftActive").gameObject;
        _exampleActiveCraft.SetActive (false);
        _examplePauseCraft = transform.Find ("CraftPaused").gameObject;
        _examplePauseCraft.SetActive (false);
        _exampleEmptyCraft = transform.Find ("CraftEmpty").gameObject;
        _exampleEmptyCraft.SetActive (false);
        _exampleBuyCraft = transform.Find ("CraftBuy").gameObject;
        _exampleBuyCraft.SetActive (false);
        _exampleBuyLockedCraft = transform.Find ("CraftBuyLocked").gameObject;
        _exampleBuyLockedCraft.SetActive (false);
    }

    /// <summary>
    /// The camera's zoom and position are stored before the move so Hide can restore them. The
    /// target point is raised by 0.36 * sizeY / 4 in the parent's space. The zoom only ever
    /// tightens: the smaller of minZoomCraft and the current size is used.
    /// </summary>
    public override void Init (Building building)
    {
        base.Init (building);
        mouseDown = false;
        _rememberedCameraZoom = Camera.main.orthographicSize;
        _rememberedCameraPosition = GameManager.instance.background.transform.localPosition;
        Vector2 position = building.transform.localPosition;
        position.y += 0.36f * building.sizeY / 4;
        float zoom = Math.Min (GameManager.instance.background.minZoomCraft, Camera.main.orthographicSize);
        GameManager.instance.background.MoveToPosition (building.transform.parent.TransformPoint (position), zoom);
        RedrawContents ();
    }

    public override void Hide (bool skipCameraRestoringPositions = false)
    {
        // IsHiding is read before base.Hide runs, so the camera is restored only on the first Hide
        // call and not on a repeated call while the panel is already hiding.
        bool wasHiding = IsHiding;
        base.Hide (skipCameraRestoringPositions);
        if (!wasHiding && !skipCameraRestoringPositions)
        {
            GameManager.instance.background.MoveToBackgroundPosition (_rememberedCameraPosition, _rememberedCameraZoom);
        }
        if (!float.IsNaN (_rememberedCameraZoom))
        {
            _rememberedCameraZoom = float.NaN;
            _rememberedCameraPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// mouseDown tracks a single touch that is in progress. needToRedraw is set when a collect
    /// succeeds, so the cards are rebuilt when that touch lifts rather than while the finger is
    /// still down.
    /// </summary>
    public bool mouseDown = false;
    public bool needToRedraw = false;

    void Update ()
    {
        bool begin = false;
        bool end = false;
        // Only a single touch is tracked. With two or more fingers, begin and end both stay false,
        // so mouseDown and needToRedraw are left unchanged.
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch (0);
            begin = (touch.phase == TouchPhase.Began);
            end = (touch.phase == TouchPhase.Ended);
        }

        if (begin)
        {
            mouseDown = true;
            Debug.Log ("MOPUSE DOWN");
        }

        if (mouseDown)
        {
            if (end)
            {
                Debug.Log ("MOUSE UP");
                mouseDown = false;
                if (needToRedraw)
                {
                    RedrawContents ();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing while the panel is inactive or has no building. Callbacks built here capture
    /// the craft, the slot index and the card, so any change to the craft list must be followed by
    /// another redraw.
    /// </summary>
    public void RedrawContents ()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (Building == null)
        {
            return;
        }

        needToRedraw = false;
        Helpers.RemoveAllInactiveChildren (gameObject);

        int now = Helpers.GetCurrentTime ();

        BuildingConfiguration callerBuilding = GameConfiguration.GetBuilding (Building.userBuilding.building_id);

        // specific_1 of the building configuration is used as the number of craft slots already
        // unlocked.
        int presentCraftAmount = callerBuilding.specific_1;

        bool activeCraftCreated = false;
        bool emptyCreated = false;

        craftCards = new List<CraftCard> ();

        // Each of the six slots is given one card type in turn. For example, with 2 crafts and
        // specific_1 = 3, slots 0 and 1 show the crafts, slot 2 is empty, slot 3 offers the
        // upgrade, and slots 4 and 5 are locked.
        for (int i = 0; i < 6; i++)
        {
            if (Building.userBuilding.crafts.Count > i)
            {
                UserCraft craft = Building.userBuilding.crafts [i];

                // A craft whose finish_time has passed is ready, whatever its position. Only the
                // first unfinished craft gets the active card with a timer; the unfinished crafts
                // after it are shown as paused.
                if (craft.finish_time <= now)
                {// ready

                    GameObject readyCraft = Instantiate (_exampleReadyCraft, transform);
                    readyCraft.name = GameConfiguration.GetItem (craft.recipe_id).image + "_ready";
                    readyCraft.SetActive (true);

                    readyCraft.transform.Find ("Image").GetComponent<Image> ().sprite = GameManager.instance.GetImage (GameConfiguration.GetItem (craft.recipe_id).IconName);

                    CraftCard card = readyCraft.GetComponent<CraftCard> ();


                    Animator animator = readyCraft.transform.Find ("Image").GetComponent<Animator>();
                    if (animator != null)
                    {
                        StartCoroutine (AnimateReadyCraft(animator));
                    }


                    int craftIndex = i;

                    // The craft is captured by reference, so Remove later takes out this exact
                    // object even if the list has shifted since the redraw.
                    UserCraft userCraft = Building.userBuilding.crafts[craftIndex];
                    RecipeConfiguration recipe = GameConfiguration.recipeConfiguration.dict [userCraft.recipe_id];
                    List<RecipeResultConfiguration> recipeReward = GameConfiguration.GetRecipeResult (recipe.id);

                    Action takeCallback = () =>
                    {
                        // The building is read when the button is pressed. The craft is removed
                        // only in TryToCollect's success callback, and the view is marked for a
                        // deferred redraw instead of being rebuilt at once.
                        UserBuilding tempBuilding = Building.userBuilding;
                        GameManager.instance.gameState.TryToCollect (recipeReward, CustomGAVariables.SOURCE_CRAFT,
                            0,
                            () =>
                        {
                            FlyingIcon.AnimateIcons (recipeReward, readyCraft.transform);
                            UpdateCraftAchievements (tempBuilding.configuration, recipeReward);

                            // remove craft after recieving items
                            tempBuilding.crafts.Remove (userCraft);
                            needToRedraw = true;
                        });
                    };
                    card.takeCallback = takeCallback;
                    card.panel = this;
                    // The card is told up front whether the reward can be collected right now,
                    // based on CanCollect.
                    card.canTake = GameManager.instance.gameState.CanCollect (recipeReward, false);
                } else if (!activeCraftCreated)
                {// not ready, first time

                    activeCraftCreated = true;

                    GameObject unreadyCraft = Instantiate (_exampleActiveCraft, transform);
                    unreadyCraft.name = GameConfiguration.GetItem (craft.recipe_id).image + "_active";
                    unreadyCraft.SetActive (true);

                    CraftCard craftCard = unreadyCraft.GetComponent<CraftCard> ();

                    // Existing listeners are cleared before adding new ones. Tapping the card
                    // toggles its actions panel, and opening it first closes every other card's
                    // panel.
                    craftCard.button.onClick.RemoveAllListeners ();
                    craftCard.button.onClick.AddListener (delegate {
                        if (craftCard.actionsPanel.activeSelf)
                        {
                            craftCard.HideActionsPanel ();
                        } else
                        {
                            HideAllCraftPopups (craftCard);
                            craftCard.ShowActionsPanel ();
                        }
                    });
                    this.craftCards.Add (craftCard);

                    craftCard.cancelButton.onClick.RemoveAllListeners ();
                    craftCard.cancelButton.onClick.AddListener (delegate {
                        // Cancelling needs confirmation in the cancel window and a payment of
                        // CANCEL_CRAFT_COST crystals. CancelCraft runs only when the purchase
                        // succeeds.
                        GameManager.instance.GUI.ShowCancelCraftWindow (craft, delegate {
                            GameManager.instance.gameState.TryToBuy (Helpers.CrystalsToCost (GameConfiguration.CANCEL_CRAFT_COST), CustomGAVariables.SOURCE_CRAFT, "Craft_CANCEL_CRAFT_" + craft.recipe_id,
                                () =>
                                {
                                    CancelCraft (craft);
                                });
                        });
                    });

                    CountdownTimer timer = unreadyCraft.transform.Find ("CraftCounter/Text").GetComponent<CountdownTimer> ();
                    timer.finalTime = craft.finish_time;
                    // The timer calls this on each update so the speed-up price on the card
                    // follows the remaining time.
                    timer.updateCallback = () => {
                        UpdatePriceOnButton (craftCard, craft);
                    };

                    unreadyCraft.transform.Find ("CraftCounter/Text").GetComponent<Text> ().text = Helpers.SecondsToHHMMSS (craft.finish_time - now);
                    craftCard.speedUpCost.text = Helpers.GetSpeedUpCost (craft.finish_time - now).ToString ();

                    unreadyCraft.transform.Find ("Image").GetComponent<Image> ().sprite = GameManager.instance.GetImage (GameConfiguration.GetItem (craft.recipe_id).IconName);

                    int craftIndex = i;
                    craftCard.finishButton.onClick.AddListener (() => {
                        // The remaining time is measured when the button is pressed, not when the
                        // card was drawn. For example, if 600 s remain, the price is based on 600.
                        int timeDiff = Building.userBuilding.crafts [craftIndex].finish_time - Helpers.GetCurrentTime();

                        GameManager.instance.gameState.TryToBuy (Helpers.CrystalsToCost (Helpers.GetSpeedUpCost (timeDiff)), CustomGAVariables.SOURCE_SPEED_UP, "Craft_" + Building.userBuilding.configuration.group_type,
                            () =>
                            {
                                // After paying, this craft finishes now. Then every craft from
                                // craftIndex onward has timeDiff subtracted from finish_time. In
                                // the 600 s example, a later craft due at now+1500 becomes due at
                                // now+900.
                                Building.userBuilding.crafts [craftIndex].finish_time = Helpers.GetCurrentTime ();
                                for (int key = craftIndex; key < Building.userBuilding.crafts.Count; key++)
                                {
                                    Building.userBuilding.crafts [key].finish_time -= timeDiff;
                                }

                                RedrawContents ();
                                GameManager.instance.TutorialEngine.Process ();
                            });
                    });


                    // The ad button is shown and wired only when an ad speed-up is allowed at draw
                    // time.
                    craftCard.finishForAdButton.gameObject.SetActive (AdsHelpers.CanAccelerateCraft ());
                    if (AdsHelpers.CanAccelerateCraft ())
                    {
                        craftCard.finishForAdButton.onClick.AddListener (delegate {
                            AdsHelpers.PlayVideo (() => {
                                // craft_speedup_percent is a whole-number percentage. With 25 and
                                // 1000 s remaining, diff = (int)(1000 * 0.25) = 250 s.
                                float percent = Convert.ToInt32 (GameConfiguration.GetCustomVariable ("craft_speedup_percent")) / 100.0f;
                                int diff = (int)((Building.userBuilding.crafts [craftIndex].finish_time - Helpers.GetCurrentTime ()) * percent);

                                // craftForAdTime is stamped only on the first ad speed-up of a
                                // run, when the count is still zero. The count goes up on every
                                // use.
                                if (GameManager.instance.gameState.craftForAdCount == 0)
                                {
                                    GameManager.instance.gameState.craftForAdTime = Helpers.GetCurrentTime ();
                                }
                                GameManager.instance.gameState.craftForAdCount++;

                                Building.userBuilding.crafts [craftIndex].finish_time -= diff;

                                // Every other craft that is not ready has both start_time and
                                // finish_time moved earlier by the same diff, so the queue keeps
                                // its spacing.
                                for (int key = 0; key < Building.userBuilding.crafts.Count; key++)
                                {
                                    UserCraft tempCraft = Building.userBuilding.crafts [key];

                                    if (key != craftIndex && !tempCraft.IsReady)
                                    {
                                        Building.userBuilding.crafts [key].start_time -= diff;
                                        Building.userBuilding.crafts [key].finish_time -= diff;
                                    }
                                }

                                AdsHelpers.AfterReward ();
                                RedrawContents ();
                            });
                        });
                    }

                    // The layouts are rebuilt at once, from the innermost text out to the
                    // enclosing button, so the sizes match the texts set during this frame.
                    LayoutRebuilder.ForceRebuildLayoutImmediate (unreadyCraft.transform.Find ("CraftCounter/Text").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate (unreadyCraft.transform.Find ("CraftCounter").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate (unreadyCraft.transform.Find ("GreenButton/ButtonTexts/Count").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate (unreadyCraft.transform.Find ("GreenButton/ButtonTexts").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate (unreadyCraft.transform.Find ("GreenButton").transform as RectTransform);

                } else
                {// not ready, not first time

                    GameObject pausedCraft = Instantiate (_examplePauseCraft, transform);
                    pausedCraft.SetActive (true);

                    CraftCard craftCard = pausedCraft.GetComponent<CraftCard> ();

                    craftCard.button.onClick.RemoveAllListeners ();
                    craftCard.button.onClick.AddListener (delegate {
                        if (craftCard.actionsPanel.activeSelf)
                        {
                            craftCard.HideActionsPanel ();
                        } else
                        {
                            HideAllCraftPopups (craftCard);
                            craftCard.ShowActionsPanel ();
                        }
                    });
                    this.craftCards.Add (craftCard);


                    craftCard.cancelButton.onClick.RemoveAllListeners ();
                    craftCard.cancelButton.onClick.AddListener (delegate {
                        GameManager.instance.GUI.ShowCancelCraftWindow (craft, delegate {
                            GameManager.instance.gameState.TryToBuy (Helpers.CrystalsToCost (GameConfiguration.CANCEL_CRAFT_COST), CustomGAVariables.SOURCE_CRAFT, "Craft_CANCEL_CRAFT_" + craft.recipe_id,
                                () =>
                                {
                                    CancelCraft (craft);
                                });
                        });
                    });

                    pausedCraft.transform.Find ("Image").GetComponent<Image> ().sprite = GameManager.instance.GetImage (GameConfiguration.GetItem (craft.recipe_id).IconName);
                }
            } else if (presentCraftAmount > i)
            {// craft empty

                GameObject emptyCraft = Instantiate (_exampleEmptyCraft, transform);
                emptyCraft.name = "empty";
                emptyCraft.SetActive (true);
            } else if (!emptyCreated)
            {// buy next craft
                emptyCreated = true;
                // The offer is the next building level. Buying it changes only building_id; the
                // redraw then reads the larger slot count from the new configuration.
                BuildingConfiguration newBuilding = GameConfiguration.GetNextLevelBuilding (GameConfiguration.GetBuilding (Building.userBuilding.building_id));
                GameObject buyCraft = Instantiate (_exampleBuyCraft, transform);
                buyCraft.SetActive (true);
                GameObject buyButton = buyCraft.transform.Find ("Buy").gameObject;
                GameObject videoButton = buyCraft.transform.Find ("VideoAd").gameObject;

                System.Action upgradeBuilding = () => {
                    Building.userBuilding.building_id = newBuilding.id;
                    AnalyticsProcessor.TrackBuildingUpgrade(newBuilding.group_type, GameConfiguration.GetBuilding(newBuilding.id).specific_1);
                    RedrawContents ();
                };

                // The video path is taken only for the listed building ids and only when a video
                // is available. Otherwise the first cost entry of the next level is charged in
                // crystals.
                bool forAd = forAdBuildings.IndexOf (Building.userBuilding.building_id) == -1 ? false : true;

                if (forAd && AdsHelpers.HasVideoToPlay ())
                {
                    buyButton.SetActive (false);
                    videoButton.SetActive (true);
                    buyCraft.GetComponent<Button> ().onClick.AddListener (() => {
                        AdsHelpers.PlayVideo (upgradeBuilding);
                    });
                } else
                {
                    buyButton.SetActive (true);
                    videoButton.SetActive (false);
                    Text buyCraftText = buyCraft.transform.Find ("Buy/Text").GetComponent<Text> ();
                    buyCraftText.text = newBuilding.cost [0].item_count.ToString ();
                    buyCraft.GetComponent<Button> ().onClick.AddListener (() => {
                        GameManager.instance.gameState.TryToBuy (Helpers.CrystalsToCost (newBuilding.cost [0].item_count), CustomGAVariables.SOURCE_UPGRADE,
                           Building.userBuilding.building_id.ToString (), upgradeBuilding
                       );
                    });
                    LayoutRebuilder.ForceRebuildLayoutImmediate (buyCraftText.transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate (buyButton.transform as RectTransform);
                }
            } else
            {// no craft, not paid
                GameObject buyCraft = Instantiate (_exampleBuyLockedCraft, transform);
                buyCraft.SetActive (true);
            }
        }
        // The tutorial is run after every rebuild so it can react to the new cards.
        GameManager.instance.TutorialEngine.Process ();
    }

    /// <summary>
    /// Works only while the card's actions panel is open. A speed-up cost of zero or less shows the
    /// finish option as free.
    /// </summary>
    void UpdatePriceOnButton (CraftCard craftCard, UserCraft craft)
    {
        if (!craftCard.actionsPanel.activeSelf)
        {
            return;
        }

        int timeDiff = craft.finish_time - Helpers.GetCurrentTime();

        int speedUpCost = Helpers.GetSpeedUpCost (timeDiff);

        if (speedUpCost > 0)
        {
            craftCard.SetPrice (speedUpCost);
        } else
        {
            craftCard.SetFree ();
        }
    }

    /// <summary>
    /// Both checks are separate, so a building that matches the FC_16 group and the factory type
    /// counts the same item total toward both achievements.
    /// </summary>
    void UpdateCraftAchievements(BuildingConfiguration configuration, List<RecipeResultConfiguration> recipeReward)
    {
        int itemsCount = Helpers.GetValuableItemCount(recipeReward);

        if (configuration.group_type == BuildingConfiguration.BUILDING_GROUP_TYPE_FC_16)
        {
            GameManager.instance.gameState.achievementCounter.IncrementAchievement(AchievementConfiguration.ACHIEVEMENT_TYPE_JEWELRY, itemsCount);
        }

        if (configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY)
        {
            GameManager.instance.gameState.achievementCounter.IncrementAchievement(AchievementConfiguration.ACHIEVEMENT_TYPE_PRODUCTS, itemsCount);
        }
    }

    /// <summary>
    /// Each ready icon waits a random 0 to 2 seconds before animating. The null check covers an
    /// animator whose card was destroyed by a redraw during the wait.
    /// </summary>
    IEnumerator AnimateReadyCraft(Animator animator)
    {
        animator.speed = 0;
        yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 2f));
        if (animator != null)
        {
            animator.speed = 1;
        }
    }

    /// <summary>
    /// A craft that has started gives back its remaining time, and one still queued gives back its
    /// full recipe time. For example, with 300 s left, every later craft moves 300 s earlier; with
    /// a queued 600 s recipe, they move 600 s earlier.
    /// </summary>
    void CancelCraft (UserCraft cancelCraft)
    {
        bool crafting = cancelCraft.start_time <= Helpers.GetCurrentTime ();

        RecipeConfiguration recipe = GameConfiguration.GetRecipe (cancelCraft.recipe_id);
        int offset = !crafting ? recipe.time : cancelCraft.finish_time - Helpers.GetCurrentTime ();
        int index = -1;

        // Only the first six entries are scanned, matching the six slots. Crafts are shifted only
        // when they come after the cancelled one, matched with ==.
        for (int j = 0; j < 6; j++)
        {
            if (Building.userBuilding.crafts.Count > j)
            {
                UserCraft craft = Building.userBuilding.crafts [j];
                if (craft == cancelCraft)
                {
                    index = j;
                } else if (index != -1 && j > index)
                {
                    craft.start_time -= offset;
                    craft.finish_time -= offset;
                }
            }
        }

        if (index != -1)
        {
            Building.userBuilding.crafts.RemoveAt (index);
        }

        RedrawContents ();
    }

    /// <summary>
    /// Closes the open action panels of all the other tracked cards, so at most one panel stays
    /// open at a time.
    /// </summary>
    private void HideAllCraftPopups (CraftCard callCard)
    {
        foreach (CraftCard card in this.craftCards)
        {
            if (card != callCard && card.actionsPanel.activeSelf)
            {
                card.HideActionsPanel ();
            }
        }
    }
}
