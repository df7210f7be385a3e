/*
 * Drives a popup that shows a hero in one of three modes and acts on its single green button
 * according to that mode. Awake caches the child objects by path. Init spawns the hero prefab and
 * picks the mode from the payload: a quest not yet shown, a shown quest awaiting its reward, or a
 * bare hero id for a greeting. Click reads _currentState to open the shop, pay out the quest
 * reward or open the diary. A tap on empty space in reward mode also claims the reward.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HeroWindow : Window {
	
	/// <summary>
	/// These values are stored in _currentState; -1 means Init has not set a mode, and then Click
	/// does nothing.
	/// </summary>
	public static int STATE_QUEST = 1;
	public static int STATE_QUEST_REWARD = 2;
	public static int STATE_HERO_GREETING = 3;

	private GameObject _shining;
	private GameObject _quest;
	private GameObject _questReward;
	private GameObject _hero;
	private GameObject _heroGreeting;
	private GameObject _heroGreetingHeader;
	private GameObject _heroGreetingText;
	private GameObject _button;

	/// <summary>
	/// Set only for quest payloads; Click needs it in reward mode to know which building's quests
	/// to delete.
	/// </summary>
	private UserHeroQuest _heroQuest;
	private int _heroId = -1;
	private int _currentState = -1;

	/// <summary>
	/// Children are looked up by fixed path; if one is renamed, Find returns null and the
	/// .gameObject access throws here.
	/// </summary>
	private void Awake() {
		_shining = transform.Find ("Shining").gameObject;
		_quest = transform.Find ("Window/Quest").gameObject;
		_questReward = transform.Find ("Window/QuestReward").gameObject;
		_hero = transform.Find ("Window/Hero").gameObject;
		_heroGreeting = transform.Find ("Window/HelloHero").gameObject;
		_heroGreetingHeader = transform.Find ("Window/HelloHero/BubbleHelloHero/TextHeader").gameObject;
		_heroGreetingText = transform.Find ("Window/HelloHero/BubbleHelloHero/TextBody").gameObject;
		_button = transform.Find ("Window/GreenButton").gameObject;
	}

	public override void Init(object payload, System.Action callback) {
		base.Init (payload, callback);

		if (payload is UserHeroQuest) {
			var heroQuest = payload as UserHeroQuest;
			_heroQuest = heroQuest;

			// Inactive children of the hero slot are cleared before the new prefab is added under
			// it, and the new instance is activated right after.
			Helpers.RemoveAllInactiveChildren (_hero);
			// The prefab path is built from the hero id; for example, hero_id 3 loads
			// Heroes/Hero3.
			GameObject hero = Instantiate(Resources.Load("Heroes/Hero" + heroQuest.hero_id) as GameObject);
			hero.transform.SetParent(_hero.transform, false);
			hero.SetActive(true);

			// is_shown 0 means the quest is shown for the first time; any other value switches to
			// reward mode.
			if (heroQuest.is_shown == 0) {
				_shining.SetActive (false);
				_quest.SetActive (true);
				_questReward.SetActive (false);
				_heroGreeting.SetActive (false);

				_quest.transform.Find ("BubbleQuest/Desc/Image").GetComponent<Image> ().sprite = GameManager.instance.GetImage (GameConfiguration.GetBuilding (heroQuest.building_id).IconName);
				// The first quest configuration whose sub_type matches the building's sub_type
				// supplies the text; if nothing matches, ToList()[0] throws.
				_quest.transform.Find ("BubbleQuest/Desc/Text").GetComponent<Text> ().text = GameConfiguration.GetTranslation (GameConfiguration.buildingQuestConfiguration.list.Where (quest => quest.sub_type == GameConfiguration.GetBuilding (heroQuest.building_id).sub_type).ToList () [0].text);

				_button.transform.Find ("ButtonTexts/TextShow").gameObject.SetActive (true);
				_button.transform.Find ("ButtonTexts/TextTake").gameObject.SetActive (false);

				_currentState = STATE_QUEST;
			} else {
				_shining.SetActive (true);
				_quest.SetActive (false);
				_questReward.SetActive (true);
				_heroGreeting.SetActive (false);

				_questReward.transform.Find ("BubbleQuest/Desc/Image").GetComponent<Image> ().sprite = GameManager.instance.GetImage (GameConfiguration.GetBuilding (heroQuest.building_id).IconName);
				// Same lookup as in quest mode, but it reads text2 for the reward message.
				_questReward.transform.Find ("BubbleQuest/Desc/Text").GetComponent<Text> ().text = GameConfiguration.GetTranslation (GameConfiguration.buildingQuestConfiguration.list.Where (quest => quest.sub_type == GameConfiguration.GetBuilding (heroQuest.building_id).sub_type).ToList () [0].text2);

				_button.transform.Find ("ButtonTexts/TextShow").gameObject.SetActive (false);
				_button.transform.Find ("ButtonTexts/TextTake").gameObject.SetActive (true);

				_currentState = STATE_QUEST_REWARD;
			}
		} else if (payload is int) {
			// A boxed int payload is the hero id; any other payload type leaves the state and the
			// views unchanged.
			_currentState = STATE_HERO_GREETING;
			_shining.SetActive (true);
			_quest.SetActive (false);
			_questReward.SetActive (false);
			_heroGreeting.SetActive (true);

			Helpers.RemoveAllInactiveChildren (_hero);
			GameObject hero = Instantiate(Resources.Load("Heroes/Hero" + (int)payload) as GameObject);
			hero.transform.SetParent(_hero.transform, false);
			hero.SetActive(true);

			_heroId = (int)payload;
			_button.transform.Find ("ButtonTexts/TextShow").gameObject.SetActive (true);
			_button.transform.Find ("ButtonTexts/TextTake").gameObject.SetActive (false);
			// The id must be a key of heroConfiguration.dict, or the indexer throws.
			_heroGreetingHeader.GetComponent<Text> ().text = GameConfiguration.GetTranslation (GameConfiguration.heroConfiguration.dict [(int)payload].greeting_title);
			_heroGreetingText.GetComponent<Text> ().text = GameConfiguration.GetTranslation (GameConfiguration.heroConfiguration.dict [(int)payload].greeting_text);
		}
	}

	public void Click() {
		if (_currentState == STATE_QUEST) {
			// In quest mode the window closes and the shop is queued, opened on its factories tab.
			closeWindow (true);
			GameManager.instance.GUI.QueueWindow ("ShopWindow", ShopWindow.TabIndexFactories, () => {
			});
		} else if (_currentState == STATE_QUEST_REWARD) {
			var rewards = new List<ItemWithCount>();
			// The quest reward is a fixed single diamond, recorded with the source tag "Building".
			rewards.Add(new ItemWithCount() { item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = 1});

			GameManager.instance.gameState.AddItems (rewards, "Building");
			FlyingIcon.AnimateIcons (rewards, _questReward.transform.Find("BubbleQuest/Reward/ImageReward"));

			// The building id is read before the quest is deleted, so the filter below still has
			// it.
			var buildingId = _heroQuest.building_id;
			
			if (GameManager.instance.gameState.heroQuests.list.Contains (_heroQuest)) {
				GameManager.instance.gameState.heroQuests.delete (_heroQuest);
			}

			// The matches are copied into a separate list so quests can be deleted from the game
			// state while this list is walked, and the Contains check skips any already gone.
			// Example: with three quests for building 12, the claimed one is deleted above and the
			// other two here.
			var questsForBuilding = GameManager.instance.gameState.heroQuests.list.Where(quest => quest.building_id == buildingId).ToList();
			while (questsForBuilding.Count > 0) {
				if (GameManager.instance.gameState.heroQuests.list.Contains (questsForBuilding [0])) {
					GameManager.instance.gameState.heroQuests.delete (questsForBuilding [0]);
				}
				questsForBuilding.RemoveAt (0);
			}
			
			closeWindow (true);
		} else if (_currentState == STATE_HERO_GREETING){
			closeWindow (true);
			// Greeting mode queues the diary, passing the hero id stored by Init.
			GameManager.instance.GUI.QueueWindow ("Diary", _heroId, () => {
			});
		}
	}

	public override void emptySpaceTap() {
		// In reward mode, a tap outside the window claims the reward through Click, but only while
		// CanBeClosed; in every other case the base handling runs.
		if (CanBeClosed && _currentState == STATE_QUEST_REWARD) {
			Click ();
		} else {
			base.emptySpaceTap ();
		}
	}
}
