/*
 * Runs a production building that keeps a queue of timed crafts in userBuilding.crafts. Awake
 * finds the Spine animation and creates an on-screen indicator with six product slots. Start and
 * Update track whether any craft is still unfinished: they loop the animation while work remains,
 * stop it when all is done, and show a sleep indicator on an idle finalized building. Every frame
 * the indicator is refilled with icons of finished crafts and placed over the building. OnClick
 * lists the recipes for this building's group and opens the craft menu. There a chosen recipe is
 * bought if the queue has room, and StartCraft then appends it to start after the last queued
 * finish.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SmartLocalization;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

public class CraftBuilding : Building
{

    /// <summary>
    /// Number of "Product1" to "Product6" slots in the indicator prefab; only the first six ready
    /// crafts get an icon.
    /// </summary>
    private const int PRODUCT_COUNT = 6;

    private GameObject[] _productObjects = new GameObject[PRODUCT_COUNT];
    private Image[] _productImages = new Image[PRODUCT_COUNT];
    /// <summary>
    /// Rebuilt from userBuilding.crafts by FillReadyCrafts on every indicator update.
    /// </summary>
    private List<UserCraft> _readyCrafts = new List<UserCraft>();
    /// <summary>
    /// Caches icon sprites by recipe id, so GetImage is called once per recipe.
    /// </summary>
    private Dictionary<int, Sprite> _recipeIdSpriteCache = new Dictionary<int, Sprite>();

    /// <summary>
    /// True while at least one craft has a finish_time in the future. After Start, only StartCraft
    /// sets it back to true once Update has cleared it.
    /// </summary>
    private bool _isCrafting;

    private ZzzIndicator _zzzIndicator;
    private GameObject _readyCraftIndicator;
    private SkeletonAnimation _animation;
    private DepthPositioner _depthPositioner;

    private List<UserCraft> _previousReadyCrafts;

    public override void Awake()
    {
        base.Awake();
        // The Building child may sit under ScaleObject or directly under this object; the nested
        // path is tried first.
        Transform found = transform.Find("ScaleObject/Building") ?? transform.Find("Building");
        _animation = found.gameObject.GetComponent<SkeletonAnimation>();
        _depthPositioner = GetComponent<DepthPositioner>();

        if (_readyCraftIndicator == null)
        {
            _readyCraftIndicator = CreateCraftIndicator();
            // The slot lookups need the prefab children named "Product1" to "Product6"; a missing
            // child throws here.
            for (var i = 0; i < PRODUCT_COUNT; i++)
            {
                GameObject productObject = _readyCraftIndicator.transform.Find("Product" + (i + 1)).gameObject;
                _productObjects[i] = productObject;
                _productImages[i] = productObject.GetComponent<Image>();
            }
        }
    }

    public override void Start()
    {
        base.Start();
        // Starts the looping animation on track 0 if any craft is still running when the building
        // appears.
        int timeNow = Helpers.GetCurrentTime();
        for (int i = 0; i < userBuilding.crafts.Count; i++)
        {
            if (userBuilding.crafts[i].finish_time > timeNow)
            {
                _isCrafting = true;
                _animation.state.SetAnimation(0, "animation", true);
                break;
            }
        }
        UpdateReadyCraftIndicator();
    }

    public override void Update()
    {
        base.Update();
        // Rescans only while crafting. When every craft has finished, it clears the tracks and
        // resets the skeleton to its setup pose. An idle building that is finalized shows the
        // sleep indicator instead.
        if (_isCrafting)
        {
            _isCrafting = false;
            int timeNow = Helpers.GetCurrentTime();
            for (int i = 0; i < userBuilding.crafts.Count; i++)
            {
                if (userBuilding.crafts[i].finish_time > timeNow)
                {
                    _isCrafting = true;
                    break;
                }
            }

            if (!_isCrafting)
            {
                _animation.state.ClearTracks();
                _animation.state.SetEmptyAnimations(0);
                _animation.skeleton.SetToSetupPose();
            }
            else
            {
                SetZzzIndicator(false);
            }
        } 
        else if (userBuilding.Finalized)
        {
            SetZzzIndicator(true);
        }
        UpdateReadyCraftIndicator();
    }


    public override void updateBuilding(bool onCreate = false)
    {
        base.updateBuilding(onCreate);
        UpdateReadyCraftIndicator();
    }

    private void UpdateReadyCraftIndicator()
    {
        FillReadyCrafts();
        // The indicator stays hidden while the Craft panel is open for this same building.
        bool isPanelActive = GameManager.instance.GUI.Panels["Craft"].GetComponent<Panel>().Building == this;
        _readyCraftIndicator.SetActive(HasReadyCraft && !isPanelActive);
        UpdateIndicatorPosition();
        UpdateIndicatorContent();
    }

    private void UpdateIndicatorContent()
    {
        // Slots past the number of ready crafts are hidden; ready crafts beyond six are not shown.
        for (int i = 0; i < PRODUCT_COUNT; i++)
        {
            if (i >= _readyCrafts.Count)
            {
                _productObjects[i].SetActive(false);
            }
            else
            {
                _productObjects[i].SetActive(true);
                if (!_recipeIdSpriteCache.ContainsKey(_readyCrafts[i].recipe_id))
                {
                    // The recipe id is used directly as an item id to find the icon name.
                    Sprite sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(_readyCrafts[i].recipe_id).IconName);
                    _recipeIdSpriteCache.Add(_readyCrafts[i].recipe_id, sprite);
                }
                _productImages[i].sprite = _recipeIdSpriteCache[_readyCrafts[i].recipe_id];
            }
        }
    }

    private bool HasReadyCraft
    {
        get { return _readyCrafts.Count > 0; }
    }

    private void UpdateIndicatorPosition()
    {
        // Positioning is skipped while the indicator is hidden.
        if (!_readyCraftIndicator.activeSelf)
        {
            return;
        }

        Vector2 position;
        // Anchors to the tutorial arrow point if present, else to the top corner point, else to
        // the building itself. The world point is converted to a screen point and then to a local
        // point in the GUI rect, using the main camera.
        if (tutorialArrowPosition != null)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
                Camera.main.WorldToScreenPoint(tutorialArrowPosition.transform.parent.TransformPoint(tutorialArrowPosition.transform.localPosition)),
                Camera.main,
                out position
            );
        }
        else if (topCornerPosition != null)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
                Camera.main.WorldToScreenPoint(topCornerPosition.transform.parent.TransformPoint(topCornerPosition.transform.localPosition)),
                Camera.main,
                out position
            );
        }
        else
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform,
                Camera.main.WorldToScreenPoint(transform.parent.TransformPoint(transform.localPosition)),
                Camera.main,
                out position
            );
        }
        _readyCraftIndicator.transform.localPosition = new Vector3(position.x, position.y);
    }

    private GameObject CreateCraftIndicator()
    {
        // Loads the "CraftPanel" prefab from Resources and parents it under timerIndicators while
        // keeping its local layout. Its button forwards to ProcessTouch except on a friend's farm.
        GameObject result = Instantiate(Resources.Load("CraftPanel") as GameObject);
        result.SetActive(true);
        result.transform.SetParent(GameManager.instance.GUI.timerIndicators.transform, false);
        result.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (!GameManager.instance.atFriendsFarm)
                {
                    ProcessTouch(false, string.Empty, 0);
                }
            }
        );
        return result;
    }

    /// <summary>
    /// A craft counts as ready once finish_time is not later than now, and ready crafts keep their
    /// queue order.
    /// </summary>
    private void FillReadyCrafts() {
        int timeNow = Helpers.GetCurrentTime();
        _readyCrafts.Clear();
        foreach (UserCraft craft in userBuilding.crafts)
        {
            if (craft.finish_time <= timeNow)
            {
                _readyCrafts.Add(craft);
            }
        }
    }

    private void SetZzzIndicator(bool isActive) {
        // Created on first use and parented to the building at height sizeY * 0.36 / 2, so sizeY
        // 10 gives 1.8. Its renderer is registered with the DepthPositioner so it sorts with the
        // building.
        if(_zzzIndicator == null) {
            ZzzIndicator original = Resources.Load<ZzzIndicator>("zzz");
            _zzzIndicator = Instantiate<ZzzIndicator>(original);
            _zzzIndicator.transform.parent = gameObject.transform;
            _zzzIndicator.transform.localPosition = new Vector3(0, sizeY * 0.36f / 2);
            _depthPositioner.innerRenderers.Add(_zzzIndicator.GetComponent<MeshRenderer>());
            _depthPositioner.updatePositions();
        }

        if (isActive) {
            _zzzIndicator.ShowIndicator();
        } else {
            _zzzIndicator.HideIndicator();
        }
    }

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        base.OnClick(fromSwype, swypeType, swypeItemId);
        GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.GetProduct, userBuilding.id);
        // Recipes are those linked to this building's group_type, sorted by level. The list keeps
        // every unlocked recipe plus only the first locked one.
        int userLevel = GameManager.instance.gameState.getUserLevel(-1, false);
        List<RecipeConfiguration> panelList = new List<RecipeConfiguration>();
        BuildingConfiguration building = GameConfiguration.GetBuilding(userBuilding.building_id);
        List<int> buildingRecipesIds = GameConfiguration.recipeBuildingConfiguration.list
            .Where(buildingRecipe => buildingRecipe.building_group_type == building.group_type)
            .Select(buildingRecipe => buildingRecipe.recipe_id)
            .ToList();
        List<RecipeConfiguration> recipeConfigurations = GameConfiguration.recipeConfiguration.list
            .Where(
                recipeConfiguration => buildingRecipesIds.Contains(recipeConfiguration.id)
            )
            .OrderBy(recipeConfiguration => recipeConfiguration.user_level)
            .ToList();
        bool hasLocked = false;
        foreach (RecipeConfiguration recipeConfiguration in recipeConfigurations)
        {
            if (recipeConfiguration.user_level > userLevel && hasLocked)
            {
                continue;
            }
            panelList.Add(recipeConfiguration);
            if (recipeConfiguration.user_level > userLevel)
            {
                hasLocked = true;
            }
        }
        panelList = panelList.OrderBy(recipeConfiguration => recipeConfiguration.user_level).ToList();
        PulseThisBuilding();
        GameManager.instance.GUI.ShowCraftMenu(
            this,
            panelList,
            recipeConfigurationObject =>
            {
                // Capacity is the building's specific_1, and finished but uncollected crafts still
                // take up queue slots.
                if (userBuilding.crafts.Count < GameConfiguration.GetBuilding(userBuilding.building_id).specific_1)
                {
                    ClickAnimation();

                    RecipeConfiguration recipeConfiguration = (RecipeConfiguration)recipeConfigurationObject;
                    GameManager.instance.gameState.TryToBuy(
                        GameConfiguration.GetRecipeCost(recipeConfiguration.id),
                        "Craft",
                        recipeConfiguration.id.ToString(),
                        () =>
                        {
                            StartCraft(recipeConfiguration);
                            GameManager.instance.GUI.Panels["Craft"].GetComponent<CraftPanel>().RedrawContents();
                            // Sends an analytics event when this purchase fills the queue exactly
                            // to capacity.
                            if (userBuilding.crafts.Count == GameConfiguration.GetBuilding(userBuilding.building_id).specific_1)
                            {
                                AnalyticsProcessor.TrackFillBuildingQueue(userBuilding.building_id, GameConfiguration.GetBuilding(userBuilding.building_id).specific_1);
                            }
                        }
                    );
                }
                else
                {
                    GameManager.instance.GUI.ShowAnimTextMessage(transform.position, LanguageManager.Instance.GetTextValue("craft_no_space"));
                }
            }
        );
    }

    public void StartCraft(RecipeConfiguration recipe)
    {
        // Crafts run one after another: while crafting, a new one starts at the latest queued
        // finish_time. For example, with now at 100, queued finishes at 160 and 220, and a recipe
        // time of 50, it runs from 220 to 270. If nothing is running, it starts now.
        int buildingStartTime = Helpers.GetCurrentTime();
        if (_isCrafting)
        {
            for (int i = 0; i < userBuilding.crafts.Count; i++)
            {
                buildingStartTime = Mathf.Max(buildingStartTime, userBuilding.crafts[i].finish_time);
            }
        }
        int realRecipeTime = recipe.time;
        // An active subscription shortens the recipe time before the finish time is set.
        if (GameManager.instance.gameState.HasActiveSubscriptions()) {
            realRecipeTime = SubscriptionConfiguration.SpeedUpProduction(realRecipeTime);
        }
        UserCraft userCraft = new UserCraft();
        userCraft.recipe_id = recipe.id;
        userCraft.start_time = buildingStartTime;
        userCraft.finish_time = buildingStartTime + realRecipeTime;
        userBuilding.crafts.Add(userCraft);

        // Marks the building busy and starts the loop so that Update detects when the queue
        // finishes.
        _isCrafting = true;
        _animation.state.SetAnimation(0, "animation", true);
    }
}
