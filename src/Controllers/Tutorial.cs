/*
 * Runs a fixed set of tutorial objects and limits what the player may click while one of them is
 * running. Start fills the active list with the tutorials whose names are not yet in the
 * persistent CompletedTutorials list. Each call to Process then polls the active tutorials in
 * order. When a tutorial's Start returns true, Process records it as completed, tracks it, removes
 * it from the list, clears the click locks and saves the game state. The public locker fields are
 * shared state that tutorials set and that CanClick and IsSomethingBlocked read.
 */
using System.Collections.Generic;
using UnityEngine;
using Tutorial;

public class Engine
{
    public bool ManualMapScrollDisabled = false;
    public bool ManualZoomDisabled = false;
    public bool ArrowIsPointing = false;
    public Building ClickableBuilding = null;
    public string ClickableGuiElement = null;
    public string ClickableDungeonElement = null;
    public List<string> RememberedTutorialsStepsForSession = new List<string>();
    public bool EverythingIsBlocked = false;
    public bool TutorialIsPaused = false;
    public bool HasWorkingTutorials = false;

    /// <summary>
    /// Names of the tutorials that Process still polls while the player is at a friend's farm;
    /// every other active tutorial is skipped there.
    /// </summary>
    private List<string> _tutorialsActiveAtFriends = new List<string>()
    {
        "Tutorial_24"
    };

    /// <summary>
    /// The order of this list sets the order in which Start adds tutorials, and so the order in
    /// which Process polls them on each call.
    /// </summary>
    private List<TutorialBase> _tutorials = new List<TutorialBase>
    {
        new Tutorial_00(),
        new Tutorial_01(),
        new Tutorial_02(),
        new Tutorial_03(),
        new Tutorial_04(),
        new Tutorial_05(),
        new Tutorial_06(),
        new Tutorial_07(),
        new Tutorial_08(),
        new Tutorial_09(),
        new Tutorial_10(),
        new Tutorial_11(),
        new Tutorial_12(),
        new Tutorial_13(),
        new Tutorial_14(),
        new Tutorial_15(),
        new Tutorial_16(),
        new Tutorial_17(),
        new Tutorial_18(),
        new Tutorial_19(),
        new Tutorial_20(),
        new Tutorial_21(),
        new Tutorial_22(),
        new Tutorial_23(),
        new Tutorial_24(),
        new Tutorial_25(),
        new Tutorial_26(),
        new Tutorial_27(),
        new Tutorial_28(),
        new Tutorial_29(),
        new Tutorial_30(),
        new Tutorial.Tutorial_31(),
        new Tutorial_LeadToDungeonAfterEvent()
    };

    private List<TutorialBase> _activeTutorials = new List<TutorialBase>();

    public void Start()
    {
        // A second call while tutorials remain would add duplicates, so it returns early; on an
        // empty list it rescans, and that adds only the names still missing from
        // CompletedTutorials.
        if (_activeTutorials.Count > 0)
        {
            return;
        }

        foreach (TutorialBase tutorial in _tutorials)
        {
            if (!GameManager.instance.alwaysMyGameState.CompletedTutorials.Contains(tutorial.Name))
            {
                _activeTutorials.Add(tutorial);
            }
        }
    }

    public void Process()
    {
       
        if (TutorialIsPaused)
        {
            return;
        }
        
        if (!GameManager.instance.GUI.IsReady)
        {
            return;
        }
        
        bool finishedAny = false;

        for (int i = 0; i < _activeTutorials.Count; i++)
        {
            // For example, with Tutorial_24 and Tutorial_25 both active at a friend's farm, only
            // Tutorial_24 is polled.
            if (GameManager.instance.atFriendsFarm && !_tutorialsActiveAtFriends.Contains(_activeTutorials[i].Name))
            {
                continue;
            }

            TutorialBase tutorial = _activeTutorials[i];
            // The Contains check skips a tutorial that is no longer in the list after its Start
            // ran, such as one already passed to FinishTutorial, so it is not recorded or tracked
            // a second time.
            if (tutorial.Start() && _activeTutorials.Contains(tutorial))
            {
                finishedAny = true;
                HasWorkingTutorials = false;
                Debug.Log("Finish tutorial: " + tutorial.Name);

                GameManager.instance.alwaysMyGameState.CompletedTutorials.Add(tutorial.Name);
                
                AnalyticsProcessor.TrackTutorialCompletion(tutorial.Name);
               
                _activeTutorials.Remove(tutorial);
                // Clears the locks the finished tutorial left behind, so the next tutorial starts
                // with unrestricted input.
                ResetLockerVariables();
                // Remove shifts the later items down by one, so i is stepped back to revisit the
                // slot; removing index 2 of 5 moves the old index 3 into index 2.
                i -= 1;
                GameManager.instance.gameState.saveGameState();
            }
        }

        
        // The rate window is checked at most once per Process call, however many tutorials
        // finished in it.
        if (finishedAny)
        {
            RateMeWindow.CheckRateMeWindow();
        }
    }

    /// <summary>
    /// Clears every restriction that CanClick and IsSomethingBlocked read; ArrowIsPointing and
    /// TutorialIsPaused are left as they are.
    /// </summary>
    public void ResetLockerVariables()
    {
        ManualMapScrollDisabled = false;
        ManualZoomDisabled = false;
        ClickableBuilding = null;
        ClickableGuiElement = null;
        ClickableDungeonElement = null;
        EverythingIsBlocked = false;
    }

    /// <summary>
    /// Checks in this order: a pause allows everything, EverythingIsBlocked denies everything, then
    /// the first non-null of ClickableBuilding, ClickableGuiElement and ClickableDungeonElement
    /// decides alone. Only when none is set does it return true. The pause flag is read through the
    /// engine held by GameManager.
    /// </summary>
    public bool CanClick(GameObject gameObject)
    {
        if (GameManager.instance.TutorialEngine.TutorialIsPaused)
        {
            return true;
        }
        
        if (EverythingIsBlocked)
        {
            return false;
        }

        if (ClickableBuilding != null)
        {
            if (gameObject == null)
            {
                return false;
            }

            Building building = gameObject.GetComponent<Building>();
            if (building != null)
            {
                // A bed counts as the target bed when both are empty or both hold the same seedId.
                // For example, a target bed with seed 5 accepts any other bed with seed 5, but not
                // one with seed 7 or one with no seed.
                if (ClickableBuilding.userBuilding != null
                    && building.userBuilding != null
                    && ClickableBuilding.userBuilding.configuration != null
                    && building.userBuilding.configuration != null
                    && ClickableBuilding.userBuilding.configuration.type == (int) Building.Type.BED
                    && building.userBuilding.configuration.type == (int) Building.Type.BED)
                {
                    BedBuilding b1 = ClickableBuilding as BedBuilding;
                    BedBuilding b2 = building as BedBuilding;
                    if (b1 != null && b2 != null)
                    {
                        if (b1.seed == null && b2.seed == null || b1.seed != null && b2.seed != null && b1.seed.seedId == b2.seed.seedId)
                        {
                            return true;
                        }
                    }
                }

                // Any other building must be the exact same object as ClickableBuilding.
                return building == ClickableBuilding;
            }

            // An object with no Building component is rejected while a building is the target.
            return false;
        }

        if (ClickableGuiElement != null)
        {
            // The element is a path below the GUI transform, found again on every call; if the
            // path does not resolve, nothing is clickable.
            Transform go = GameManager.instance.GUI.transform.Find(ClickableGuiElement);
            if (go != null && gameObject == go.gameObject)
            {
                return true;
            }

            return false;
        }

        if (ClickableDungeonElement != null)
        {
            Transform go = GameManager.instance.dungeon.transform.Find(ClickableDungeonElement);
            if (go != null && gameObject == go.gameObject)
            {
                return true;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Unlike CanClick, this ignores TutorialIsPaused and reports only whether any lock is set.
    /// </summary>
    public bool IsSomethingBlocked()
    {
        return (EverythingIsBlocked || ClickableBuilding != null || ClickableGuiElement != null || ClickableDungeonElement != null);
    }

    /// <summary>
    /// Acts only while the tutorial is still active, so a repeat call does nothing. Unlike Process,
    /// it neither resets the locks nor saves.
    /// </summary>
    public void FinishTutorial(TutorialBase tutorial)
    {
        if (_activeTutorials.Contains(tutorial))
        {
            _activeTutorials.Remove(tutorial);
            
            GameManager.instance.alwaysMyGameState.CompletedTutorials.Add(tutorial.Name);
            AnalyticsProcessor.TrackTutorialCompletion(tutorial.Name);
        }
    }

    /// <summary>
    /// Marks every remaining tutorial as completed without tracking analytics, then clears the
    /// locks and hides the arrow, the panels and the tutorial popup. It does not save the game
    /// state.
    /// </summary>
    public void FinishAllTutorials()
    {
        foreach (var tutorial in _activeTutorials)
        {
            GameManager.instance.alwaysMyGameState.CompletedTutorials.Add(tutorial.Name);
        }

        _activeTutorials.Clear();
        ResetLockerVariables();
        GameManager.instance.GUI.TutorialArrow.SetActive(false);
        GameManager.instance.GUI.HideAllPanels();
        GameManager.instance.GUI.HideTutorialPopup();
    }

    /// <summary>
    /// Matches the name against the completed tutorial names.
    /// </summary>
    public bool IsQuestCompleted(string questName)
    {
        return GameManager.instance.alwaysMyGameState.CompletedTutorials.Contains(questName);
    }
}
