/*
 * Pages through the configured achievement list four at a time, reusing the same four
 * AchievementCard instances on every page. Init opens the page that holds the manager's not-taken
 * achievement, and the arrow buttons step pages through OpenPage, which clamps the index and
 * redraws.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;

public class AchievementWindow : Window {
	private const int CARDS_COUNT = 4;
	public List<AchievementCard> cards;
	public Button buttonLeft;
    public Button buttonRight;

	private int _page;

	public override void Init(object payload, System.Action callback) {
		base.Init(payload, callback);
		_page = PageWithNotTakenAchievement;
		OpenPage(_page);
	}

    public void UpdateWindow() {
        SetButtons();

		int firstCardInPage = _page * CARDS_COUNT;
		int firstCardInNextPage = _page * CARDS_COUNT + CARDS_COUNT;
		int totalCardCount = AchievementConfiguration.achievements.Length;

		// The card slot is i mod 4, and slots past the end of the list are hidden. Example: with 9
		// achievements, page 2 covers i = 8 to 11, so only slot 0 shows.
		for (int i = firstCardInPage; i < firstCardInNextPage; i++) {
			int cardNumber = i % CARDS_COUNT;
			bool cardVisible = i < totalCardCount;
			cards[cardNumber].gameObject.SetActive(cardVisible);
			
			if (cardVisible) {
				int achievementCounter = GameManager.instance.gameState.achievementCounter.GetCount(AchievementConfiguration.achievements[i]);
				cards[cardNumber] .ShowAchievement(AchievementConfiguration.achievements[i], achievementCounter);
			}
		}
	}

	private int PageWithNotTakenAchievement {
		get {
			int page = 0;
			int notTakenAchievementType = GameManager.instance.achievementManager.NotTakenAchievementType;
			for (int i = 0; i < AchievementConfiguration.achievements.Length; i++) {
				int achievementType = AchievementConfiguration.achievements[i];
				if (achievementType == notTakenAchievementType) {
					// Example: a match at index 5 gives page 1; with no match the result is page
					// 0.
					return i / CARDS_COUNT;
				}
			}
			return page;
		}
	}

	private void SetButtons() {
		buttonLeft.gameObject.SetActive(_page != 0);
        buttonRight.gameObject.SetActive(_page != LastPage);
	}

    public void OnButonLeft() {
		OpenPage(_page - 1);
    }

    public void OnButtonRight() {
		OpenPage(_page + 1);
    }

    private void OpenPage(int newPageNumber) {
		_page = newPageNumber;
		if (_page < 0) {
			_page = 0;
		}
		if (_page > LastPage) {
			_page = LastPage;
		}
		UpdateWindow();
	}

    private int LastPage {
        get {
            // Zero-based index of the last page: 8 achievements give 1, 9 give 2.
            return (AchievementConfiguration.achievements.Length - 1) / CARDS_COUNT;
        }
    }
}
