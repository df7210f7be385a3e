/*
 * Runs a garden bed that holds at most one planted seed and shows its growth as one of four
 * sprites: three growing stages and a finished stage. Start and every Update call UpdateState,
 * which works out the stage from the seed's start and finish times and reloads the sprite only
 * when the stage changes. A click on an empty bed opens a seed panel, or plants a swiped seed once
 * it is paid for. A click on a ready bed harvests through a swipe or opens the crops panel, and a
 * click on a growing bed opens the speed-up panel. startGrow registers a new UserSeed in the
 * seedsHolder, getCrop removes it after collection, and updateBuilding reloads the seed from the
 * game state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SmartLocalization;

public class BedBuilding : Building
{
    /// <summary>
    /// Stage codes that key statePostfixes and are stored in _prevState.
    /// </summary>
    private const int STATE_ONE = 1;
    private const int STATE_TWO = 2;
    private const int STATE_THREE = 3;
    private const int STATE_FINISH = 4;

    /// <summary>
    /// Suffix added to the seed's image name, so stage 2 of image "x" loads "x_2".
    /// </summary>
    private Dictionary<int, string> statePostfixes = new Dictionary<int, string>() {{STATE_ONE, "_1"}, {STATE_TWO, "_2"}, {STATE_THREE, "_3"}, {STATE_FINISH, "_4"}};

    public UserSeed seed;
    public SpriteRenderer seedSprite;

    /// <summary>
    /// Holds the last stage drawn and starts at 0, which matches no stage, so the first UpdateState
    /// for a growing or ready seed always sets a sprite.
    /// </summary>
    private int _prevState;

    public override void Start() {
        base.Start();
        UpdateState();
    }

    public override void Update() {
        base.Update();
        UpdateState();
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);
        if (!HasSeed)
        {
            GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.PlantBed, userBuilding.id);
            if (!fromSwype)
            {
                // The panel gets every seed up to the user's level plus only the first locked one,
                // in level order. For example, at user level 3 with seeds at levels 1, 2, 4 and 5,
                // the panel shows 1, 2 and 4.
                int userLevel = GameManager.instance.gameState.getUserLevel(-1, false);
                List<SeedConfiguration> panelList = new List<SeedConfiguration>();
                List<SeedConfiguration> seedConfigurations = GameConfiguration.seedConfiguration.list.OrderBy(seedConfiguration => seedConfiguration.user_level).ToList();
                bool hasLocked = false;
                foreach (SeedConfiguration seedConfiguration in seedConfigurations)
                {
                    if (seedConfiguration.user_level > userLevel && hasLocked)
                    {
                        continue;
                    }
                    panelList.Add(seedConfiguration);
                    if (seedConfiguration.user_level > userLevel)
                    {
                        hasLocked = true;
                    }
                }
                panelList = panelList.OrderBy(seedConfiguration => seedConfiguration.user_level).ToList();          
                PulseThisBuilding();
                GameManager.instance.GUI.ShowBottomPanel(
                    this, 
                    panelList, 
                    seedConfigurationObject =>
                    {
                        // The selection callback only closes the panels and does not plant
                        // anything here.
                        GameManager.instance.GUI.HideAllPanels();
                    }
                );
            }
            else
            {
                // A swipe of any type other than "pl_c_i" on an empty bed plants the seed with id
                // swypeItemId. The bed is charged the seed cost, and the cost icons animate and
                // growth starts only inside the success callback.
                if (swypeType != "pl_c_i") {
                    SeedConfiguration seedConfiguration = GameConfiguration.seedConfiguration.dict[swypeItemId];
                    GameManager.instance.gameState.TryToBuy(
                        GameConfiguration.GetSeedCost(seedConfiguration.id),
                        "Bed",
                        seedConfiguration.id.ToString(),
                        () => {
                            DecreasingIcon.AnimateIcons(
                                GameConfiguration.GetSeedCost(seedConfiguration.id),
                                transform
                            );
                            startGrow(seedConfiguration.id);
                        }
                    );
                    // The put sound sits outside the purchase callback, so it plays right after
                    // the purchase attempt.
                    SoundPlayer.instance.PlayPutSound();
                }
            }
        }
        else if (IsReady)
        {
            GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.GetCrop, userBuilding.id);
            // Harvest happens only through a "pl_c_i" swipe; a plain click opens the panel that
            // offers that swipe type.
            if (fromSwype && swypeType == "pl_c_i") {
                getCrop();
                SoundPlayer.instance.PlayHarvestSound();
            }
            else if (!fromSwype) {
                PulseThisBuilding();
                GameManager.instance.GUI.ShowBottomPanelForCropsAndAnimals(
                    this,
                    "pl_c_i",
                    () => {
                        GameManager.instance.GUI.HideAllPanels();
                    }
                );
            }
        }
        else if (!fromSwype)
        {
            GameManager.instance.GUI.ShowSpeedUpPanel(this);
        }

        // Runs after every click branch, including swipes that matched no branch.
        GameManager.instance.TutorialEngine.Process();
    }

    private void UpdateState()
    {
        if (IsGrowing)
        {
            int state = GetGrowingState();
            if (_prevState != state)
            {
                _prevState = state;
                seedSprite.sprite = GameManager.instance.GetImage(SeedImage + statePostfixes[state]);
                GameManager.instance.TutorialEngine.Process();
            }
        }
        else if (IsReady && _prevState != STATE_FINISH)
        {
            _prevState = STATE_FINISH;
            seedSprite.sprite = GameManager.instance.GetImage(SeedImage + statePostfixes[STATE_FINISH]);
            GameManager.instance.TutorialEngine.Process();
        }
    }

    private string SeedImage
    {
        // Depends on seed being set; UpdateState reaches it only when HasSeed is true.
        get { return GameConfiguration.GetSeed(seed.seedId).getSeedItem().image; }
    }

    private int GetGrowingState()
    {
      // Splits the grow time into thirds. With start 100 and finish 400 the span is 300: at time
      // 150, 50 has elapsed, which is below 100, so stage 1; at 250, 150 falls in [100, 200), so
      // stage 2; at 320 it is stage 3.
      float fullGrowTime = seed.finishTime - seed.startTime;
      float alreadyGrowTime = Helpers.GetCurrentTime() - seed.startTime;

      if (alreadyGrowTime < fullGrowTime/3d)
      {
        return STATE_ONE;
      }
      if (alreadyGrowTime >= fullGrowTime/3d && alreadyGrowTime < fullGrowTime*2f/3d)
      {
        return STATE_TWO;
      }

      return STATE_THREE;
    }

    public bool HasSeed
    {
        // A seed whose id is 0 counts as an empty bed, the same as no seed.
        get { return seed != null && seed.id != 0; }
    }

    public bool IsGrowing
    {
        get { return HasSeed && !seed.IsReady; }
    }

    public bool IsReady
    {
        get { return HasSeed && seed.IsReady; }
    }

    /// <summary>
    /// Does not charge the player; the swipe path calls it only from the TryToBuy success callback.
    /// The new seed gets the building id, its configuration and the current time, and is added to
    /// the shared seedsHolder before it is assigned here.
    /// </summary>
    public void startGrow(int seedId)
    {
        StopPulsingThis();
        SeedConfiguration seed = GameConfiguration.GetSeed(seedId);
        UserSeed userSeed = new UserSeed(userBuilding.id, seed, Helpers.GetCurrentTime());
        GameManager.instance.gameState.seedsHolder.add(userSeed);
        this.seed = userSeed;

        GameManager.instance.gameState.achievementCounter.IncrementAchievement(AchievementIdentifier.SEED_PLANTED, 1);
    }

    public void getCrop()
    {
        // The reward is read before collection; the seed is deleted and cleared only in the
        // success callback, so a failed collect leaves the bed ready.
        List<SeedRewardConfiguration> reward = GameConfiguration.GetSeedReward(seed.seedId);
        GameManager.instance.gameState.TryToCollect(
            reward, 
            "Bed", 
            0, 
            () => {
                StopPulsingThis();
                FlyingIcon.AnimateIcons(
                    reward,
                    transform
                );
        
                GameManager.instance.gameState.seedsHolder.delete(seed);
                seed = null;
                seedSprite.sprite = null;
                // With seed now null, HasSeed is false and UpdateState changes nothing, leaving
                // the sprite empty until a new seed is planted.
                UpdateState();
            }
        );
    }

    public override void updateBuilding(bool onCreate = false)
    {
        base.updateBuilding();
        // Reloads the seed saved for this building id, which may be null for an empty bed.
        seed = GameManager.instance.gameState.getUserSeed(userBuilding.id);
    }
}
