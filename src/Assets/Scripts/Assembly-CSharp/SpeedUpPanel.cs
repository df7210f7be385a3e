/*
 * Screen-space speed-up panel that tracks one timed object (a bed, tree, other building, extension
 * or animal). Each frame it re-anchors itself over that object, and whenever the remaining second
 * changes it refreshes the progress bar, time text and diamond cost. The Init overloads set the
 * title and refresh at once. When a rewarded video is available, the ad button shortens the
 * remaining time. SpeedUp pays diamonds to finish the timer, then moves the panel to another
 * growing bed or eating animal, or hides it. Every timing branch picks the object in the same
 * order: bed, animal, tree, extension, then plain building.
 */
using System;
using SmartLocalization;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;

public class SpeedUpPanel : Panel
{
    Text _title;
    private ProgressBar.ProgressBarBehaviour _progress;
    private GameObject _button;
    private Text _speedUpCost;
    /// <summary>
    /// Remaining seconds seen at the last refresh. Update redraws only when this changes, so the
    /// forced layout rebuilds run about once per second instead of every frame.
    /// </summary>
    private int _prevSecondLeft;

    void Awake()
    {
        // Child objects are looked up by name, so the panel prefab must contain "Label",
        // "ExpProgress" and "GreenButton" with its "Count" child.
        _title = transform.Find("Label").GetComponent<Text>();
        _progress = transform.Find("ExpProgress").GetComponent<ProgressBar.ProgressBarBehaviour>();
        _button = transform.Find("GreenButton").gameObject;
        _speedUpCost = _button.transform.Find("Count").GetComponent<Text>();
    }

    private void Update()
    {
        Transform target;

        // Positioning checks Building, then Extension, then Animal, which differs from the order
        // the timing branches below use.
        if (Building != null)
            target = Building.transform;
        else if (Extension != null)
            target = Extension.transform;
        else
            target = Animal.transform;

        Vector2 localPoint;
        // Projects the target's world position to the screen with the main camera, then into the
        // GUI root's local space, so the panel stays over the object as the camera moves.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
            Camera.main.WorldToScreenPoint(target.parent.TransformPoint(target.localPosition)), Camera.main, out localPoint);

        transform.localPosition = localPoint;
        int totalTime, currentTime;

        // totalTime is the whole duration from start to finish, and currentTime is the seconds
        // still to go, both taken from whichever record holds the timer.
        if (Building is BedBuilding)
        {
            var seedBuilding = Building as BedBuilding;
            totalTime = seedBuilding.seed.finishTime - seedBuilding.seed.startTime;
            currentTime = seedBuilding.seed.finishTime - Helpers.GetCurrentTime();
        }
        else if (Animal != null)
        {
            totalTime = Animal.userAnimal.finish_time - Animal.userAnimal.start_time;
            currentTime = Animal.userAnimal.finish_time - Helpers.GetCurrentTime();
        }
        else if (Building is TreeBuilding)
        {
            var treeBuilding = Building as TreeBuilding;
            totalTime = treeBuilding.userTree.finishTime - treeBuilding.userTree.startTime;
            currentTime = treeBuilding.userTree.finishTime - Helpers.GetCurrentTime();
        }
        else if (Extension != null)
        {
            totalTime = Extension.userExtension.finishTime - Extension.userExtension.startTime;
            currentTime = Extension.userExtension.finishTime - Helpers.GetCurrentTime();
        }
        else
        {
            totalTime = Building.userBuilding.finish_time - Building.userBuilding.start_time;
            currentTime = Building.userBuilding.finish_time - Helpers.GetCurrentTime();
        }

        if (currentTime != _prevSecondLeft)
        {
            _prevSecondLeft = currentTime;

            // At or past the finish the panel hides itself. The cost text below is still written
            // on that pass.
            if (currentTime <= 0)
            {
                Hide(false);
            }
            else
            {
                // The fill is the elapsed fraction of the bar width. With 600 s total and 150 s
                // left, 1 - 150/600 = 0.75 of MaxWidth.
                _progress.SetFillerSize(_progress.FillerInfo.MaxWidth * (1 - (((float)currentTime) / totalTime)));
                _progress.SetText(Helpers.SecondsToHHMMSS(Mathf.RoundToInt(currentTime)));
            }

            _speedUpCost.text = Helpers.GetSpeedUpCost(Mathf.RoundToInt(currentTime)).ToString();
            // Forcing both rebuilds resizes the count label and its button in the same frame, so
            // the button fits a price whose digit count just changed.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_speedUpCost.transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_button.transform as RectTransform);
        }
    }

    public override void Init(Building building)
    {
        base.Init(building);

        // Bed titles use the planted seed's item name, and other buildings use their configured
        // name.
        if (Building is BedBuilding)
        {
            var seedBuilding = Building as BedBuilding;
            _title.text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(seedBuilding.seed.seedId).name);
        }
        else
            _title.text = GameConfiguration.GetTranslation(building.userBuilding.configuration.name);

        // Calling Update directly fills the bar and the price now instead of waiting for the next
        // frame.
        Update();
        UpdateAdsButton();
    }

    public override void Init(Animal animal)
    {
        base.Init(animal);
        _title.text = GameConfiguration.GetTranslation(GameConfiguration.GetAnimal(animal.userAnimal.animal_id).name);
        Update();
        UpdateAdsButton();
    }

    public override void Init(Extension extension)
    {
        base.Init(extension);
        _title.text = LanguageManager.Instance.GetTextValue("extension_title");
        Update();
        UpdateAdsButton();
    }

    /// <summary>
    /// Shows or hides the rewarded-ad button and rebinds its click handler. It runs again after
    /// each reward, so availability and the handler stay current.
    /// </summary>
    public void UpdateAdsButton()
    {
        if (AdsHelpers.HasVideoToPlay(false))
        {
            transform.Find("GreenButtonAd").gameObject.SetActive(true);

            // The label shows the configured reward in whole minutes, rounded down: 900 s gives
            // "-15m" and 90 s gives "-1m".
            var timeReduceInMinutes = Mathf.FloorToInt(Convert.ToInt32(GameConfiguration.GetCustomVariable("time_ad_reward")) / 60f);
            var adsReduceText = transform.Find("GreenButtonAd/Timer/Text").GetComponent<Text>();
            adsReduceText.text = "-" + timeReduceInMinutes + "m";

            // The current targets are copied into locals, so the reward applies to the object
            // shown when the handler was bound, even if the panel is re-initialized before the
            // video ends.
            var building = Building;
            var animal = Animal;
            var extension = Extension;

            // Clearing listeners first keeps repeated calls from stacking handlers that would each
            // apply the reward.
            transform.Find("GreenButtonAd").GetComponent<Button>().onClick.RemoveAllListeners();
            transform.Find("GreenButtonAd").GetComponent<Button>().onClick.AddListener(delegate
            {
                AdsHelpers.PlayVideo(delegate
                {
                    var timeReduction = Convert.ToInt32(GameConfiguration.GetCustomVariable("time_ad_reward"));
                    if (building is BedBuilding)
                    {
                        var seedBuilding = building as BedBuilding;
                        seedBuilding.seed.finishTime -= timeReduction;
                    }
                    else if (animal != null)
                    {
                        // For animals, the reduction goes to every eating animal in the same
                        // building, not only the one shown.
                        var animals = animal.building.animals;
                        foreach (var animalInBuilding in animals)
                        {
                            if (animalInBuilding.userAnimal.isEating)
                                animalInBuilding.userAnimal.finish_time -= timeReduction;
                        }
                    }
                    else if (building is TreeBuilding)
                    {
                        var treeBuilding = building as TreeBuilding;
                        treeBuilding.userTree.finishTime -= timeReduction;
                    }
                    else if (extension != null)
                    {
                        extension.userExtension.finishTime -= timeReduction;
                    }
                    else
                    {
                        building.userBuilding.finish_time -= timeReduction;
                    }
                    // After the finish time changes, Update redraws the panel and UpdateAdsButton
                    // checks again whether another video is available.
                    AdsHelpers.AfterReward();
                    Update();
                    UpdateAdsButton();
                });
            });
        }
        else
        {
            transform.Find("GreenButtonAd").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Charges diamonds for the seconds left. When the purchase succeeds, it sets the object's
    /// finish time to the moment SpeedUp was called.
    /// </summary>
    public void SpeedUp()
    {
        // Captured before the purchase, so the callback writes the time of this call rather than
        // the time the callback runs.
        int currentTime = Helpers.GetCurrentTime();
        float secondsLeft;
        // Label passed to TryToBuy along with the "SpeedUp" category, such as "Bed", "Animal_"
        // plus the animal id, or "Building_" plus the group type.
        var singularName = "";
        if (Building is BedBuilding)
        {
            var bedBuilding = Building as BedBuilding;
            secondsLeft = bedBuilding.seed.finishTime - Helpers.GetCurrentTime();
            singularName = "Bed";
        }
        else if (Animal != null)
        {
            secondsLeft = Animal.userAnimal.finish_time - Helpers.GetCurrentTime();
            singularName = "Animal_" + Animal.userAnimal.animal_id;
        }
        else if (Building is TreeBuilding)
        {
            var treeBuilding = Building as TreeBuilding;
            secondsLeft = treeBuilding.userTree.finishTime - Helpers.GetCurrentTime();
            singularName = "Tree";
        }
        else if (Extension != null)
        {
            secondsLeft = Extension.userExtension.finishTime - Helpers.GetCurrentTime();
            singularName = "Extension";
        }
        else
        {
            secondsLeft = Building.userBuilding.finish_time - Helpers.GetCurrentTime();
            singularName = "Building_" + Building.userBuilding.configuration.group_type;
        }
        var gameState = GameManager.instance.gameState;
        // The cost uses the same GetSpeedUpCost formula as the displayed price, so the charge
        // matches what the button shows for that second.
        var seedCost = new List<ItemWithCount>
                {
                    new ItemWithCount
                    {
                        item_id = ItemConfiguration.ITEM_DIAMONDS,
                        item_count = Helpers.GetSpeedUpCost(Mathf.RoundToInt(secondsLeft))
                    }
                };

        gameState.TryToBuy(seedCost, "SpeedUp", singularName, delegate
        {
            if (Building is BedBuilding)
            {
                var seedBuilding = Building as BedBuilding;
                seedBuilding.seed.finishTime = currentTime;
            }
            else if (Animal != null)
            {
                Animal.userAnimal.finish_time = currentTime;

                if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel"))
                {
                    var bottomPanel = GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<BottomPanel>();
                    bottomPanel.DrawAnimalsItems();
                }
            }
            else if (Building is TreeBuilding)
            {
                var treeBuilding = Building as TreeBuilding;
                treeBuilding.userTree.finishTime = currentTime;
            }
            else if (Extension != null)
            {
                Extension.userExtension.finishTime = currentTime;
            }
            else
            {
                Building.userBuilding.finish_time = currentTime;
            }
            // After an animal finishes, the panel switches to the first animal that the building
            // still reports as eating.
            if (Animal != null && Animal.building.GetEatingAnimals().Count > 0)
            {
                this.Init(Animal.building.GetEatingAnimals()[0]);
            }
            else if (Building != null && Building is BedBuilding)
            {
                // Next bed candidates are the other growing beds with the same seed. When none
                // match, any other growing bed is used.
                var growingSameSeedBeds = GameManager.instance.location.PlacedBuildings.Values.Where(placedBuilding => placedBuilding is BedBuilding && Building != placedBuilding && (placedBuilding as BedBuilding).IsGrowing && (placedBuilding as BedBuilding).seed.seedId == (Building as BedBuilding).seed.seedId).ToList();
                if (growingSameSeedBeds.Count == 0)
                    growingSameSeedBeds = GameManager.instance.location.PlacedBuildings.Values.Where(placedBuilding => placedBuilding is BedBuilding && Building != placedBuilding && (placedBuilding as BedBuilding).IsGrowing).ToList();

                if (growingSameSeedBeds.Count > 0)
                {
                    // Sorting by finish time puts the bed that will be done soonest first. The tie
                    // check then compares only the first two entries.
                    growingSameSeedBeds = growingSameSeedBeds.OrderBy(seedBuilding => (seedBuilding as BedBuilding).seed.finishTime).ToList();
                    Building nearestDoneBed;
                    // On a tie for the earliest finish, the nearest bed by grid distance |dx| +
                    // |dy| wins. From (2,3), a bed at (2,1) with distance 2 beats one at (5,3)
                    // with distance 3. Equal distances keep the earlier bed because the comparison
                    // is strict.
                    if (growingSameSeedBeds.Count > 1 && (growingSameSeedBeds[0] as BedBuilding).seed.finishTime == (growingSameSeedBeds[1] as BedBuilding).seed.finishTime)
                    {
                        var finishingSoonestBeds = growingSameSeedBeds.Where(building => (building as BedBuilding).seed.finishTime == (growingSameSeedBeds[0] as BedBuilding).seed.finishTime).ToList();
                        nearestDoneBed = finishingSoonestBeds[0];
                        // -1 marks that no distance has been recorded yet, so the first candidate
                        // always sets it.
                        var shortestDistance = -1;
                        foreach (var finishingSoonestBed in finishingSoonestBeds)
                        {
                            var distance = Math.Abs(finishingSoonestBed.userBuilding.coords_x - Building.userBuilding.coords_x) +
                                           Math.Abs(finishingSoonestBed.userBuilding.coords_y - Building.userBuilding.coords_y);
                            if (shortestDistance == -1 || distance < shortestDistance)
                            {
                                shortestDistance = distance;
                                nearestDoneBed = finishingSoonestBed;
                            }
                        }
                    }
                    else
                    {
                        nearestDoneBed = growingSameSeedBeds[0];
                    }
                    this.Init(nearestDoneBed);
                }
                else
                {
                    // No other bed is growing, so the panel closes.
                    this.Hide(false);
                }
            }
            else
            {
                this.Hide(false);
            }
            // The tutorial engine runs after every successful speed-up, whichever way the panel
            // went next.
            GameManager.instance.TutorialEngine.Process();
        }, true, false);
    }
}
