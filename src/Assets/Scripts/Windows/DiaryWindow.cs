/*
 * Shows a diary of per-hero tabs, each with the hero's portrait, reputation level, the letters
 * already received and a present button for rewards not yet taken. Init picks the starting tab,
 * shows only tabs for heroes present in the game state, then SelectTab and DrawHeroInfo rebuild
 * the page. GetPresent marks the first untaken reward as taken and starts the FlyToStorage
 * coroutine, whose tween ends in OnFlyComplete. While the present flies, _isAnimating blocks
 * closing, empty-space taps and further claims. Scroll position changes are queued by ScrollToEdge
 * and applied in Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DiaryWindow : Window {
	/// <summary>
	/// Tab index i maps to hero HERO_ORDER[i] and to the scene objects Tab(i+1) and Indicator(i+1),
	/// so this list's nine entries must line up with the nine objects found in Awake.
	/// </summary>
	public static List<int> HERO_ORDER = new List<int> { HeroConfiguration.HERO_STEEL, HeroConfiguration.HERO_TYPHOON, HeroConfiguration.HERO_STORM, HeroConfiguration.HERO_WINDBREAK, HeroConfiguration.HERO_HOROLOGIST, HeroConfiguration.HERO_WILDIVY, HeroConfiguration.HERO_QUARTZ, HeroConfiguration.HERO_SCRIPT, HeroConfiguration.HERO_SENSEI };
	private List<GameObject> _inactiveTabs = new List<GameObject>();
	private List<GameObject> _activeTabs = new List<GameObject>();
	private List<GameObject> _indicators = new List<GameObject>();
	private GameObject _topBorder;
	private GameObject _bottomBorder;

	private GameObject _scrollView;
	private GameObject _heroName;
	private GameObject _letterExample;
	private GameObject _letterContainer;
	private GameObject _textHint;

	private GameObject _heroContainer;
	private GameObject _heroProgress;
	private GameObject _heroLevel;
	private GameObject _heroPresent;

	/// <summary>
	/// Index into HERO_ORDER, not a hero id; GetPresent and OnFlyComplete read it to know which
	/// hero's rewards to use.
	/// </summary>
	private int _currentlySelectedTab;

	public List<Sprite> LetterPagesSprites = new List<Sprite>();

	private bool _isAnimating;
	private GameObject _flyingPresent;
	/// <summary>
	/// False means a scroll request is pending; Update consumes it and sets it back to true.
	/// </summary>
	private bool offsetIsSetted = true;
	private bool offsetToBegin = true;
	/// <summary>
	/// Set by GetPresent and read by OnFlyComplete after the flight, then cleared, so it is only
	/// non-null while a present is in the air.
	/// </summary>
	private UserHeroRewards currentReward = null;

	void Awake() {
		// Children are named from 1 to 9, while the lists are filled from index 0, so list index i
		// holds the object numbered i+1.
		for(int i=1; i<10; i++) {
			_inactiveTabs.Add(transform.Find("Tabs/Tab" + i).gameObject);
			_activeTabs.Add(transform.Find("TabsActive/Tab" + i).gameObject);
			_indicators.Add(transform.Find("Indicators/Indicator" + i).gameObject);
		}

		_topBorder = transform.Find("BorderTop").gameObject;
		_bottomBorder = transform.Find("BorderBottom").gameObject;
		_scrollView = transform.Find("ScrollView").gameObject;
		_heroName = transform.Find("TextHeroName").gameObject;
		_letterExample = transform.Find("ScrollView/Viewport/Content/Paper1").gameObject;
		// The first paper serves only as a hidden template; DrawHeroInfo clones it once per letter
		// and activates each clone.
		_letterExample.SetActive(false);
		_letterContainer = transform.Find("ScrollView/Viewport/Content").gameObject;
		_textHint = transform.Find("ScrollView/Viewport/Content/TextHint").gameObject;

		_heroContainer = transform.Find("Photo/Image/Heroes").gameObject;
		_heroProgress = transform.Find("Photo/ProgressBar").gameObject;
		_heroLevel = transform.Find("Photo/ImageHeroLvl/TextLvl").gameObject;
		_heroPresent = transform.Find("Photo/Present").gameObject;
	}

    // Update is called once per frame
    void Update()
    {
        // Layout is forced before the write so content added this frame has its final size, and
        // again after so the new position takes effect at once; a normalized position of 1 is the
        // top and 0 the bottom.
        if (!offsetIsSetted) {
            Canvas.ForceUpdateCanvases();
            _scrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = offsetToBegin ? 1f : 0f;
            Canvas.ForceUpdateCanvases();
            offsetIsSetted = true;
        }
    }

    /// <summary>
    /// Only records the request; the scroll itself waits for the next Update, after the rebuilt
    /// letters exist.
    /// </summary>
    void ScrollToEdge(bool toBegin) {
        offsetIsSetted = false;
        offsetToBegin = toBegin;
    }

	public override void Init(object payload, Action callback) {
		base.Init(payload, callback);
		// An int payload is a hero id and is turned into its tab index; otherwise the first tab
		// with an untaken reward is used, and if there is none the previously selected tab is
		// kept.
		if (payload is int)
			_currentlySelectedTab = HERO_ORDER.IndexOf((int) payload);
		else {
			var rewardsTab = UntakenRewardTab();
			if (rewardsTab != -1)
				_currentlySelectedTab = rewardsTab;
		}

		// A hero counts as unlocked when its reputation item exists in the game state; locked
		// heroes have their tab, active tab and indicator all hidden.
		for(int i=0; i<HERO_ORDER.Count; i++) {
			if (GameManager.instance.gameState.heroExists(HeroConfiguration.HeroIdToHeroReputation(HERO_ORDER[i]))) {
				_inactiveTabs[i].SetActive(true);
				_activeTabs[i].SetActive(true);
				_indicators[i].SetActive(true);
			}
			else {
				_inactiveTabs[i].SetActive(false);
				_activeTabs[i].SetActive(false);
				_indicators[i].SetActive(false);
			}
		}

		RedrawIndicators();
		SelectTab(_currentlySelectedTab);
	}

	/// <summary>
	/// Returns the lowest tab index whose hero exists and has at least one reward with is_taken ==
	/// 0, or -1 when none match.
	/// </summary>
	private int UntakenRewardTab() {
		for (var i = 0; i < HERO_ORDER.Count; i++) {
			if (GameManager.instance.gameState.heroExists(HeroConfiguration.HeroIdToHeroReputation(HERO_ORDER[i]))) {
				var countNotTakenRewards = GameManager.instance.gameState.heroRewards.list.Count(heroReward => 
				    heroReward.hero_id == HERO_ORDER[i] && heroReward.is_taken == 0);
				if (countNotTakenRewards > 0) return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Ignored while a present is flying; otherwise any leftover flying present is destroyed before
	/// the window closes.
	/// </summary>
	public override void closeWindow(bool immediately = false) {
		if (_isAnimating)
			return;


		if (_flyingPresent != null)
			Destroy(_flyingPresent);

		_isAnimating = false;

		base.closeWindow(immediately);
	}

	public override void emptySpaceTap() {
		if (_isAnimating)
			return;

		base.emptySpaceTap();
	}

	/// <summary>
	/// Only unlocked heroes are touched: the indicator turns red with the untaken count, or becomes
	/// disabled when the count is zero. Hiding locked heroes' indicators is left to Init.
	/// </summary>
	private void RedrawIndicators() {
		for(int i=0; i<HERO_ORDER.Count; i++) {
			if (GameManager.instance.gameState.heroExists(HeroConfiguration.HeroIdToHeroReputation(HERO_ORDER[i])))
			{
				var countNotTakenRewards = GameManager.instance.gameState.heroRewards.list.Count(heroReward => 
				    heroReward.hero_id == HERO_ORDER[i] && heroReward.is_taken == 0);
				
				_indicators[i].SetActive(true);
				_indicators[i].GetComponent<ButtonIndicator>().setState(countNotTakenRewards <= 0 ? ButtonIndicator.STATE_DISABLED : ButtonIndicator.STATE_RED, ButtonIndicator.CONTENT_STATE_NUMBER, 
					countNotTakenRewards);
			}
		}
	}

	/// <summary>
	/// Every active tab stays enabled; only the chosen one gets alpha 1 and the rest are made
	/// invisible with alpha 0.
	/// </summary>
	public void SelectTab(int tabIndex) {
		_currentlySelectedTab = tabIndex;
		for(int i=0; i<_activeTabs.Count; i++)
		{
			var tabAnim = _activeTabs[i].GetComponent<CanvasGroup>();
			tabAnim.alpha = 0f;
			if (i == _currentlySelectedTab)
				tabAnim.alpha = 1f;
		}
		DrawHeroInfo(HERO_ORDER[tabIndex]);
	}

	public void DrawHeroInfo(int heroId) {
		_heroName.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.heroConfiguration.dict[heroId].name);
		
		_textHint.SetActive(false);

		Helpers.RemoveAllInactiveChildren(_letterContainer);

		_textHint.SetActive(true);

		Helpers.RemoveAllInactiveChildren(_heroContainer);
		var instHero = Instantiate(Resources.Load("Heroes/Hero" + heroId) as GameObject);
		instHero.transform.SetParent(_heroContainer.transform, false);
		instHero.SetActive(true);

		int heroReputation = GameManager.instance.gameState.getItemCount(HeroConfiguration.HeroIdToHeroReputation(heroId), false);
		// Each level spans 100 reputation: 250 gives level 2 and 50 points of progress, and the
		// label shows 3 because levels are shown starting from 1.
		int level = Mathf.FloorToInt(heroReputation / 100f);
		int currentLevelReputation = heroReputation - level * 100;
		_heroProgress.SetActive(true);
		_heroProgress.GetComponent<ProgressBar.ProgressBarBehaviour>().SetCurrentValue(currentLevelReputation);
		_heroLevel.GetComponent<Text>().text = (level + 1).ToString();

		var notTakenRewardCount = GameManager.instance.gameState.heroRewards.list.Count(heroReward => 
		    heroReward.hero_id == heroId && heroReward.is_taken == 0);
		if (notTakenRewardCount > 0) {
			_heroPresent.SetActive(true);
			_heroPresent.transform.Find("Button/Text").GetComponent<Text>().text = "×" + notTakenRewardCount;
		} else
			_heroPresent.SetActive(false);


		// The number of letter rewards already taken decides how many pages appear; page i shows
		// the first configured text for level i+1, and levels without text are skipped.
		var takenRewardCountForHero = GameManager.instance.gameState.heroRewards.list.Count(heroReward =>
		    heroReward.hero_id == heroId && heroReward.is_taken == 1 && heroReward.hero_reward_type == UserHeroRewards.REWARD_TYPE_LETTER);

		int letterIconIndex = 0;
		int previousAngle = 0;
		if (takenRewardCountForHero > 0) {
			for (var i = 0; i < takenRewardCountForHero; i++)
			{
				var letters = GameConfiguration.heroRewardStringConfiguration.list.Where(heroLetter =>
				    heroLetter.hero_id == heroId && heroLetter.hero_level == i + 1).ToList();
                
				if (letters.Count <= 0) continue;
				GameObject takenPresent = Instantiate(_letterExample);
			    takenPresent.transform.SetParent(_letterContainer.transform, false);
			    takenPresent.SetActive(true);
			    // The integer Range excludes its upper bound, so angles fall in -2..2 and sprite
			    // indices in 0..Count-1. Each loop re-rolls until the value differs from the
			    // previous page's. Because both trackers start at 0, the first page never gets
			    // angle 0 or sprite 0.
			    int offsetAngle = UnityEngine.Random.Range(-2, 3);
		        int offsetIconIndex = UnityEngine.Random.Range(0, LetterPagesSprites.Count);
			    while (offsetAngle == previousAngle)
			        offsetAngle = UnityEngine.Random.Range(-2, 3);
			    while(offsetIconIndex == letterIconIndex)
			        offsetIconIndex = UnityEngine.Random.Range(0, LetterPagesSprites.Count);	
			    takenPresent.transform.rotation = Quaternion.Euler(0, 0, offsetAngle);
			    takenPresent.GetComponent<Image>().sprite = LetterPagesSprites[offsetIconIndex];
			    previousAngle = offsetAngle;
			    letterIconIndex = offsetIconIndex;
				takenPresent.transform.Find("Text").GetComponent<Text>().text = GameConfiguration.GetTranslation(letters[0].text);
			}
		}

		// Moved to the end so the hint always comes after the letters.
		_textHint.transform.SetAsLastSibling();
		// With two letters or fewer, the list goes to the top and scrolling and borders are
		// disabled; with more, it goes to the bottom so the newest letter is shown.
		ScrollToEdge(takenRewardCountForHero <= 2);
		// Rebuilt now so the content size is correct before the deferred scroll in Update.
		LayoutRebuilder.ForceRebuildLayoutImmediate(_letterContainer.transform as RectTransform);
		_scrollView.GetComponent<ScrollRect>().enabled = takenRewardCountForHero > 2;
		_topBorder.SetActive(takenRewardCountForHero > 2);
		_bottomBorder.SetActive(takenRewardCountForHero > 2);
	}

	public void GetPresent() {
		if (_isAnimating)
			return;

		var notTakenHeroReward = GameManager.instance.gameState.heroRewards.list.Where(heroReward => 
		    heroReward.hero_id == HERO_ORDER[_currentlySelectedTab] && heroReward.is_taken == 0).ToList();

		if (notTakenHeroReward.Count > 0) {
			// The existing present becomes the flying object, and a clone takes its place showing
			// the remaining count, or is hidden when this was the last reward.
			_flyingPresent = _heroPresent;
			_heroPresent = Instantiate(_heroPresent);
			_heroPresent.transform.SetParent(_flyingPresent.transform.parent, false);
			if (notTakenHeroReward.Count > 1)
				_heroPresent.transform.Find("Button/Text").GetComponent<Text>().text = "×" + (notTakenHeroReward.Count - 1);
			else
				_heroPresent.SetActive(false);

			// The last sibling is drawn on top, so the flying present renders above the other
			// photo elements.
			_flyingPresent.transform.SetAsLastSibling();
			currentReward = notTakenHeroReward[0];
			// Item rewards go into the inventory at once and show their icon and count; letters
			// hide the count text, which later marks the letter path.
			if (currentReward.hero_reward_type == UserHeroRewards.REWARD_TYPE_ITEM) {
				GameManager.instance.gameState.AddItems(new List<UserHeroRewards>(){currentReward});
				_flyingPresent.transform.Find("Content").GetComponent<Image>().sprite =
					GameManager.instance.GetImage(GameConfiguration.GetItem(currentReward.item_id).IconName);
				_flyingPresent.transform.Find("Content/Text").GetComponent<Text>().text = "×" + currentReward.item_count;
			}
			else
				_flyingPresent.transform.Find("Content/Text").gameObject.SetActive(false);

			// The reward is marked taken before the animation, so the indicators redrawn here
			// already leave it out.
			GameManager.instance.gameState.heroRewards.dict[currentReward.id].is_taken = 1;
			RedrawIndicators();
			_isAnimating = true;

			_flyingPresent.GetComponent<Animator>().Play("DiaryPresentOpen");
			StartCoroutine("FlyToStorage");
		}
	}

	/// <summary>
	/// First the present moves toward the GUI origin, converted into its parent's space, then it
	/// waits 2 seconds while the open animation plays. It then follows a curved path through a
	/// point 50 right and 100 up, ending at the letter area's center for letters or at the storage
	/// icon for items.
	/// </summary>
	public IEnumerator FlyToStorage() {
		var localTarget = Helpers.ConvertLocalGUIPointInObjectToOtherObject(GameManager.instance.GUI.transform, Vector3.zero,
				_flyingPresent.transform.parent.gameObject);

		_flyingPresent.transform.DOLocalMove(localTarget, 0.3f).SetEase(Ease.InCubic);

	    yield return new WaitForSeconds(2f);

		// Hidden count text marks a letter reward.
		if (!_flyingPresent.transform.Find("Content/Text").gameObject.activeSelf) {
			var middlePoint = Helpers.ConvertLocalGUIPointInObjectToOtherObject(_scrollView.transform.parent, Vector3.zero,
				_flyingPresent.transform.parent.gameObject);
			Vector3[] waypoints = {
				new Vector3(_flyingPresent.transform.localPosition.x + 50, _flyingPresent.transform.localPosition.y + 100, 0f),
				new Vector3(middlePoint.x, middlePoint.y, 0f),
			};

			_flyingPresent.transform.DOLocalPath(waypoints, 1.2f, PathType.CatmullRom, PathMode.Sidescroller2D).SetEase(Ease.InCubic).OnComplete(OnFlyComplete);
		} else {
			var target = GameManager.instance.GUI.FlyStorage.transform;
			Vector2 localTargetCounter = 
			    Helpers.ConvertLocalGUIPointInObjectToOtherObject(target.parent, target.localPosition,
				    _flyingPresent.transform.parent.gameObject);

			Vector3[] waypoints = {
				new Vector3(_flyingPresent.transform.localPosition.x + 50, _flyingPresent.transform.localPosition.y + 100, 0f),
				new Vector3(localTargetCounter.x, localTargetCounter.y, 0f),
			};
			_flyingPresent.transform.DOLocalPath(waypoints, 1.2f, PathType.CatmullRom, PathMode.Sidescroller2D).SetEase(Ease.InCubic).OnComplete(OnFlyComplete);
		}
	}

	/// <summary>
	/// Unlocks input and, for letters, redraws the hero page so the new letter appears. The flying
	/// object is then destroyed, and a letter list longer than two is scrolled to the bottom. For
	/// money, diamonds or tickets, the matching GUI counter is refreshed with the granted amount.
	/// </summary>
	public void OnFlyComplete() {
		_isAnimating = false;
		int heroId = HERO_ORDER[_currentlySelectedTab];
		if (!_flyingPresent.transform.Find("Content/Text").gameObject.activeSelf)
			DrawHeroInfo(heroId);
		GameManager.instance.GUI.UpdateDiaryIndicator();

		Destroy(_flyingPresent);
		_flyingPresent = null;
	    if (currentReward.hero_reward_type == UserHeroRewards.REWARD_TYPE_LETTER) {
		    var takenRewardCountForHero = GameManager.instance.gameState.heroRewards.list.Count(heroReward =>
			    heroReward.hero_id == heroId && heroReward.is_taken == 1 && heroReward.hero_reward_type == UserHeroRewards.REWARD_TYPE_LETTER);
		    if (takenRewardCountForHero > 2)
			    ScrollToEdge(false);
	    } else {
	        var id = currentReward.item_id;
	        if (id == ItemConfiguration.ITEM_MONEY || id == ItemConfiguration.ITEM_DIAMONDS || id == ItemConfiguration.ITEM_TICKET)
	            GameManager.instance.GUI.normalMode.UpdateGUICounter(false, currentReward.item_id, currentReward.item_count);
	    }
		currentReward = null;
	}
}
