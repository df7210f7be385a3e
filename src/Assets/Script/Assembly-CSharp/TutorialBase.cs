/*
 * Provides the shared helpers that each tutorial class builds on: subclasses override Start and
 * call these helpers to steer the player. The pointer helpers bind the tutorial arrow to a
 * building, GUI element, dungeon element, animal or the truck. Each one records that single target
 * on GameManager.instance.TutorialEngine, clears the other targets and lifts the global block.
 * Query helpers count beds, crafts and items by reading GameManager.instance.gameState together
 * with the buildings actually placed in GameManager.instance.location. Once-only helpers store
 * each step as Name, an underscore and the step id in a remembered set, so repeated calls skip
 * work already done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartLocalization; 
using UnityEngine;

/// <summary>
/// The base holds no state besides Name and works entirely through GameManager.instance; subclasses
/// set Name in their constructors and override Start.
/// </summary>
public class TutorialBase
{
    /// <summary>
    /// Prefix of every remembered step key: Name "Tutorial_01" with step 2 gives the key
    /// "Tutorial_01_2".
    /// </summary>
    public string Name;

    /// <summary>
    /// The default reports the tutorial as finished at once. The overrides shown return false while
    /// a prerequisite or step is pending and true once the goal is met, re-checking game state from
    /// the top on each call.
    /// </summary>
    public virtual bool Start()
    {
        return true;
    }

    /// <summary>
    /// Picks one placed plant bed and aims the arrow at it. With withSeed true it looks for a bed
    /// whose IsReady is true; with withSeed false it looks for a bed with no seed.
    /// </summary>
    public void PointArrowToBed(bool withSeed = true, string seedName = "", bool moveCamera = true)
    {
        List<UserBuilding> beds = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_PLANT);
        Building result = null;
        // These starting values mean the first qualifying bed is taken whenever its x is at least
        // -1 and its y is at most 999.
        int selectedX = -1;
        int selectedY = 999;
        foreach(var bed in beds)
        {
            if(GameManager.instance.location.PlacedBuildings.ContainsKey(bed))
            {
                // The cast expects every placed plant-type building to be a BedBuilding; the count
                // helpers below check with is before casting.
                BedBuilding bedBuilding = (BedBuilding) GameManager.instance.location.PlacedBuildings[bed];
                if ((withSeed && bedBuilding.IsReady) || (!withSeed && !bedBuilding.HasSeed))
                {
                    // A bed replaces the current pick only if it is no further left and no greater
                    // in y, so the result depends on order. Beds met as (2,5), (4,3), (3,1) pick
                    // (2,5), then (4,3), then reject (3,1) because 3 < 4, ending at (4,3).
                    if (bed.coords_x >= selectedX && bed.coords_y <= selectedY)
                    {
                        result = GameManager.instance.location.PlacedBuildings[bed];
                        selectedX = bed.coords_x;
                        selectedY = bed.coords_y;
                    }
                }
            }
        } 

        // When no bed qualifies, only a log line is written and the TutorialEngine targets keep
        // whatever they held before.
        if(result != null)
        {
            GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToBuilding(result, moveCamera);
            GameManager.instance.TutorialEngine.ClickableBuilding = result;
            GameManager.instance.TutorialEngine.ClickableGuiElement = null;
            GameManager.instance.TutorialEngine.ClickableDungeonElement = null;
            GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
        }
        else
        {
            Debug.Log("Arrow is pointing to nothing");
        }
    }
    
     /// <summary>
     /// Binds the arrow to a GUI object path with an optional rotation and makes that path the only
     /// clickable target.
     /// </summary>
     public void PointArrowToGuiElement(string gameObjecName, int rotation = 0)
     {
         GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToGuiElement(gameObjecName, rotation);
         GameManager.instance.TutorialEngine.ClickableGuiElement = gameObjecName;
         GameManager.instance.TutorialEngine.ClickableDungeonElement = null;
         GameManager.instance.TutorialEngine.ClickableBuilding = null;
         GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
     }

     /// <summary>
     /// Same as PointArrowToGuiElement, but the path becomes the dungeon target and the GUI target
     /// is cleared.
     /// </summary>
     public void PointArrowToDungeonElement(string gameObjecName, int rotation = 0)
     {
         GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToDungeonElement(gameObjecName, rotation);
         GameManager.instance.TutorialEngine.ClickableGuiElement = null;
         GameManager.instance.TutorialEngine.ClickableDungeonElement = gameObjecName;
         GameManager.instance.TutorialEngine.ClickableBuilding = null;
         GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
     }

     /// <summary>
     /// Static so tutorials can call it without an instance; it deactivates the arrow object,
     /// clears every clickable target and leaves EverythingIsBlocked false.
     /// </summary>
     public static void RemoveArrow()
     {
          GameManager.instance.GUI.TutorialArrow.SetActive(false);
          GameManager.instance.TutorialEngine.ClickableGuiElement = null;
          GameManager.instance.TutorialEngine.ClickableDungeonElement = null;
          GameManager.instance.TutorialEngine.ClickableBuilding = null;
          GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
     }

    public bool HasItems(Dictionary<int, int> items)
    {
        return GameManager.instance.gameState.HasItems(items, false);
    }

    /// <summary>
    /// Reads the completed list from alwaysMyGameState, the same holder that keeps the remembered
    /// step keys.
    /// </summary>
    public bool HasCompletedTutorial(string tutorialName)
    {
        return GameManager.instance.alwaysMyGameState.CompletedTutorials.Contains(tutorialName);
    }

    public bool HasEmptyBeds()
    {
        return GetEmptyBedsCount() > 0;
    }

    /// <summary>
    /// True when at least one bed is ready (IsReady), not merely seeded.
    /// </summary>
    public bool HasNonEmptyBeds()
    {
        return GetNonEmptyBedsCount() > 0;
    }

    /// <summary>
    /// Plant-type buildings that exist in gameState but aren't placed in location are skipped, and
    /// placed objects that aren't BedBuilding are skipped by the is check.
    /// </summary>
    public int GetEmptyBedsCount()
    {
        int result = 0;
        var beds = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_PLANT);
        foreach (var bed in beds)
        {
            if (GameManager.instance.location.PlacedBuildings.ContainsKey(bed))
            {
                if (GameManager.instance.location.PlacedBuildings[bed] is BedBuilding)
                {
                    BedBuilding bedBuilding = (BedBuilding)GameManager.instance.location.PlacedBuildings[bed];
                    if (!bedBuilding.HasSeed)
                    {
                        result++;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Counts only beds whose IsReady is true, so a seeded bed that isn't ready adds nothing.
    /// </summary>
    public int GetNonEmptyBedsCount()
    {
        int result = 0;
        List<UserBuilding> beds = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_PLANT);
        foreach (var bed in beds)
        {
             if (GameManager.instance.location.PlacedBuildings.ContainsKey(bed))
             {
                if (GameManager.instance.location.PlacedBuildings[bed] is BedBuilding)
                {
                    BedBuilding bedBuilding = (BedBuilding)GameManager.instance.location.PlacedBuildings[bed];
                    if (bedBuilding.IsReady)
                    {
                        result++; 
                    }
                }
            }
        } 
        return result;
    }

    /// <summary>
    /// Both scroll toggles set the TutorialEngine flag and then call
    /// background.ResetScrollVariables; the zoom toggles below only set their flag.
    /// </summary>
    public void DisableManualMapScrool()
    {
        GameManager.instance.TutorialEngine.ManualMapScrollDisabled = true;
        GameManager.instance.background.ResetScrollVariables();
    }

    public void EnableManualMapScrool()
    {
        GameManager.instance.TutorialEngine.ManualMapScrollDisabled = false;
        GameManager.instance.background.ResetScrollVariables();
    }

    public void DisableManualZoom()
    {
        GameManager.instance.TutorialEngine.ManualZoomDisabled = true;
    }

    public void EnableManualZoom()
    {
        GameManager.instance.TutorialEngine.ManualZoomDisabled = false;
    }

    /// <summary>
    /// Does nothing while the dialog panel is open or once the step key is remembered. The key is
    /// added only inside the callback handed to ShowDialogPanel. The step therefore counts as done
    /// when that callback runs, not when the panel appears.
    /// </summary>
    public void ShowDialog(int stepId, int leftHeroId, int rightHeroId, List<KeyValuePair<int, string>> phrases)
    {
        if (!DialogIsClosed()) return;
        if (!GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            GameManager.instance.GUI.ShowDialogPanel(leftHeroId, rightHeroId, phrases, delegate
            {
                GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
            });
        }
    }

    /// <summary>
    /// Same guard and key rules as ShowDialog, but each phrase carries a pair of ints instead of
    /// fixed left and right hero ids.
    /// </summary>
    public void ShowDialogExtended(int stepId, List<KeyValuePair<KeyValuePair<int, int>, string>> phrases)
    {
        if (!DialogIsClosed()) return;
        if (!GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            GameManager.instance.GUI.ShowDialogPanelExtended(phrases, delegate
            {
                GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
            });
        }
    }

    /// <summary>
    /// Relies on the active state of the DialogPanel object alone; an inactive panel counts as
    /// closed.
    /// </summary>
    public bool DialogIsClosed()
    {
        return !GameManager.instance.GUI.DialogPanel.activeSelf;
    }

    /// <summary>
    /// Points at the first building of the sub type that is placed in location and returns. If none
    /// is placed, nothing changes and no log line is written.
    /// </summary>
    public void PointArrowToBuildingBySubType(int subType, bool moveToBuilding = true)
    {
        var buildings = GameManager.instance.gameState.GetBuildingsBySubType(subType);
        foreach (UserBuilding building in buildings)
        {
            if (GameManager.instance.location.PlacedBuildings.ContainsKey(building))
            {
                GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToBuilding(GameManager.instance.location.PlacedBuildings[building], moveToBuilding);
                GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.location.PlacedBuildings[building];
                GameManager.instance.TutorialEngine.ClickableGuiElement = null;
                GameManager.instance.TutorialEngine.ClickableDungeonElement = null;
                GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
                return;
            }
        }
    }

    /// <summary>
    /// The loop doesn't stop at a match. When several placed buildings of the sub type have
    /// animals, the arrow and ClickableBuilding end on the last one, pointing at its first animal.
    /// The three methods below follow the same pattern.
    /// </summary>
    public void PointArrowToAnimal(int animalId, int buildingSubType)
    {
        var buildings = GameManager.instance.gameState.GetBuildingsBySubType(buildingSubType);
        foreach (UserBuilding building in buildings)
        {
            if (GameManager.instance.location.PlacedBuildings.ContainsKey(building))
            {
                if (GameManager.instance.location.PlacedBuildings[building] is AnimalBuilding)
                {
                    AnimalBuilding typedBuilding = (AnimalBuilding)GameManager.instance.location.PlacedBuildings[building];
                    if (typedBuilding.animals.Count > 0)
                    {
                        GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToAnimal(typedBuilding.animals[0]);
                        GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.location.PlacedBuildings[building];
                        GameManager.instance.TutorialEngine.ClickableGuiElement = null;
                        GameManager.instance.TutorialEngine.ClickableDungeonElement = null;
                        GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same scan as PointArrowToAnimal, but it takes the first entry of GetHungryAnimals, which is
    /// called again for the index after the count check.
    /// </summary>
    public void PointArrowToHungryAnimal(int animalId, int buildingSubType)
    {
        var buildings = GameManager.instance.gameState.GetBuildingsBySubType(buildingSubType);
        foreach (UserBuilding building in buildings)
        {
            if (GameManager.instance.location.PlacedBuildings.ContainsKey(building))
            {
                if (GameManager.instance.location.PlacedBuildings[building] is AnimalBuilding)
                {
                    AnimalBuilding typedBuilding = (AnimalBuilding)GameManager.instance.location.PlacedBuildings[building];
                    if (typedBuilding.GetHungryAnimals().Count > 0)
                    {
                        GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToAnimal(typedBuilding.GetHungryAnimals()[0]);
                        GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.location.PlacedBuildings[building];
                        GameManager.instance.TutorialEngine.ClickableGuiElement = null;
                        GameManager.instance.TutorialEngine.ClickableDungeonElement = null;
                        GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same scan, but it targets the first animal returned by GetEatingAnimals.
    /// </summary>
    public void PointArrowToEatingAnimal(int animalId, int buildingSubType)
    {
        var buildings = GameManager.instance.gameState.GetBuildingsBySubType(buildingSubType);
        foreach (UserBuilding building in buildings)
        {
            if (GameManager.instance.location.PlacedBuildings.ContainsKey(building))
            {
                if (GameManager.instance.location.PlacedBuildings[building] is AnimalBuilding)
                {
                    AnimalBuilding typedBuilding = (AnimalBuilding)GameManager.instance.location.PlacedBuildings[building];
                    if (typedBuilding.GetEatingAnimals().Count > 0)
                    {
                        GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToAnimal(typedBuilding.GetEatingAnimals()[0]);
                        GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.location.PlacedBuildings[building];
                        GameManager.instance.TutorialEngine.ClickableGuiElement = null;
                        GameManager.instance.TutorialEngine.ClickableDungeonElement = null;
                        GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same scan, but it targets the first animal returned by GetFatAnimals.
    /// </summary>
    public void PointArrowToFatAnimal(int animalId, int buildingSubType)
    {
        var buildings = GameManager.instance.gameState.GetBuildingsBySubType(buildingSubType);
        foreach (UserBuilding building in buildings)
        {
            if (GameManager.instance.location.PlacedBuildings.ContainsKey(building))
            {
                if (GameManager.instance.location.PlacedBuildings[building] is AnimalBuilding)
                {
                    AnimalBuilding typedBuilding = (AnimalBuilding)GameManager.instance.location.PlacedBuildings[building];
                    if (typedBuilding.GetFatAnimals().Count > 0)
                    {
                        GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToAnimal(typedBuilding.GetFatAnimals()[0]);
                        GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.location.PlacedBuildings[building];
                        GameManager.instance.TutorialEngine.ClickableGuiElement = null;
                        GameManager.instance.TutorialEngine.ClickableDungeonElement = null;
                        GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The truck is passed as the building, and the camera is always asked to move to it.
    /// </summary>
    public void PointArrowToTruck()
    {
        GameManager.instance.GUI.TutorialArrow.GetComponent<TutorialArrow>().BindToBuilding(GameManager.instance.Truck, true);
        GameManager.instance.TutorialEngine.ClickableBuilding = GameManager.instance.Truck;
        GameManager.instance.TutorialEngine.ClickableGuiElement = null;
        GameManager.instance.TutorialEngine.ClickableDungeonElement = null;
        GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
    }

    /// <summary>
    /// Sets only the block flag and leaves the clickable targets as they are; every pointer helper
    /// clears the flag again.
    /// </summary>
    public void BlockEverything()
    {
        GameManager.instance.TutorialEngine.EverythingIsBlocked = true;
    }

    public void UnBlockEverything()
    {
        GameManager.instance.TutorialEngine.EverythingIsBlocked = false;
    }

    /// <summary>
    /// Sums crafts.Count over every building of the sub type in gameState, placed or not; the
    /// result is zero when there are none.
    /// </summary>
    public static int GetCraftsCount(int subType)
    {
        var buildings = GameManager.instance.gameState.GetBuildingsBySubType(subType);
        return buildings.Sum(building => building.crafts.Count);
    }

    /// <summary>
    /// Reads the clock once so every craft is compared against the same instant.
    /// </summary>
    public int GetReadyCraftsCount(int subType)
    {
        int current_time = Helpers.GetCurrentTime();
        var buildings = GameManager.instance.gameState.GetBuildingsBySubType(subType);
        return buildings.Sum(delegate(UserBuilding craftBuilding)
        {
            // A craft counts as ready when finish_time is at or before now. With now 100 and
            // finish times 90, 100 and 120, the sum is 1 + 1 + 0 = 2.
            return craftBuilding.crafts.Sum(craft => (craft.finish_time > current_time) ? 0 : 1);
        });
    }

    /// <summary>
    /// The comix helpers show their panel and record the key in the same call, so unlike ShowDialog
    /// the step counts as done as soon as the comix is shown.
    /// </summary>
    public void ShowComix1(int stepId)
    {
        if (!GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            GameManager.instance.GUI.ShowComix1();
            GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
        }
    }

    public void ShowComix2(int stepId)
    {
        if (!GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            GameManager.instance.GUI.ShowComix2();
            GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
        }
    }

    public void ShowComix3(int stepId)
    {
        if (!GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            GameManager.instance.GUI.ShowComix3();
            GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
        }
    }

    public void ShowComix0(int stepId)
    {
        if (!GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            GameManager.instance.GUI.ShowComix0();
            GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
        }
    }

    /// <summary>
    /// The key is added before showWindow runs, so the step counts as done even if the window is
    /// closed at once; the completion callback is empty.
    /// </summary>
    public void ShowWindowOnce(int stepId, string windowName, object payload = null)
    {
        if (!GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
            GameManager.instance.GUI.showWindow(windowName, payload, delegate { });
        }
    }

    /// <summary>
    /// Same as ShowWindowOnce, but it hands the window to the GUI queue instead of opening it
    /// directly.
    /// </summary>
    public void QueueWindowOnce(int stepId, string windowName, object payload = null)
    {
        if (!GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
            GameManager.instance.GUI.QueueWindow(windowName, payload, delegate { });
        }
    }

    /// <summary>
    /// Returns true if the step is already remembered or if the window is visible right now. In the
    /// second case the step is recorded, so later calls return true even after the window closes.
    /// </summary>
    public bool WindowOpeningRemembered(int stepId, string windowName)
    {
        if (GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            return true;
        }
        else
        {
            if (GameManager.instance.GUI.IsWindowVisible(windowName))
            {
                GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The step is recorded before action is invoked, so an action that throws is not run again on
    /// a later call.
    /// </summary>
    public void MakeActionOnce(int stepId, Action action)
    {
        if (!GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
            action();
        }
    }

    /// <summary>
    /// The step is remembered at scheduling time, before the delay has passed.
    /// </summary>
    public void MakeActionWithDelayOnce(int stepId, int delay, Action action)
    {
        if (!GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Contains(Name + "_" + stepId))
        {
            GameManager.instance.alwaysMyGameState.RememberedTutorialsSteps.Add(Name + "_" + stepId);
            GameManager.instance.MakeActionWithDelay(delay, action);
        }
    }

    /// <summary>
    /// Checks and records the key in TutorialEngine.RememberedTutorialsStepsForSession instead of
    /// alwaysMyGameState, so RememberedTutorialsSteps is left untouched.
    /// </summary>
    public void MakeActionWithDelayOncePerLaunch(int stepId, int delay, Action action)
    {
        if (!GameManager.instance.TutorialEngine.RememberedTutorialsStepsForSession.Contains(Name + "_" + stepId))
        {
            GameManager.instance.TutorialEngine.RememberedTutorialsStepsForSession.Add(Name + "_" + stepId);
            GameManager.instance.MakeActionWithDelay(delay, action);
        }
    } 

    /// <summary>
    /// Parses the level from the text of a label found by path under the GUI transform.
    /// Convert.ToInt32 throws FormatException when the text is not a whole number, and a missing
    /// path makes Find return null.
    /// </summary>
    public int GetCurrentLevelOnGui()
    {
        return Convert.ToInt32(GameManager.instance.GUI.transform
                                                .Find("NormalModeGUI/ExpProgress/Image/Lable_Level")
                                                .GetComponent<UnityEngine.UI.Text>()
                                                .text);
    }

    /// <summary>
    /// Tutorial names that later tutorials check with HasCompletedTutorial before they start.
    /// </summary>
    public const string TUTORIAL_START_COMIX = "Tutorial_00"; 
    public const string TUTORIAL_SUPERFARM_LAND = "Tutorial_02";
    public const string TUTORIAL_ORDER_HOUSE = "Tutorial_07";
    public const string TUTORIAL_DOCK = "Tutorial_17";

}
