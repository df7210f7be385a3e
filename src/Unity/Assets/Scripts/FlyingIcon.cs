/*
 * Spawns a GUI icon for each granted item or building at the position of the element that granted
 * it, flies it to the counter, button or storage that stands for it, and then destroys it.
 * AnimateIcons and AnimateBuilding convert the initiator's position into GUI space and call Fly.
 * Fly instantiates the FlyingIcon prefab, fills in its sprite, label and instance fields, and
 * starts DoAnimation with a queue index. DoAnimation waits for that icon's turn, builds a path
 * with CreateSubPath, and runs a DOTween sequence whose completion refreshes GUI values before the
 * icon is destroyed. The static ExpForNewLevelIsFlying flag is set when an experience grant
 * crosses the current level threshold and cleared when an experience icon lands.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class FlyingIcon : MonoBehaviour {
	public const int CATEGORY_ITEM = 1;
	public const int CATEGORY_BUILDING = 2;

	public const float ANIMATION_DELAY = 0.3f;

	/// <summary>
	/// Set by Fly on each spawned instance before DoAnimation runs, then read by DoAnimation and
	/// its completion callbacks.
	/// </summary>
	private int _itemId;
	private int _itemCount;
	private int _itemCategory;

	/// <summary>
	/// Shared by all icons: it is raised in Fly and cleared only when an experience icon finishes
	/// its normal flight.
	/// </summary>
	public static bool ExpForNewLevelIsFlying;

	public static void AnimateIcons<T>(List<T> items, Transform initiatorTransform) {
		// Elements are expected to be ItemWithCount instances, because the as cast yields null for
		// anything else and the sort below reads item_id.
		var icons = items.Select(rewardItem => rewardItem as ItemWithCount).ToList();

		if(icons.Count > 0) {
			// Сортировка списка, чтобы иконки меньшей ценности падали раньше высокоценные
			icons = icons.OrderBy(item => GameConfiguration.GetItem(item.item_id).item_type == ItemConfiguration.ITEM_TYPE_SUPER_ITEM ? 1 : 0).ToList();
			// OrderBy is stable, so for example [super, gold, exp] becomes [gold, exp, super], and
			// the loop gives these icons indices 0, 1 and 2.
			int i = 0;

			foreach(ItemWithCount icon in icons) {
				// The index sets the stagger: with ANIMATION_DELAY at 0.3, the third icon resumes
				// 0.6 s after the first.
				Fly(icon.item_id, icon.item_count, CATEGORY_ITEM, Helpers.ConvertLocalGUIPointInObjectToOtherObject(initiatorTransform.parent, initiatorTransform.localPosition, GameManager.instance.GUI.gameObject), i);
				i++;
			}
		}
	}

	public static void AnimateBuilding(int buildingId, Transform initiatorTransform) {
		// Buildings carry a count of zero, so the label stays empty and the default index of zero
		// means no start delay.
		Fly(buildingId, 0, CATEGORY_BUILDING, Helpers.ConvertLocalGUIPointInObjectToOtherObject(initiatorTransform.parent, initiatorTransform.localPosition, GameManager.instance.GUI.gameObject));
	}

	private static void Fly(int itemId, int itemCount, int itemCategory, Vector3 startPosition, int index = 0) {
		// Определение имени спрайта иконки
		string spriteName = string.Empty;

		// Any other category leaves spriteName empty.
		switch(itemCategory) {
			case CATEGORY_ITEM:
				spriteName = GameConfiguration.GetItem(itemId).IconName;
				break;
			case CATEGORY_BUILDING:
				spriteName = GameConfiguration.GetBuilding(itemId).IconName;
				break;
		}

		// The game state already includes this grant, so subtracting itemCount gives the prior
		// total. For example, with level exp 100, state 120 and count 30, previous is 90; 90 is
		// below 100 and 120 is not, so the flag is set.
		if(itemId == ItemConfiguration.ITEM_EXP) {
			int currentLevel = GameManager.instance.gameState.getUserLevel();
			LevelConfiguration level = GameConfiguration.levels.dict[currentLevel];

			int stateExp = GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_EXP);
			int previousExp = stateExp - itemCount;
			if(stateExp >= level.exp && previousExp < level.exp) {
				ExpForNewLevelIsFlying = true;
			}
		}

		GameObject icon = Instantiate(Resources.Load("FlyingIcon") as GameObject);
		icon.transform.SetParent(GameManager.instance.GUI.transform, false);
		icon.transform.localPosition = startPosition;
		// A zero count, as for buildings, shows no label instead of "+0".
		icon.transform.Find("Text").GetComponent<Text>().text = itemCount != 0 ? "+" + itemCount : string.Empty;
		icon.GetComponent<Image>().sprite = GameManager.instance.GetImage(spriteName);
		icon.transform.Find("FlyingIconPremium").GetComponent<Image>().sprite = GameManager.instance.GetImage(spriteName);

		icon.GetComponent<FlyingIcon>()._itemId = itemId;
		icon.GetComponent<FlyingIcon>()._itemCount = itemCount;
		icon.GetComponent<FlyingIcon>()._itemCategory = itemCategory;

		// Freezing the animator keeps the icon still until DoAnimation's delay ends and sets the
		// speed back to 1; the coroutine is started by name with the queue index as its argument.
		icon.GetComponent<Animator>().speed = 0;
		icon.GetComponent<FlyingIcon>().StartCoroutine("DoAnimation", index);

		ItemConfiguration item = itemCategory == CATEGORY_ITEM ? GameConfiguration.GetItem(itemId) : null;

		// Класс премиум обезьянок
		if(item != null && item.item_type == ItemConfiguration.ITEM_TYPE_SUPER_ITEM) {
			// This premium appear state stays frozen at speed 0 until the coroutine resumes the
			// animator.
			icon.GetComponent<Animator>().Play("IconAppearPremium");
		}

		if(itemCategory == CATEGORY_ITEM) {
			if(ItemConfiguration.IsWarehouseItem(itemId)) {
				// Icons registered here with FlyStorage are handed back through BeforeDestroy just
				// before they are destroyed.
				GameManager.instance.GUI.FlyStorage.GetComponent<FlyStorage>().AddIcon(icon, itemId, itemCount);
			}
			else if(ItemConfiguration.IsHeroReputation(itemId)) {
				// Когда прилетает герой, дневник анимируется, поэтому прячем счетчик премиум обезьянок
				icon.transform.Find("Text").gameObject.SetActive(false);
				// Passes the reputation count from before this grant, because the game state
				// already includes it.
				GameManager.instance.GUI.ShowDiaryHero(HeroConfiguration.HeroReputationToHeroId(itemId), (GameManager.instance.gameState.getItemCount(itemId) - itemCount));
			}
		}
	}

	/// <summary>
	/// This runs every frame because siblings added to the GUI later would otherwise draw over the
	/// icon.
	/// </summary>
	void Update() {
		// Поверх всех
		transform.SetAsLastSibling();
	}

	public IEnumerator DoAnimation(int iconQueuePosition) {
		// Index 0 waits zero seconds.
		yield return new WaitForSeconds(ANIMATION_DELAY * iconQueuePosition);

		GetComponent<Animator>().speed = 1;

		ItemConfiguration item = _itemCategory == CATEGORY_ITEM ? GameConfiguration.GetItem(_itemId) : null;

		// path stays null for super items that match no branch below; they take the premium
		// flight, which does not read it.
		Vector3[] path = null;
		switch(_itemCategory) {
			case CATEGORY_ITEM:
				// Collection items are tested first, so they head for the dungeon button whatever
				// their id.
				if(item.item_type == ItemConfiguration.ITEM_TYPE_COLLECTION) {
					path = CreateSubPath(GameManager.instance.GUI.normalMode.dungeonButton.transform, 100, 50);
				}
				else if(_itemId == ItemConfiguration.ITEM_EXP) {
					SoundPlayer.instance.PlayStarSound();
					path = CreateSubPath(GameManager.instance.GUI.transform.Find("NormalModeGUI/ExpProgress/Image"), 50, 100);
				}
				else if(_itemId == ItemConfiguration.ITEM_GOLD) {
					path = CreateSubPath(GameManager.instance.GUI.transform.Find("NormalModeGUI/CoinsCounter/Image"), -50, 100);
				}
				else if(_itemId == ItemConfiguration.ITEM_PREMIUM_CURRENCY) {
					path = CreateSubPath(GameManager.instance.GUI.transform.Find("NormalModeGUI/CrystalsCounter/Image"), -50, 100);
				}
                else if(_itemId == ItemConfiguration.ITEM_VOUCHER) {
                    path = CreateSubPath(GameManager.instance.GUI.transform.Find("NormalModeGUI/TicketsCounter/Image"), -50, 100);
                }
                else if (ItemConfiguration.IsHeroReputation(_itemId)) {
					path = CreateSubPath(GameManager.instance.GUI.normalMode.diaryButton.transform, -50, -100);
				}
				else if(item.item_type != ItemConfiguration.ITEM_TYPE_SUPER_ITEM) {
					path = CreateSubPath(GameManager.instance.GUI.FlyStorage.transform, 50, 100);
				}
				break;
			case CATEGORY_BUILDING:
				// The target shop button depends on whether the player is in the dungeon.
				Transform shopTransform = !GameManager.instance.atDungeon ? GameManager.instance.GUI.normalMode.shopButton.transform : GameManager.instance.GUI.normalMode.shopDungeonButton.transform;
				path = CreateSubPath(shopTransform, -50, 100);
				break;
		}

		// Полет обычной иконки
		if(item == null || item.item_type != ItemConfiguration.ITEM_TYPE_SUPER_ITEM) {
			// The icon holds for 0.5 s, then follows the two-point path over 1.2 s with InQuad
			// easing, accelerating into the target.
			DOTween.Sequence()
				.AppendInterval(0.5f)
				.Append(transform.DOLocalPath(path, 1.2f, PathType.Linear, PathMode.Full3D, 100).SetEase(Ease.InQuad))
				.OnComplete(() =>
				{
					// Перед уничтожением иконки, обновляем значения в формах, чтобы оно не мелькнуло
					if(_itemCategory == CATEGORY_ITEM) {
						if(_itemId == ItemConfiguration.ITEM_EXP) {
							ExpForNewLevelIsFlying = false;
							GameManager.instance.GUI.UpdateExpBar(false, _itemCount);
						}
						else if(_itemId == ItemConfiguration.ITEM_GOLD || _itemId == ItemConfiguration.ITEM_PREMIUM_CURRENCY || _itemId == ItemConfiguration.ITEM_VOUCHER || _itemId == ItemConfiguration.ITEM_MUD_DOLLAR) {
							GameManager.instance.GUI.normalMode.UpdateGUICounter(false, _itemId, _itemCount);
						}

						// Exp and currency icons also go through this check, so an id can both
						// update a counter and be released from FlyStorage.
						if(ItemConfiguration.IsWarehouseItem(_itemId)) {
							GameManager.instance.GUI.FlyStorage.GetComponent<FlyStorage>().BeforeDestroy(gameObject);
						}
						else if(ItemConfiguration.IsHeroReputation(_itemId)) {
							GameManager.instance.GUI.AnimateHeroReputation(HeroConfiguration.HeroReputationToHeroId(_itemId));
						}
					}

					Destroy(gameObject);
				});
		}
		// Полет Премиум иконки
		else {
			// The sequence moves the icon to the GUI's local origin in 0.41 s, holds 0.93 s, moves
			// to the NewHeroCountdown position in 1 s and holds 0.66 s, for 3 s in total.
			Transform countdownTransform = GameManager.instance.GUI.transform.Find("NormalModeGUI/LeftSidebar/NewHeroCountdown");
			Vector2 point = Helpers.ConvertLocalGUIPointInObjectToOtherObject(countdownTransform.parent, countdownTransform.localPosition, GameManager.instance.GUI.gameObject);

			DOTween.Sequence()
				.Append(transform.DOLocalMove(Vector3.zero, 0.41f))
				.AppendInterval(0.93f)
				.Append(transform.DOLocalMove(point, 1))
				.AppendInterval(0.66f)
				.OnComplete(() =>
				{
					// The premium flight updates no counters; it only releases a warehouse icon
					// from FlyStorage.
					if(ItemConfiguration.IsWarehouseItem(_itemId)) {
						GameManager.instance.GUI.FlyStorage.GetComponent<FlyStorage>().BeforeDestroy(gameObject);
					}

					Destroy(gameObject);
				});
		}
	}

	/// <summary>
	/// Builds a linear path of two points: the icon's current position offset by deltaX and deltaY,
	/// then the target's position converted into GUI space. For example, an icon at (10, 20) with
	/// offsets -50 and 100 first moves to (-40, 120) and then turns toward the target.
	/// </summary>
	private Vector3[] CreateSubPath(Transform targetTransform, int deltaX, int deltaY) {
		Vector2 point = Helpers.ConvertLocalGUIPointInObjectToOtherObject(targetTransform.parent, targetTransform.localPosition, GameManager.instance.GUI.gameObject);
		Vector3[] path = new [] {
			new Vector3(transform.localPosition.x + deltaX, transform.localPosition.y + deltaY, 0),
			new Vector3(point.x, point.y, 0)
		};

		return path;
	}
}
