/*
 * Drives the shop window's tabbed building catalogue. Awake finds the templates and the five tab
 * buttons. Init or a tab switch rebuilds the panel list through RedrawBuildings, which clones a
 * template per building sub type and fills in price, stock and lock state. A scroll position is
 * stored per tab: it is saved on tab switch and on close, and restored on open, while opening, and
 * after a switch. Panels marked as new are tracked in two parallel lists, and CheckItemsPositions
 * removes their group types from the unwatched set once they are fully visible in the scroll view,
 * then refreshes the tab indicators.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

//================================================================================
//
//  Description: The Shop window
//
//================================================================================
public class ShopWindow : Window {
    /// <summary>
    /// Besides naming tabs, these values are 1-based indexes: the code subtracts one to reach _tabs
    /// and _rememberedScrollPositions, and GetBuildingsSubTypeList compares against them to pick
    /// building types.
    /// </summary>
    public const
        int TabIndexYard = 1; // These numbers shout match the order the tabs appear in the UI
    public const int TabIndexFactories = 2;
    public const int TabIndexTrees = 3;
    public const int TabIndexSpecial = 4;
    public const int TabIndexDecorations = 5;

    /// <summary>
    /// Filled in Awake in the order ShopTab1..ShopTab5, so element i-1 belongs to tab i.
    /// </summary>
    List<Button> _tabs = new List<Button>();
    /// <summary>
    /// -1 means no tab chosen yet; Init replaces it with the yard tab before anything indexes the
    /// scroll list with it.
    /// </summary>
    private int _currentlySelectedTab = -1;
    /// <summary>
    /// Both sprites are captured from the scene in Awake: the selected look from tab 1 and the
    /// deselected look from tab 2.
    /// </summary>
    private Sprite _selectedTabSprite = null;
    private Sprite _deselectedTabSprite = null;

    /// <summary>
    /// One horizontal normalized position per tab, all starting at 0, so each tab reopens where the
    /// user left it.
    /// </summary>
    private List<float> _rememberedScrollPositions = new List<float>();

    private GameObject _coinsCounter = null;
    private GameObject _crystalsCounter = null;

    private GameObject _scrollView = null;
    private GameObject _itemsContainer = null;
    private GameObject _itemsContainerScrollBar = null;
    /// <summary>
    /// The four templates are disabled children of the content object; each panel is an active
    /// clone of one of them.
    /// </summary>
    private GameObject _exampleItemYes = null;
    private GameObject _exampleItemNo = null;
    private GameObject _exampleItemLevelLocked = null;
    private GameObject _exampleItemGlobalLocked = null;

    /// <summary>
    /// These two lists are parallel: index i of each describes the same panel, and they must be
    /// added to and removed from together.
    /// </summary>
    private List<GameObject> _newItemsToCheck = new List<GameObject>();
    private List<int> _newItemsGroupTypes = new List<int>();

    //------------------------------------------------------------------------------------------------------
    //  Called when the object wakes up
    //------------------------------------------------------------------------------------------------------
    void Awake()
    {
        this._coinsCounter = this.transform.Find("MoneyCounters/CoinsCounter/Text").gameObject;
        this._crystalsCounter = this.transform.Find("MoneyCounters/CrystalsCounter/Text").gameObject;

        this._scrollView = this.transform.Find("ScrollView").gameObject;
        this._itemsContainer = this.transform.Find("ScrollView/Viewport/Content").gameObject;
        this._itemsContainerScrollBar = this.transform.Find("ScrollView/ScrollbarHorizontal").gameObject;
        // Horizontal scrolling and inertia stay off until WindowOpened turns them on, and
        // closeWindow turns them off again.
        this._scrollView.GetComponent<ScrollRect>().horizontal = false;
        this._scrollView.GetComponent<ScrollRect>().inertia = false;
        this._exampleItemYes = this.transform.Find("ScrollView/Viewport/Content/ItemPanelNormal").gameObject;
        this._exampleItemYes.SetActive(false);
        this._exampleItemNo = this.transform.Find("ScrollView/Viewport/Content/ItemPanelNormalNoMoney").gameObject;
        this._exampleItemNo.SetActive(false);
        this._exampleItemLevelLocked = this.transform.Find("ScrollView/Viewport/Content/ItemPanelRestricted").gameObject;
        this._exampleItemLevelLocked.SetActive(false);
        this._exampleItemGlobalLocked = this.transform.Find("ScrollView/Viewport/Content/ItemPanelLocked").gameObject;
        this._exampleItemGlobalLocked.SetActive(false);

        // Every scroll movement rechecks which new panels have become fully visible.
        this._scrollView.GetComponent<ScrollRect>().onValueChanged.AddListener(CheckItemsPositions);

        //setup tabs
        for(int i = 1; i < 6; i++)
        {
            Button _tab = this.transform.Find("ShopTab" + i).GetComponent<Button>();
            this._tabs.Add(_tab);
            // Assumes the scene shows tab 1 as selected and tab 2 as deselected at start, because
            // those are the sprites reused for every tab.
            if (i == 1) {
                this._selectedTabSprite = _tab.image.sprite;
            } else if (i == 2) {
                this._deselectedTabSprite = _tab.image.sprite;
            }
            // A per-iteration copy, so each lambda captures its own tab number instead of the
            // shared loop counter.
            int tabIndex = i;
            _tab.onClick.AddListener(() => {
                this.SwitchTab(tabIndex);
                GameManager.instance.TutorialEngine.Process();
            });
            // One slot per tab, so the list ends up with five entries.
            this._rememberedScrollPositions.Add(0.0f);
        }
    }

    private void Update()
    {
        // While the open animation runs, the scroll position is pinned to the current tab's
        // remembered value every frame, so layout changes cannot shift it.
        if (this.IsOpening) {
            this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = this._rememberedScrollPositions[this._currentlySelectedTab - 1];
        }
    }

    //------------------------------------------------------------------------------------------------------
    //  Initializes the window with a given payload
    //------------------------------------------------------------------------------------------------------
    public override void Init(object payload, System.Action callback) {
        base.Init(payload, callback);

        GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.BuildBed, 0);

        // On the first opening, the yard tab is selected.
        if (this._currentlySelectedTab == -1) {
            this._currentlySelectedTab = ShopWindow.TabIndexYard;
        }

        // An int payload selects a tab. SwitchTab already calls RedrawBuildings, so the else
        // branch redraws only when no switch happens.
        if (payload is int && (int)payload != this._currentlySelectedTab) {
            this.SwitchTab((int)payload);
        }
        else {
            this.RedrawBuildings();
        }
        this.RedrawTabIndicators();

        this._coinsCounter.GetComponent<Text>().text = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_MONEY, false).ToString();
        this._crystalsCounter.GetComponent<Text>().text = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_DIAMONDS, false).ToString();

        // Rebuilt from the text outward to the shared parent, so the counters resize right away to
        // fit the new amounts.
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._coinsCounter.transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._crystalsCounter.transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._coinsCounter.transform.parent as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._crystalsCounter.transform.parent as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._crystalsCounter.transform.parent.parent as RectTransform);
    }

    /// <summary>
    /// The scroll view's screen rectangle is built from its world corners, which Unity returns in
    /// the order bottom-left, top-left, top-right, bottom-right. Corner 0 gives the origin, the
    /// distance from corner 1 to 2 gives the width, and the distance from 0 to 1 gives the height.
    /// The newPosition argument is not read.
    /// </summary>
    private void CheckItemsPositions(Vector2 newPosition) {
        // Get scroll view boundaries
        Vector3[] corners = new Vector3[4];
        this._scrollView.GetComponent<RectTransform>().GetWorldCorners(corners);
        var boundingBox = new Rect(Camera.main.WorldToScreenPoint(corners[0]).x,
            Camera.main.WorldToScreenPoint(corners[0]).y,
            Vector2.Distance(Camera.main.WorldToScreenPoint(corners[1]), Camera.main.WorldToScreenPoint(corners[2])),
            Vector2.Distance(Camera.main.WorldToScreenPoint(corners[0]), Camera.main.WorldToScreenPoint(corners[1])));

        bool needToRedrawIndicator = false;

        for(int i = 0; i < this._newItemsToCheck.Count; i++) {
            GameObject newItem = this._newItemsToCheck[i];
            Vector3[] boundaryCorners = new Vector3[4];
            newItem.GetComponent<RectTransform>().GetWorldCorners(boundaryCorners);
            // Counts how many of the panel's four corners, projected to screen space, lie inside
            // the scroll view rectangle.
            int insideCornersCount = boundaryCorners.Select(t => Camera.main.WorldToScreenPoint(t)).Count(tempScreenSpaceCorner => boundingBox.Contains(tempScreenSpaceCorner));

            // A panel counts as seen only when all four corners are inside. Entries whose group
            // type is 1 are never removed here, so they stay in the lists and in the unwatched
            // set.
            if (insideCornersCount == 4 && this._newItemsGroupTypes[i] != 1) {
                GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Remove(this._newItemsGroupTypes[i]);
                this._newItemsToCheck.RemoveAt(i);
                this._newItemsGroupTypes.RemoveAt(i);
                // Both lists have just lost index i, so stepping back keeps the next entry from
                // being skipped.
                i--;
                needToRedrawIndicator = true;
            }
        }

        // Tab badges are redrawn once after the loop, and only if something changed.
        if (needToRedrawIndicator) {
            this.RedrawTabIndicators();
        }
    }

    /// <summary>
    /// For each of the five tabs, counts the entries of UnwatchedBuildingGroupTypes whose value
    /// appears in that tab's sub type list. A count above zero shows the tab's Indicator with the
    /// NEW state and that number; zero hides it.
    /// </summary>
    private void RedrawTabIndicators() {
        for(int i = 1; i < 6; i++) {
            List<int> selectedSubTypes = this.GetBuildingsSubTypeList(i);
            int unwacthedBuildings = GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Count(subType => selectedSubTypes.Contains(subType));
            if (unwacthedBuildings > 0) {
                this._tabs[i - 1].transform.Find("Indicator").GetComponent<ButtonIndicator>().setState(0, ButtonIndicator.IndicatorState.NEW, unwacthedBuildings);
                this._tabs[i - 1].transform.Find("Indicator").gameObject.SetActive(true);
            } else {
                this._tabs[i - 1].transform.Find("Indicator").gameObject.SetActive(false);
            }
        }
    }

    //------------------------------------------------------------------------------------------------------
    //  Redraws the existing buildings
    //------------------------------------------------------------------------------------------------------
    private void RedrawBuildings()
    {
        // Fresh lists, because the panels from the previous tab are about to be replaced.
        this._newItemsToCheck = new List<GameObject>();
        this._newItemsGroupTypes = new List<int>();

        Helpers.RemoveAllInactiveChildren(this._itemsContainer);

        // With no argument, the list is built for the currently selected tab.
        List<int> subTypes = this.GetBuildingsSubTypeList();

        foreach (int subType in subTypes) {
            List<UserBuilding> ownedBuildings = GameManager.instance.gameState.GetBuildingsBySubType(subType);

            // Collects the group types the player already owns in this sub type, so the shop can
            // offer the first one not yet built.
            List<int> builtGroupTypes = new List<int>();
            ownedBuildings.ForEach((userBuilding) => {
                builtGroupTypes.Add(GameConfiguration.GetBuilding(userBuilding.building_id).group_type);
            });

            // If every group type of the sub type is already built, the lookup runs again with
            // nothing excluded, and the first available building of the sub type is shown.
            BuildingConfiguration building = BuildingConfiguration.GetFirstAvailableBuildingBySubTypeExcludingList(subType, builtGroupTypes) ?? BuildingConfiguration.GetFirstAvailableBuildingBySubTypeExcludingList(subType, new List<int>());

            int currentBuildingCount = ownedBuildings.Count;
            int maxBuildingCountFound = building.MaxBuildingCountByLevel;
            int maxBuildingCountEver = building.MaxBuildingCountTotal;


            bool isBuildingAvailable = building.IsAvaliable;
            bool isDecoration = BuildingConfiguration.IsDecoration(building.type);

            // In tutorial mode, the buyable panel is shown even for buildings that are not
            // available.
            if ((isBuildingAvailable || GameManager.instance.GUI.currentGameMode == GameManager.GUIMode.Tutorial)) {
                List<BuildingCostConfiguration> buildingPriceTable = GameConfiguration.GetBuildingCost(building.id);
                int inStorageCount = GameManager.instance.gameState.GetBuildingStorageCount(building.group_type);

                bool hasMoneyForBuilding = GameManager.instance.gameState.HasItems(buildingPriceTable, false);

                GameObject buildingPanel;

                // A stored copy makes the building placeable without money, so it gets the normal
                // template just like an affordable one.
                if (hasMoneyForBuilding || inStorageCount > 0) {
                    buildingPanel =
                        Instantiate(this._exampleItemYes, this._itemsContainer.transform);
                }
                else {
                    buildingPanel =
                        Instantiate(this._exampleItemNo, this._itemsContainer.transform);
                }

                // Panels are named after the building's image; the new-label check below and the
                // click handler identify a building by its configuration object, not by this name.
                buildingPanel.name = building.image;
                buildingPanel.SetActive(true);

                buildingPanel.transform.Find("BuildingName").GetComponent<Text>().text = GameConfiguration.GetTranslation(building.name);
                buildingPanel.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.GetImage(building.IconName);

                // A panel whose group type is still unwatched gets the new label and is registered
                // for CheckItemsPositions.
                if (GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Contains(building.group_type)) {
                    buildingPanel.transform.Find("Image/LableNew").gameObject.SetActive(true);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(buildingPanel.transform.Find("Image/LableNew/Text") as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(buildingPanel.transform.Find("Image/LableNew") as RectTransform);
                    this._newItemsToCheck.Add(buildingPanel);
                    this._newItemsGroupTypes.Add(building.group_type);
                }

                Text priceText = buildingPanel.transform.Find("PricePanel/Price").GetComponent<Text>();
                Image priceIcon = buildingPanel.transform.Find("PricePanel/Icon").GetComponent<Image>();

                // The price text is chosen in this order: the stored count wins, then the first
                // cost entry if its amount is nonzero, otherwise the free label. Only the first
                // cost entry is ever displayed.
                if (inStorageCount > 0) {
                    Text storedLabel = buildingPanel.transform.Find("PricePanel/Stored").GetComponent<Text>();
                    priceText.gameObject.SetActive(false);
                    priceIcon.gameObject.SetActive(false);
                    storedLabel.gameObject.SetActive(true);
                    storedLabel.text = LanguageManager.Instance.GetTextValue("stored_colon") + inStorageCount;
                }
                else if (buildingPriceTable.Count > 0 && buildingPriceTable[0].item_count != 0) {
                    priceText.gameObject.SetActive(true);
                    priceIcon.gameObject.SetActive(true);
                    priceText.text = buildingPriceTable[0].item_count.ToString();
                    priceIcon.sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(buildingPriceTable[0].item_id).IconName);
                }
                else {
                    Text priceTextFree = buildingPanel.transform.Find("PricePanel/TextFree").GetComponent<Text>();
                    priceText.gameObject.SetActive(false);
                    priceIcon.gameObject.SetActive(false);
                    priceTextFree.gameObject.SetActive(true);
                }

                // The count badge appears only for non-decorations whose per-level limit is above
                // one. For example, owning 2 with a level limit of 3 shows "2/3".
                if (!isDecoration && maxBuildingCountFound > 1) {
                    buildingPanel.transform.Find("Image/BuildingCount").gameObject.SetActive(true);
                    buildingPanel.transform.Find("Image/BuildingCount").GetComponent<Text>().text = currentBuildingCount + "/" + maxBuildingCountFound;
                }
                else {
                    buildingPanel.transform.Find("Image/BuildingCount").gameObject.SetActive(false);
                }

                // Rebuilt inner first, so the price panel sizes itself around the new price text.
                LayoutRebuilder.ForceRebuildLayoutImmediate(buildingPanel.transform.Find("PricePanel/Price") as RectTransform);
                LayoutRebuilder.ForceRebuildLayoutImmediate(buildingPanel.transform.Find("PricePanel") as RectTransform);

                buildingPanel.GetComponent<Button>().onClick.AddListener(delegate {
                    GameManager.instance.GUI.HideTutorialPopup();

                    // Clicks that arrive while the window is closing are dropped, so a building
                    // cannot be bought or placed twice.
                    if (IsClosing) {
                        return;
                    }
                    // Shared by both paths: closes the window without the CanBeClosed check, hides
                    // panels, switches to construction mode, then places the stored copy or starts
                    // a new building. inStorageCount is the value captured when the panel was
                    // drawn.
                    System.Action placeBuilding = () => {
                        this.closeWindow(true);
                        GameManager.instance.GUI.HideAllPanels();
                        GameManager.instance.GUI.setMode(GameManager.GUIMode.Construction, true);

                        if (inStorageCount > 0) {
                            GameManager.instance.PlaceFromStorage(building);
                        }
                        else {
                            GameManager.instance.CreateNewBuilding(building);
                        }

                        GameManager.instance.TutorialEngine.Process();
                    };



                    // A stored copy skips the purchase entirely; otherwise placement runs only
                    // inside TryToBuy's callback.
                    if (inStorageCount > 0) {
                        placeBuilding();
                    }
                    else {
                        GameManager.instance.gameState.TryToBuy(buildingPriceTable, "Building", building.id.ToString(), () => {
                            placeBuilding();

                            // Decoration purchases add the money part of the price to the
                            // decoration achievement; a price with no money entry adds nothing.
                            ItemWithCount item = Helpers.GetItemWithCount(buildingPriceTable, ItemConfiguration.ITEM_MONEY);
                            if (BuildingConfiguration.IsDecoration(building.type) && item != null) {
                                GameManager.instance.gameState.achievementCounter.IncrementAchievement((int)AchievementCounter.AchievementType.decoration, item.item_count);
                            }
                        }, false
                        );
                    }
                });
            }
            else {
                // Locked buildings use the restricted template, which has no click handler.
                GameObject buildingPanel = Instantiate(this._exampleItemLevelLocked, this._itemsContainer.transform);
                buildingPanel.name = building.image;
                buildingPanel.SetActive(true);

                buildingPanel.transform.Find("BuildingName").GetComponent<Text>().text = GameConfiguration.GetTranslation(building.name);
                buildingPanel.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.GetImage(building.IconName);

                if (GameManager.instance.gameState.UnwatchedBuildingGroupTypes.Contains(building.group_type)) {
                    buildingPanel.transform.Find("Image/LableNew").gameObject.SetActive(true);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(buildingPanel.transform.Find("Image/LableNew/Text") as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(buildingPanel.transform.Find("Image/LableNew") as RectTransform);
                    this._newItemsToCheck.Add(buildingPanel);
                    this._newItemsGroupTypes.Add(building.group_type);
                }

                // The "available at" text appears when nothing of this sub type is owned, or when
                // fewer than the total limit are owned and the total limit differs from the
                // current level's limit. For example, with a level limit of 2 and a total of 5,
                // owning 2 shows the unlock level, while owning 5 falls to the already-built text.
                if (currentBuildingCount == 0 || // if there are no buildings ever
                    (currentBuildingCount < maxBuildingCountEver && maxBuildingCountEver != maxBuildingCountFound)) { // if the building count of this level is reached but there are some avaliable from previous levels
                    if (building.type != BuildingConfiguration.BUILDING_TYPE_PLANT) {
                        buildingPanel.transform.Find("Restriction").GetComponent<Text>().text = string.Format( LanguageManager.Instance.GetTextValue("shop_available_at"), building.user_level);
                    }
                    else {
                        // Plants are unlocked by bed capacity, so the shown level is the first
                        // one, by ascending id, above the current level whose max_beds is larger.
                        // If no such level exists, the restriction text is left as the template
                        // had it.
                        List<LevelConfiguration> sortedLevelList = GameConfiguration.levels.list.OrderBy(level => level.id).ToList();
                        LevelConfiguration currentlyAvaliableHouses = LevelConfiguration.getCurrentLevelConfiguration();
                        foreach (LevelConfiguration nextLevel in sortedLevelList) {
                            if (nextLevel.id > currentlyAvaliableHouses.id && nextLevel.max_beds > currentlyAvaliableHouses.max_beds) {
                                buildingPanel.transform.Find("Restriction").GetComponent<Text>().text = string.Format(LanguageManager.Instance.GetTextValue("shop_available_at"), nextLevel.id);
                                break;
                            }
                        }
                    }


                    // The badge shows progress against the current level's limit and is hidden
                    // when nothing is owned.
                    if (currentBuildingCount > 0) {
                        buildingPanel.transform.Find("Image/BuildingCount").gameObject.SetActive(true);
                        buildingPanel.transform.Find("Image/BuildingCount").GetComponent<Text>().text = currentBuildingCount + "/" + maxBuildingCountFound;
                    }
                }
                else { // building can no longer be bought
                    buildingPanel.transform.Find("Restriction").GetComponent<Text>().text = building.type == BuildingConfiguration.BUILDING_TYPE_TREE ? LanguageManager.Instance.GetTextValue("shop_already_built_tree") : LanguageManager.Instance.GetTextValue("shop_already_built");
                }
            }
        }

        // Runs the visibility check once right away, so panels already fully visible are marked
        // seen without waiting for a scroll.
        this.CheckItemsPositions(Vector2.zero);
    }

    public override void WindowOpened() {
        base.WindowOpened();
        // The scrollbar is attached only while the window is open and detached in closeWindow.
        this._scrollView.GetComponent<ScrollRect>().horizontalScrollbar = this._itemsContainerScrollBar.GetComponent<Scrollbar>();
        this._scrollView.GetComponent<ScrollRect>().horizontal = true;
        this._scrollView.GetComponent<ScrollRect>().inertia = true;
        this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = this._rememberedScrollPositions[this._currentlySelectedTab - 1];
    }

    public override void closeWindow(bool immediately = false) {
        // A normal close is refused while CanBeClosed is false; an immediate close, as used after
        // picking a building, skips that check.
        if (!immediately && !this.CanBeClosed) {
            return;
        }
        // Saves the current tab's position before scrolling is disabled, so the next WindowOpened
        // restores it.
        this._rememberedScrollPositions[this._currentlySelectedTab - 1] = this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition;
        this._scrollView.GetComponent<ScrollRect>().horizontalScrollbar = null;
        this._scrollView.GetComponent<ScrollRect>().horizontal = false;
        this._scrollView.GetComponent<ScrollRect>().inertia = false;
        // Stops any remaining inertia so the content is not still moving when the window is shown
        // again.
        this._scrollView.GetComponent<ScrollRect>().StopMovement();
        GameManager.instance.GUI.HideTutorialPopup();
        base.closeWindow(immediately);
    }

    void SwitchTab(int tabIndex) {
        // Selecting the tab that is already active does nothing and keeps the current panels.
        if (this._currentlySelectedTab == tabIndex) {
            return;
        }

        // Saves the outgoing tab's position before the tab index changes.
        this._rememberedScrollPositions[this._currentlySelectedTab - 1] = this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition;

        // Only two tabs are restyled: the new one is brightened and shows its text, the previous
        // one is dimmed to alpha 0.68 and hides its text. The rest are left as they are.
        int i = 1;
        foreach (Button tab in this._tabs) {
            if (i == tabIndex) {
                //shadow this tab
                SpriteState newSpriteState = tab.spriteState;
                tab.image.sprite = this._selectedTabSprite;
                newSpriteState.pressedSprite = this._deselectedTabSprite;
                tab.transform.Find("Image").GetComponent<Image>().color = new Color(1,1,1,1);
                tab.transform.Find("Text").gameObject.SetActive(true);
            } else if(this._currentlySelectedTab == i) {
                // unshadow this tab
                SpriteState newSpriteState = tab.spriteState;
                tab.image.sprite = this._deselectedTabSprite;
                newSpriteState.pressedSprite = this._selectedTabSprite;
                tab.transform.Find("Image").GetComponent<Image>().color = new Color(1, 1, 1, 0.68f);
                tab.transform.Find("Text").gameObject.SetActive(false);
            }
            i++;
        }

        this._currentlySelectedTab = tabIndex;

        // The layout is rebuilt from the content outward, so the content width matches the new
        // panels before the scroll position is restored.
        this.RedrawBuildings();
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._scrollView.transform.Find("Viewport/Content") as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._scrollView.transform.Find("Viewport") as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(this._scrollView.transform as RectTransform);

        StartCoroutine(this.RestoreScrollPosition());

        GameManager.instance.GUI.HideTutorialPopup();
    }

    /// <summary>
    /// The position is set right away and again after the frame finishes, so it still holds once
    /// the layout system has settled the new content size that frame.
    /// </summary>
    private IEnumerator RestoreScrollPosition() {
        this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = this._rememberedScrollPositions[this._currentlySelectedTab - 1];
        yield return new WaitForEndOfFrame();
        this._scrollView.GetComponent<ScrollRect>().horizontalNormalizedPosition = this._rememberedScrollPositions[this._currentlySelectedTab - 1];
    }

    public int GetActiveTabNumber()
    {
        return this._currentlySelectedTab;
    }

    /// <summary>
    /// Sets only the field; tab visuals, panels and the saved scroll position are untouched, and a
    /// later SwitchTab treats this value as the previous tab.
    /// </summary>
    public void SetActiveTabNumber(int tabNumber)
    {
        this._currentlySelectedTab = tabNumber;
    }


    public void OpenMoneyBank()
    {
        // Opens the bank on its gold tab with an empty completion callback.
        GameManager.instance.GUI.showWindow("Bank", BankWindow.TAB_GOLD, delegate
        {

        });
    }

    public void OpenCrystalsBank()
    {
        GameManager.instance.GUI.showWindow("Bank", BankWindow.TAB_CRYSTALS, delegate
        {

        });
    }

    /// <summary>
    /// A value of -1 means the current tab. Only level-1 entries with nonzero in_shop are
    /// considered, and each sub type is added at most once, in configuration order. That order sets
    /// the panel order in RedrawBuildings.
    /// </summary>
    private List<int> GetBuildingsSubTypeList(int selectedTab = -1) {
        int relevantTab = selectedTab != -1 ? selectedTab : this._currentlySelectedTab;
        List<int> subTypes = new List<int>();
        foreach (BuildingConfiguration item in GameConfiguration.buildings.list) {
            if (item.level > 1) {
                continue;
            }
            if (subTypes.Contains(item.sub_type)) {
                continue;
            }
            if (item.in_shop == 0) {
                continue;
            }

            // The yard test is a separate if rather than part of the else-if chain; the two never
            // both match, since relevantTab has one value.
            if (relevantTab == ShopWindow.TabIndexYard) {
                if (item.type == BuildingConfiguration.BUILDING_TYPE_PLANT || item.type == BuildingConfiguration.BUILDING_TYPE_ANIMALS) {
                    subTypes.Add(item.sub_type);
                }
            }
            if (relevantTab == ShopWindow.TabIndexFactories && item.type == BuildingConfiguration.BUILDING_TYPE_FACTORY) {
                subTypes.Add(item.sub_type);
            } else if (relevantTab == ShopWindow.TabIndexTrees && item.type == BuildingConfiguration.BUILDING_TYPE_TREE) {
                subTypes.Add(item.sub_type);
            } else if (relevantTab == ShopWindow.TabIndexSpecial && item.type == BuildingConfiguration.BUILDING_TYPE_LOTTERY) {
                subTypes.Add(item.sub_type);
            } else if (relevantTab == ShopWindow.TabIndexDecorations) {
                if (item.type == BuildingConfiguration.BUILDING_TYPE_FENCE || item.type == BuildingConfiguration.BUILDING_TYPE_ROAD ||
                    item.type == BuildingConfiguration.BUILDING_TYPE_ROAD_CUSTOM || item.type == BuildingConfiguration.BUILDING_TYPE_DECOR) {
                    subTypes.Add(item.sub_type);
                }
            }
        }

        return subTypes;
    }
}
