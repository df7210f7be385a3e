/*
 * Runs a flying reward chest. When enabled, it takes the first untaken chest from the player's
 * hero chest list and loops along the waypoint path, or destroys itself if no chest is waiting. A
 * click opens that chest's reward window, or a teaser below the required level. The static
 * Generate builds new chest records: fixed diamonds for the first two, then a weighted random
 * reward.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

// Chests are not FlyingBuildings
public class FlyingChest : Building {

	/// <summary>
	/// Seconds in one day: 60 × 60 × 24 = 86400.
	/// </summary>
	public const int CHEST_REFRESH_TIME = 60 * 60 * 24;
	public const int CHEST_FLY_START_LEVEL = 3;
	public const int CHEST_LEVEL = 7;

	/// <summary>
	/// These hide the Building fields of the same name. FirstFlyTime times the first lap and
	/// CycleFlyTime each later lap.
	/// </summary>
	public new float FirstFlyTime = 20.0f;
	public new float CycleFlyTime = 20.0f;

	public List<GameObject> Waypoints;

	private Vector3 _startPosition;
	private UserChest _chest;

	void Awake () {
		base.Awake ();
		_startPosition = transform.localPosition;
	}

	void OnEnable () {
		// Any running path tween is killed before the position is reset, otherwise it would keep
		// moving the transform.
		transform.DOKill ();
		transform.localPosition = _startPosition;
		List<UserChest> availableChests = GameManager.instance.gameState.heroChests.list.Where (chest => chest.is_taken == false).ToList();
		if (availableChests.Count > 0) {
			_chest = availableChests [0];
			Vector3[] path = new Vector3[Waypoints.Count];
			for (int i = 0; i < Waypoints.Count; i++) {
				// Each waypoint goes from local to world space through its own parent, then into
				// this chest's parent space, because DOLocalPath works in local coordinates.
				path[i] = transform.parent.InverseTransformPoint(Waypoints[i].transform.parent.TransformPoint (Waypoints [i].transform.localPosition));
			}
			animateFly(path, FirstFlyTime);
		} else {
			Destroy (gameObject);
		}
	}

	public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0) {
		int userLevel = GameManager.instance.gameState.getUserLevel ();
		// At CHEST_LEVEL (7) or higher the chest is destroyed and its reward window opens; lower
		// levels see a teaser and the chest keeps flying.
		if (userLevel >= CHEST_LEVEL) {
			Destroy (gameObject);
			GameManager.instance.GUI.showWindow ("BubbleChest", _chest, delegate {
			});
		} else {
			GameManager.instance.GUI.showWindow ("TeaserWindow", TeaserWindow.TEASER_CHEST, delegate {
			});
		}
		AnalyticsProcessor.TrackBalloonsTap ();
	}

	private void animateFly(Vector3[] path, float time)
	{
		// The path is a Catmull-Rom spline at resolution 100 with linear easing. Each completion
		// starts a new lap with CycleFlyTime, so the loop ends only when the tween is killed or
		// the object destroyed.
		transform.DOLocalPath (path, time, PathType.CatmullRom, PathMode.Sidescroller2D, 100).SetEase (Ease.Linear).OnComplete (() => {
			animateFly(path, CycleFlyTime);
		});
	}

	public static UserChest Generate()
	{
		int userLevel = GameManager.instance.gameState.getUserLevel ();
		// The count of taken chests fixes the first two rewards: 0 taken gives 3 free diamonds, 1
		// taken gives 5 diamonds with hard_paid set.
		int takenChests = GameManager.instance.gameState.heroChests.list.Where (heroChest => heroChest.is_taken == true).Count ();

		if (takenChests == 0) {
			//первый раз дофига угля
			UserChest chest = new UserChest ();
			chest.item_id = ItemConfiguration.ITEM_DIAMONDS;
			chest.item_count = 3;
			chest.hard_paid = false;
			chest.is_taken = false;
			chest.is_skipped = false;
			chest.time_created = Helpers.GetCurrentTime();
			chest.time_opened = -1;
			return chest;
		} else if (takenChests == 1) {
			//второй раз дофига угля за гривны
			UserChest chest = new UserChest ();
			chest.item_id = ItemConfiguration.ITEM_DIAMONDS;
			chest.item_count = 5;
			chest.hard_paid = true;
			chest.is_taken = false;
			chest.is_skipped = false;
			chest.time_created = Helpers.GetCurrentTime();
			chest.time_opened = -1;
			return chest;
		}
		// Below MINE_LEVEL the roll is 0–79, so the ingot branch never runs: diamonds 25%, money
		// 12.5%, building items 62.5%. From MINE_LEVEL on the roll is 0–99: 20%, 10%, 50% and 20%
		// for ingots.
		int rand = Random.Range (0, userLevel < MineBuilding.MINE_LEVEL ? 80 : 100);
		if (rand < 20) {
			//уголь
			UserChest chest = new UserChest ();
			chest.item_id = ItemConfiguration.ITEM_DIAMONDS;
			// Integer Random.Range excludes the upper bound, so this gives 4 or 5.
			chest.item_count = Random.Range (4, 6);
			chest.hard_paid = false;
			chest.is_taken = false;
			chest.is_skipped = false;
			chest.time_created = Helpers.GetCurrentTime();
			chest.time_opened = -1;
			return chest;
		} else if (rand < 30) {
			//Скрепки
			UserChest chest = new UserChest ();
			chest.item_id = ItemConfiguration.ITEM_MONEY;
			chest.item_count = GameConfiguration.GetDailyReward (4).item_count;
			chest.hard_paid = false;
			chest.is_taken = false;
			chest.is_skipped = false;
			chest.time_created = Helpers.GetCurrentTime();
			chest.time_opened = -1;
			return chest;
		} else if (rand < 80) {
			//Предметы для стройки
			int startedExtensionsCount = GameManager.instance.gameState.GetStartedExtensionsCount ();
			// Repeated entries weight the pick. Brick, roof tiles and bolts each fill 3 of the 12
			// slots (25%), and the other three items 1 slot each.
			List<int> items = new List<int> { ItemConfiguration.ITEM_BRICK,
				ItemConfiguration.ITEM_BRICK,
				ItemConfiguration.ITEM_BRICK,
				ItemConfiguration.ITEM_ROOF_TILES,
				ItemConfiguration.ITEM_ROOF_TILES,
				ItemConfiguration.ITEM_ROOF_TILES,
				ItemConfiguration.ITEM_BOLT,
				ItemConfiguration.ITEM_BOLT,
				ItemConfiguration.ITEM_BOLT,
				ItemConfiguration.ITEM_ANGLE_IRON,
				ItemConfiguration.ITEM_NAILS,
				ItemConfiguration.ITEM_PAINT
			};
			// Tools join the pool only after more than ExtensionsCountWithoutTools extensions have
			// started. Mine items join only from MINE_LEVEL.
			if (startedExtensionsCount > BoatsGenerator.ExtensionsCountWithoutTools) {
				items.Add (ItemConfiguration.ITEM_GLOVES);
				items.Add (ItemConfiguration.ITEM_SEKATEORS);
				items.Add (ItemConfiguration.ITEM_GOGGLE);
			}
			if (userLevel >= MineBuilding.MINE_LEVEL) {
				items.Add (ItemConfiguration.ITEM_MINE_DYNAMITE);
				items.Add (ItemConfiguration.ITEM_MINE_SQUIB);
			}

			UserChest chest = new UserChest ();
			chest.item_id = items [Random.Range (0, items.Count)];
			chest.item_count = 1;
			chest.hard_paid = false;
			chest.is_taken = false;
			chest.is_skipped = false;
			chest.time_created = Helpers.GetCurrentTime();
			chest.time_opened = -1;
			return chest;
		} else {
			//Сырье для фабрик
			List<int> items = new List<int> { ItemConfiguration.ITEM_IRON_INGOT,
				ItemConfiguration.ITEM_BRONZE_INGOT,
				ItemConfiguration.ITEM_SILVER_INGOT,
				ItemConfiguration.ITEM_GOLD_INGOT
			};

			UserChest chest = new UserChest ();
			chest.item_id = items [Random.Range (0, items.Count)];
			chest.item_count = 1;
			chest.hard_paid = false;
			chest.is_taken = false;
			chest.is_skipped = false;
			chest.time_created = Helpers.GetCurrentTime();
			chest.time_opened = -1;
			return chest;
		}
	}
}
