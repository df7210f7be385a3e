/*
 * Builds and runs the bottom item bar shown for a selected building, filling a horizontal scroll
 * list with clones of two template buttons (enabled and disabled) for tools, seeds, recipes, items
 * or the three animal actions. Each Init overload clears and refills the list, stores one of two
 * callbacks for InvokeCallback, and sets shouldPullCenter so Update re-lays out the content on the
 * next frame. For animal buildings the feed and crop buttons are kept in fields so
 * CheckAnimalsButtons can swap or refresh them as animal states change. While tutorial quests are
 * open, a looping coroutine drives an animated cursor hand from the chosen item toward buildings
 * in the world, and touches stop or restart it.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BottomPanel : Panel
{		
	/// <summary>
	/// Width the list may fill before scrolling is needed; SetScroll compares it with item count
	/// times ITEM_WIDTH.
	/// </summary>
	private const int PANEL_WIDTH = 1136;
	private const int ITEM_WIDTH = 128;

	private ScrollRect _scrollView;
	private GameObject _itemsContainer;
	/// <summary>
	/// Inactive template buttons under the content object; every list entry is an Instantiate clone
	/// of one of these, the disabled one being used when the entry cannot be dragged yet.
	/// </summary>
	private GameObject _exampleItem;
	private GameObject _exampleItemDisabled;

	/// <summary>
	/// The animal feed and crop buttons are kept so CheckAnimalsButtons can destroy and rebuild or
	/// relabel them without redrawing the whole list.
	/// </summary>
	private GameObject _animalFeedItem;
	private GameObject _animalCropItem;

	/// <summary>
	/// Only one of the two callbacks is set at a time: the generic Init sets _callback, the tool
	/// Init sets _callbackSimple, and each clears the other.
	/// </summary>
	private System.Action<object> _callback;
	private System.Action _callbackSimple;

	private GameObject _cursorHand; 
	/// <summary>
	/// Item the tutorial hand points at; when null the cursor-hand coroutine is not started.
	/// </summary>
	private GameObject _tutorialHandItem; 
	private GameObject _nameContainer;
	private Text _buildingName;
	private ContentSizeFitter _contentSizeFitter;

	/// <summary>
	/// Set by both Init overloads so the content size fitter is toggled in the next Update, after
	/// the new children have been added.
	/// </summary>
	private bool shouldPullCenter = false;

	private void Awake()
	{
		_animatorPrefix = "BottomPanel";
		// Finds all child objects by fixed path, so renaming any of them in the prefab makes Find
		// return null and these lines throw.
		_scrollView = transform.Find("ScrollView").GetComponent<ScrollRect>();
		_itemsContainer = transform.Find("ScrollView/Viewport/Content").gameObject;
		_contentSizeFitter = _itemsContainer.GetComponent<ContentSizeFitter>();

		_exampleItem = transform.Find("ScrollView/Viewport/Content/Button").gameObject;
		_exampleItem.SetActive(false);
	
		_exampleItemDisabled = transform.Find("ScrollView/Viewport/Content/ButtonDisabled").gameObject;
		_exampleItemDisabled.SetActive(false);

		// The recipe sub-panel starts hidden and nothing else here shows it again.
		transform.Find("RecipePanel").gameObject.SetActive(false);
		_cursorHand = transform.Find("CursorHand").gameObject;

		_nameContainer = transform.Find("BuildingName").gameObject;
		_buildingName = transform.Find("BuildingName/Name").GetComponent<Text>();
	}
		
	void Update()
	{		
		// Only the first touch is read, and a touch that both begins and ends in one frame is not
		// seen as either.
		bool onTouchBegan = false;
		bool onTouchEnded = false;
		
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			onTouchBegan = touch.phase == TouchPhase.Began;
			onTouchEnded = touch.phase == TouchPhase.Ended;
		}
		
		if(onTouchBegan)
		{
			// Stopping by name works only because every start of this coroutine also uses the
			// string form; killing the tweens on the hand's transform also drops their OnComplete
			// callbacks, which would otherwise restart the loop.
			StopCoroutine("startDraggingAmination");
			_cursorHand.SetActive(false);

			DOTween.Kill(_cursorHand.transform);
		}
		
		if (onTouchEnded)
		{
			_cursorHand.SetActive(false);
				
			// When the finger lifts, the hint loop is restarted from its one-second wait, but only
			// if the current list has a tutorial target.
			if (_tutorialHandItem != null)
			{
				StopCoroutine("startDraggingAmination");
				StartCoroutine("startDraggingAmination");
			}
		}	 

		if(shouldPullCenter)
		{
			// Cleared after one use so the layout is forced only once per Init.
			PullCenter();
			shouldPullCenter = false;
		}
	}

	/// <summary>
	/// Tool variant: always sets scrolling for one item, then picks one of three cases by toolName
	/// and building type; the given callback runs on selection with no argument.
	/// </summary>
	public void Init(Building building, string toolName, System.Action callback)
	{
		base.Init (building);
		_tutorialHandItem = null;
		_callback = null;
		_callbackSimple = callback;

        _nameContainer.SetActive(true);
		_buildingName.text = GameConfiguration.GetTranslation(building.userBuilding.configuration.name);

		SetScroll(1);

        // The "pl_c_i" tool gets a single button set up for swiping across beds, and becomes the
        // tutorial target while Tutorial_10 is open.
        if (toolName == "pl_c_i")
        {
            Helpers.RemoveAllInactiveChildren(_itemsContainer);

            GameObject item = Instantiate(_exampleItem, _itemsContainer.transform);
		    item.SetActive(true);
		    item.GetComponent<Image>().sprite = GameManager.instance.GetImage(toolName);
		    item.name = toolName;
		    item.GetComponent<Draggable>().SetSwypeBeds(true, toolName);
		    item.GetComponent<Draggable>().DisableHintPanelMovement();

		    if (!GameManager.instance.TutorialEngine.IsQuestCompleted ("Tutorial_10")) 
		    {
		    	_tutorialHandItem = item;
		    }
        }
		else if (building is AnimalBuilding)
		{
			DrawAnimalsItems();
		}
		else if (toolName != null)
		{
			// Any other non-null toolName must be a numeric item id; Convert.ToInt32 throws
			// FormatException on other text. A null toolName on a non-animal building builds no
			// item.
			Helpers.RemoveAllInactiveChildren(_itemsContainer);

			ItemConfiguration item_config = GameConfiguration.GetItem(System.Convert.ToInt32(toolName));
			GameObject item = Instantiate(_exampleItem, _itemsContainer.transform);
			item.SetActive(true);
			item.GetComponent<Image>().sprite = GameManager.instance.GetImage(item_config.IconName);
			item.name = item_config.image;
			item.GetComponent<Draggable>().itemConfiguration = item_config;
			item.GetComponent<Draggable>().building = building;
			item.GetComponent<Draggable>().DisableHintPanelMovement();
			item.transform.Find("Text").gameObject.SetActive(true);
			// Shows the player's current stock, e.g. "×3" when getItemCount returns 3.
			item.transform.Find("Text").GetComponent<Text>().text = "×"+GameManager.instance.gameState.getItemCount(item_config.id);
		}

		_cursorHand.SetActive(false);
		if (_tutorialHandItem != null)
	    {
			StopCoroutine("startDraggingAmination");
			StartCoroutine("startDraggingAmination");
	    }

	    shouldPullCenter = true;
	}

	/// <summary>
	/// Generic variant: builds one button per list entry in list order, and the callback later
	/// receives the selected object. Seeds and recipes above the player's level are shown disabled.
	/// </summary>
	public void Init<T>(Building building, List<T> items, System.Action<object> callback)
	{
		base.Init(building);
		_tutorialHandItem = null;
		_callback = callback;
		_callbackSimple = null;

		_nameContainer.SetActive(true);
		_buildingName.text = GameConfiguration.GetTranslation(building.userBuilding.configuration.name);

		// With 128-pixel items, 8 items need 1024 pixels and leave scrolling off, while 9 need
		// 1152 and turn it on.
		SetScroll(items.Count);
		Helpers.RemoveAllInactiveChildren(_itemsContainer);

		int user_level = GameManager.instance.gameState.getUserLevel();
		for (int i=0;i<items.Count;i++)
		{
			GameObject item;

			// The level check applies only to seeds and recipes; every other type is always built
			// from the enabled template.
			if (items[i] is SeedConfiguration && (items[i] as SeedConfiguration).user_level > user_level || 
				items[i] is RecipeConfiguration && (items[i] as RecipeConfiguration).user_level > user_level) {
				item = Instantiate(_exampleItemDisabled, _itemsContainer.transform);
				item.GetComponent<Draggable>().IsDisabled = true;
			} else {
				item = Instantiate(_exampleItem, _itemsContainer.transform);
			}

			// Stock counts are shown only for entries that are neither seeds nor recipes, and
			// these entries are read through BaseIdClass for their id.
			if (!(items [i] is SeedConfiguration) && !(items[i] is RecipeConfiguration)) {
				item.transform.Find("Text").gameObject.SetActive(true);
				item.transform.Find("Text").GetComponent<Text>().text = "×" + GameManager.instance.gameState.getItemCount((items[i] as BaseIdClass).id);
			}

			item.SetActive(true);

			if (items[i] is SeedConfiguration)
			{
				SeedConfiguration seed_config = items[i] as SeedConfiguration;
				item.GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(seed_config.id).IconName);
				item.name = GameConfiguration.GetItem(seed_config.id).image;
				// Seed buttons are set up for swiping over beds, keyed by the item's image name.
				item.GetComponent<Draggable>().SetSwypeBeds(true, GameConfiguration.GetItem(seed_config.id).image);
			}
			else if (items[i] is RecipeConfiguration)
			{
				RecipeConfiguration recipe_config = items[i] as RecipeConfiguration;
				item.GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(recipe_config.id).IconName);
				item.name = GameConfiguration.GetItem(recipe_config.id).image;
			}
			else if (items[i] is ItemConfiguration)
			{
				item.GetComponent<Image>().sprite = GameManager.instance.GetImage((items[i] as ItemConfiguration).IconName);
				item.GetComponent<Draggable>().itemConfiguration = items[i];
				item.GetComponent<Draggable>().building = this.Building;
				item.GetComponent<Draggable>().DisableHintPanelMovement();
			}
			// Runs for every entry, so the Draggable always carries the list object itself,
			// overwriting the value set in the ItemConfiguration branch with the same object.
			item.GetComponent<Draggable>().itemConfiguration = items[i];

			// With four items or fewer, hint panel movement is turned off for every entry.
			if (items.Count <= 4) {
				item.GetComponent<Draggable>().DisableHintPanelMovement();
			}

		    // Only the first entry can become the tutorial target, and only for a seed while
		    // Tutorial_01 is open or a recipe while Tutorial_13 is open and the craft count is
		    // under 2.
		    if (i == 0 && items[i] is SeedConfiguration && !GameManager.instance.TutorialEngine.IsQuestCompleted ("Tutorial_01")) 
		    {
		    	_tutorialHandItem = item;
		    }

		    if (i == 0 && items[i] is RecipeConfiguration && !GameManager.instance.TutorialEngine.IsQuestCompleted ("Tutorial_13") &&
                TutorialBase.GetCraftsCount(400) < 2) 
		    {
		    	_tutorialHandItem = item;
		    }
		}

		_cursorHand.SetActive(false);
		if (_tutorialHandItem != null)
	    {
			StopCoroutine("startDraggingAmination");
			StartCoroutine("startDraggingAmination");
	    }
	    
	    shouldPullCenter = true;
	}

	/// <summary>
	/// Scrolling is enabled only when the items overflow the panel width; otherwise the ScrollRect
	/// is off and the row cannot be dragged sideways.
	/// </summary>
	private void SetScroll(int itemCount)
	{
		bool hasScroll = itemCount * ITEM_WIDTH > PANEL_WIDTH;
		if (hasScroll)
		{
			_scrollView.enabled = true;
		}
		else
		{
			_scrollView.enabled = false;
		}
	}

	/// <summary>
	/// Turning the fitter off and on again makes it resize the content for the current children.
	/// </summary>
	private void PullCenter()
	{
		_contentSizeFitter.enabled = false;
		_contentSizeFitter.enabled = true;
	}

	/// <summary>
	/// Rebuilds the three animal buttons in order: paddock, feed, crop. Does nothing while the
	/// panel is hidden, so the stored feed and crop objects then stay as they were.
	/// </summary>
	public void DrawAnimalsItems()
	{
		if (IsHidden)
			return;

		_tutorialHandItem = null;

		Helpers.RemoveAllInactiveChildren(_itemsContainer);

		AnimalBuilding animalBuilding = (AnimalBuilding)Building;
		BuildingConfiguration buildingConfiguration = animalBuilding.userBuilding.configuration;
		// The building's sub_type is mapped to an animal id through
		// AnimalConfiguration.buildingAnimal, then resolved to that animal's configuration.
		AnimalConfiguration animalConfiguration = GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[buildingConfiguration.sub_type]);

		GameObject paddockItem;
		// The paddock button is enabled only while the building holds fewer animals than its
		// limit.
		if (animalBuilding.animals.Count < animalBuilding.animalLimit)
		{
			paddockItem = Instantiate(_exampleItem, _itemsContainer.transform);
		}
		else
		{
			paddockItem = Instantiate(_exampleItemDisabled, _itemsContainer.transform);
			paddockItem.GetComponent<Draggable>().IsDisabled = true;
		}
		
		paddockItem.SetActive(true);
		paddockItem.GetComponent<Image>().sprite = GameManager.instance.GetImage(animalConfiguration.IconName);
		paddockItem.name = animalConfiguration.image;
		paddockItem.GetComponent<Draggable>().itemConfiguration = animalConfiguration;
		paddockItem.GetComponent<Draggable>().building = this.Building;
		paddockItem.GetComponent<Draggable>().DisableHintPanelMovement();

		// The paddock button is the tutorial target while Tutorial_03 is open.
		if (!GameManager.instance.TutorialEngine.IsQuestCompleted ("Tutorial_03")) 
		{
			_tutorialHandItem = paddockItem;
		}
		
		_animalFeedItem = GetAnimalFeedItem(animalBuilding, animalConfiguration);
		// The feed and crop buttons are created without a parent, so they are attached here;
		// passing false keeps their local layout values instead of their world position.
		_animalFeedItem.transform.SetParent(_itemsContainer.transform, false);
		
		_animalCropItem = GetAnimalCropItem(animalBuilding, animalConfiguration);
		_animalCropItem.transform.SetParent(_itemsContainer.transform, false);
		
		_cursorHand.SetActive(false);
		if (_tutorialHandItem != null)
		{
			StopCoroutine("startDraggingAmination");
			StartCoroutine("startDraggingAmination");
		}
	}

	/// <summary>
	/// Returns a new unparented feed button, enabled only when at least one animal is hungry; its
	/// item is the animal's eat_item_id item, and it shows the player's stock of that item.
	/// </summary>
	public GameObject GetAnimalFeedItem(AnimalBuilding animalBuilding, AnimalConfiguration animalConfiguration)
	{
		GameObject feedItem;
		if (animalBuilding.GetHungryAnimals().Count > 0)
		{
			feedItem = Instantiate(_exampleItem);
		}
		else
		{
			feedItem = Instantiate(_exampleItemDisabled);
			feedItem.GetComponent<Draggable>().IsDisabled = true;
		}
		
		feedItem.SetActive(true);
		feedItem.GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(animalConfiguration.eat_item_id).IconName);
		feedItem.name = GameConfiguration.GetItem(animalConfiguration.eat_item_id).image;
		feedItem.GetComponent<Draggable>().itemConfiguration = GameConfiguration.GetItem(animalConfiguration.eat_item_id);
		feedItem.GetComponent<Draggable>().building = this.Building;
		feedItem.GetComponent<Draggable>().SetSwypeAnimals(true, animalConfiguration.image);
		feedItem.GetComponent<Draggable>().DisableHintPanelMovement();
		
		feedItem.transform.Find("Text").gameObject.SetActive(true);
		feedItem.transform.Find("Text").GetComponent<Text>().text = "×"+GameManager.instance.gameState.getItemCount(animalConfiguration.eat_item_id);

		return feedItem;
	}

	/// <summary>
	/// Returns a new unparented crop button, enabled only when at least one animal is fat; unlike
	/// the feed button it has no item configuration or count text.
	/// </summary>
	public GameObject GetAnimalCropItem(AnimalBuilding animalBuilding, AnimalConfiguration animalConfiguration)
	{
		GameObject cropItem;
		if (animalBuilding.GetFatAnimals().Count > 0)
		{
			cropItem = Instantiate(_exampleItem);
		}
		else
		{
			cropItem = Instantiate(_exampleItemDisabled);
			cropItem.GetComponent<Draggable>().IsDisabled = true;
		}
		
		cropItem.SetActive(true);
		cropItem.GetComponent<Image>().sprite = GameManager.instance.GetImage(animalConfiguration.SwypeIconName);
		cropItem.name = animalConfiguration.SwypeIconName;
		cropItem.GetComponent<Draggable>().building = this.Building;
		cropItem.GetComponent<Draggable>().SetSwypeAnimals(true, animalConfiguration.SwypeIconName);
		cropItem.GetComponent<Draggable>().DisableHintPanelMovement();

		return cropItem;
	}

	/// <summary>
	/// Brings the animal buttons in line with the building's current animals. If an enabled button
	/// has nothing left to act on, the whole row is redrawn; then a disabled feed or crop button
	/// whose action became possible is replaced, and the feed count is refreshed otherwise.
	/// </summary>
	public void CheckAnimalsButtons()
	{
		if (Building is AnimalBuilding)
		{
			AnimalBuilding animalBuilding = (AnimalBuilding)Building;
			// Either enabled-but-empty case triggers a full redraw, which also reassigns the feed
			// and crop fields used by the checks below.
			if ((animalBuilding.GetFatAnimals().Count == 0 && !_animalCropItem.GetComponent<Draggable>().IsDisabled) ||
				(animalBuilding.GetHungryAnimals().Count == 0 && !_animalFeedItem.GetComponent<Draggable>().IsDisabled))
			{
				DrawAnimalsItems();
			}

			if (animalBuilding.GetHungryAnimals().Count > 0 && _animalFeedItem.GetComponent<Draggable>().IsDisabled) 
			{
				Destroy(_animalFeedItem);
				_animalFeedItem = GetAnimalFeedItem(animalBuilding, GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[animalBuilding.userBuilding.configuration.sub_type]));
				_animalFeedItem.transform.SetParent(_itemsContainer.transform, false);
				// SetParent appends the new button at the end of the container, so it is moved to
				// a fixed sibling slot; the crop button below uses the next slot.
				_animalFeedItem.transform.SetSiblingIndex(3);
			}
			else
			{
				// The feed button is kept and only its stock text is updated, e.g. to "×5" after
				// buying feed.
				_animalFeedItem.transform.Find("Text").GetComponent<Text>().text = "×"+GameManager.instance.gameState.getItemCount(GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[animalBuilding.userBuilding.configuration.sub_type]).eat_item_id);
			}

			if (animalBuilding.GetFatAnimals().Count > 0 && _animalCropItem.GetComponent<Draggable>().IsDisabled)
			{
				Destroy(_animalCropItem);
				_animalCropItem = GetAnimalCropItem(animalBuilding, GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[animalBuilding.userBuilding.configuration.sub_type]));
				_animalCropItem.transform.SetParent(_itemsContainer.transform, false);
				_animalCropItem.transform.SetSiblingIndex(4);
			}
		}
	}

	/// <summary>
	/// Passes the selection to _callback when set, otherwise calls _callbackSimple with no
	/// argument; the tutorial engine is processed in every case, even when neither callback is set.
	/// </summary>
	public void InvokeCallback(object selectedItem)
	{
		if (_callback != null)
		{
			_callback.Invoke(selectedItem);
		}
		else if (_callbackSimple != null)
		{
			_callbackSimple.Invoke();
		}

		GameManager.instance.TutorialEngine.Process();
	}

    /// <summary>
    /// Hiding also hides the building name label that both Init overloads turn on.
    /// </summary>
    public override void Hide(bool skipCameraRestoringPositions = false)
    {
        base.Hide(skipCameraRestoringPositions);

		_nameContainer.SetActive(false);
    }

	/// <summary>
	/// Hint loop: waits one second, places the hand on the tutorial item and plays tap-hold, then
	/// after 0.4 seconds shows the dragged icon and tweens the hand toward its world target. Each
	/// path ends by starting this coroutine again, so it repeats until a check below fails.
	/// </summary>
	IEnumerator startDraggingAmination()
	{		
		// showAny covers the first three quests; showBread covers Tutorial_13 only after
		// Tutorial_12 is done and while the craft count is under 2.
		bool showAny = !GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_01") || 
					   !GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_03") || 
				       !GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_10");
		bool showBread = GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_12") && 
					   !GameManager.instance.TutorialEngine.IsQuestCompleted ("Tutorial_13") &&
                       TutorialBase.GetCraftsCount(400) < 2;
					   
		// If the panel is inactive, something is being dragged, or no hint applies, the coroutine
		// ends without restarting; the next touch end in Update can start it again.
		if (gameObject.activeSelf && !GameManager.instance.GUI.AnyGUIElementIsDragged &&
				( showAny || showBread))
		{
            yield return new WaitForSeconds(1f);

			_cursorHand.SetActive(true);
			_cursorHand.transform.Find("Image").gameObject.SetActive(false);
			// The hand starts at the tutorial item, converted from its parent's local space into
			// this panel's local space.
			_cursorHand.transform.localPosition = 
				Helpers.ConvertLocalGUIPointInObjectToOtherObject(_tutorialHandItem.transform.parent, 
					_tutorialHandItem.transform.localPosition, gameObject);

			_cursorHand.GetComponent<Animator>().Play("CursorHand_tap-hold");
			yield return new WaitForSeconds(0.4f);
	
			// Checked again after the tap-hold delay, since a drag or hide may have begun
			// meanwhile.
			if (gameObject.activeSelf && !GameManager.instance.GUI.AnyGUIElementIsDragged)
			{
				// The first open quest in this chain decides which icon the hand carries.
				if (!GameManager.instance.TutorialEngine.IsQuestCompleted ("Tutorial_01")) 
				{
					_cursorHand.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.GetImage("pl_1_i");
				} 
				else if(!GameManager.instance.TutorialEngine.IsQuestCompleted ("Tutorial_03")) 
				{
					_cursorHand.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.GetImage("a_fc_6_i");
				} 
				else if(!GameManager.instance.TutorialEngine.IsQuestCompleted ("Tutorial_10")) 
				{
					_cursorHand.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.GetImage("pl_c_i");
				} 
				else if (!GameManager.instance.TutorialEngine.IsQuestCompleted ("Tutorial_13")) 
				{
					_cursorHand.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.GetImage("bread_i");
				}

				_cursorHand.transform.Find("Image").GetComponent<Image>().color = new Color(1,1,1, 0.7f);
				_cursorHand.transform.Find("Image").gameObject.SetActive(true);

				// The branch order matches the icon chain, so the hand always moves toward the
				// target of the quest whose icon it shows.
				if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_01"))
				{
                    // Uses plant buildings 4, 0, 5, 1, 2 and 3 in that order, so at least six must
                    // exist or the list indexing throws; each is looked up through
                    // buildingsHolder.dict and PlacedBuildings and turned into a world point.
                    List<UserBuilding> buildings = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_PLANT);
                    var corners = new List<Vector3>();

                    corners.Add(GameManager.instance.location.PlacedBuildings[
                        GameManager.instance.gameState.buildingsHolder.dict[buildings[4].id]].transform.parent.TransformPoint(
                         GameManager.instance.location.PlacedBuildings[
                            GameManager.instance.gameState.buildingsHolder.dict[buildings[4].id]].transform.localPosition));
                    corners.Add(GameManager.instance.location.PlacedBuildings[
                            GameManager.instance.gameState.buildingsHolder.dict[buildings[0].id]].transform.parent.TransformPoint(
                                GameManager.instance.location.PlacedBuildings[
                                    GameManager.instance.gameState.buildingsHolder.dict[buildings[0].id]].transform.localPosition));
                    corners.Add(GameManager.instance.location.PlacedBuildings[
                        GameManager.instance.gameState.buildingsHolder.dict[buildings[5].id]].transform.parent.TransformPoint(
                            GameManager.instance.location.PlacedBuildings[
                                GameManager.instance.gameState.buildingsHolder.dict[buildings[5].id]].transform.localPosition));
                    corners.Add(GameManager.instance.location.PlacedBuildings[
                            GameManager.instance.gameState.buildingsHolder.dict[buildings[1].id]].transform.parent.TransformPoint(
                                GameManager.instance.location.PlacedBuildings[
                                    GameManager.instance.gameState.buildingsHolder.dict[buildings[1].id]].transform.localPosition));
                    corners.Add(GameManager.instance.location.PlacedBuildings[
                            GameManager.instance.gameState.buildingsHolder.dict[buildings[2].id]].transform.parent.TransformPoint(
                                GameManager.instance.location.PlacedBuildings[
                                    GameManager.instance.gameState.buildingsHolder.dict[buildings[2].id]].transform.localPosition));
                    corners.Add(GameManager.instance.location.PlacedBuildings[
                            GameManager.instance.gameState.buildingsHolder.dict[buildings[3].id]].transform.parent.TransformPoint(
                                GameManager.instance.location.PlacedBuildings[
                                    GameManager.instance.gameState.buildingsHolder.dict[buildings[3].id]].transform.localPosition));

					var viewportPoints = new Vector3[corners.Count];
                    for (int i = 0; i < corners.Count; i++) 
                    {
                        var newPos = new Vector2();
                        // Each world point is taken to screen space with the main camera and then
                        // into this panel's local space, giving coordinates that DOLocalMove can
                        // use; the Vector2 result becomes a Vector3 with z of 0.
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(corners[i]),
                            Camera.main, out newPos);
                        
						viewportPoints[i] = newPos;
					} 

					// The first point is where the hand moves in one second; the remaining five
					// form a linear path walked in two seconds.
					var viewportStart = viewportPoints[0];

					var pointsArray = new Vector3[] {viewportPoints[1], viewportPoints[2], 
													 viewportPoints[3], viewportPoints[4], viewportPoints[5]};

					_cursorHand.transform.DOLocalMove(viewportStart, 1f).SetEase (Ease.Unset).OnComplete(delegate {
						_cursorHand.transform.DOLocalPath(pointsArray, 2, PathType.Linear)
						.OnComplete (delegate {
							// After the path the hand is hidden and the loop restarts, waiting one
							// second before showing it again.
							_cursorHand.SetActive(false);
							StartCoroutine("startDraggingAmination");
						});
					});
				}
				else if(!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_03"))
				{
					// Targets the first cowshed building; the hand moves there in one second,
					// hides the icon, plays the drop animation and restarts the loop.
					UserBuilding userBuilding = GameManager.instance.gameState.GetBuildingsBySubType(BuildingConfiguration.BUILDING_SUBTYPE_COWSHED)[0];
					var newPos = new Vector2();
					RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(
						GameManager.instance.location.PlacedBuildings[userBuilding].transform.parent.TransformPoint(
						GameManager.instance.location.PlacedBuildings[userBuilding].transform.localPosition)), 
						Camera.main, out newPos);

                    _cursorHand.transform.DOLocalMove
						(newPos, 1f).SetEase (Ease.Unset).OnComplete(delegate {
							_cursorHand.transform.Find ("Image").gameObject.SetActive (false);
						_cursorHand.GetComponent<Animator>().Play("CursorHand_drop");
						StartCoroutine("startDraggingAmination");	
					});
                }                
                else if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_10"))
				{
					// Same six-point bed sweep as the Tutorial_01 branch, in the same building
					// order.
					List<UserBuilding> buildings = GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_PLANT);
					List<Vector3> corners = new List<Vector3>();

					corners.Add(GameManager.instance.location.PlacedBuildings[
						GameManager.instance.gameState.buildingsHolder.dict[buildings[4].id]].transform.parent.TransformPoint(
						 GameManager.instance.location.PlacedBuildings[
							GameManager.instance.gameState.buildingsHolder.dict[buildings[4].id]].transform.localPosition));
					corners.Add(GameManager.instance.location.PlacedBuildings[
							GameManager.instance.gameState.buildingsHolder.dict[buildings[0].id]].transform.parent.TransformPoint(
								GameManager.instance.location.PlacedBuildings[
									GameManager.instance.gameState.buildingsHolder.dict[buildings[0].id]].transform.localPosition));
					corners.Add(GameManager.instance.location.PlacedBuildings[
						GameManager.instance.gameState.buildingsHolder.dict[buildings[5].id]].transform.parent.TransformPoint(
							GameManager.instance.location.PlacedBuildings[
								GameManager.instance.gameState.buildingsHolder.dict[buildings[5].id]].transform.localPosition));
					corners.Add(GameManager.instance.location.PlacedBuildings[
							GameManager.instance.gameState.buildingsHolder.dict[buildings[1].id]].transform.parent.TransformPoint(
								GameManager.instance.location.PlacedBuildings[
									GameManager.instance.gameState.buildingsHolder.dict[buildings[1].id]].transform.localPosition));
					corners.Add(GameManager.instance.location.PlacedBuildings[
							GameManager.instance.gameState.buildingsHolder.dict[buildings[2].id]].transform.parent.TransformPoint(
								GameManager.instance.location.PlacedBuildings[
									GameManager.instance.gameState.buildingsHolder.dict[buildings[2].id]].transform.localPosition));
					corners.Add(GameManager.instance.location.PlacedBuildings[
							GameManager.instance.gameState.buildingsHolder.dict[buildings[3].id]].transform.parent.TransformPoint(
								GameManager.instance.location.PlacedBuildings[
									GameManager.instance.gameState.buildingsHolder.dict[buildings[3].id]].transform.localPosition));

					var viewportPoints = new Vector3[corners.Count];
                    for (int i = 0; i < corners.Count; i++)
                    {
						var newPos = new Vector2();
						RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(corners[i]),
							Camera.main, out newPos);
						
						viewportPoints[i] = newPos;
                    }

					var viewportStart = viewportPoints[0];

					var pointsArray = new Vector3[] {viewportPoints[1], viewportPoints[2], viewportPoints[3], 
													 viewportPoints[4], viewportPoints[5]};

					_cursorHand.transform.DOLocalMove(viewportStart, 1f).SetEase (Ease.Unset).OnComplete(delegate {
						_cursorHand.transform.DOLocalPath(pointsArray, 2, PathType.Linear)
							.OnComplete (delegate {
								_cursorHand.SetActive(false);
								StartCoroutine("startDraggingAmination");
							});
					});
				}
				else if(!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_13")) 
				{
					// Targets the first building of sub type 400 and ends with the same drop
					// animation and restart as the cowshed branch.
					UserBuilding userBuilding = GameManager.instance.gameState.GetBuildingsBySubType(400)[0];
					var newPos = new Vector2();
					RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Camera.main.WorldToScreenPoint(
						GameManager.instance.location.PlacedBuildings[userBuilding].transform.parent.TransformPoint(
						GameManager.instance.location.PlacedBuildings[userBuilding].transform.localPosition)), 
						Camera.main, out newPos);
					
					_cursorHand.transform.DOLocalMove(newPos, 1f).SetEase (Ease.Unset).OnComplete(delegate {
						_cursorHand.transform.Find ("Image").gameObject.SetActive (false);
						_cursorHand.GetComponent<Animator>().Play("CursorHand_drop");
						StartCoroutine("startDraggingAmination");	
					});
				}
			}
		}
	}
}
