/*
 * Shows the farm's house as one of five child visuals chosen by the player's level, and opens the
 * achievements window when tapped. Awake caches the five children under ScaleObject. UpdateState
 * then runs the base update, activates exactly one child and deactivates the rest. OnClick records
 * an analytics tap first, then returns without opening the window while the player is at a
 * friend's farm.
 */
using UnityEngine;

public class HouseBuilding : Building {

	private GameObject _building;
	private GameObject _building2;
	private GameObject _building3;
	private GameObject _building4;
	private GameObject _building5;

	/// <summary>
	/// Base Awake runs first. The five child references cached here must be set before UpdateState
	/// can switch between them.
	/// </summary>
	public override void Awake() {
		base.Awake();
		_building = this.transform.Find ("ScaleObject/Building").gameObject;
		_building2 = this.transform.Find ("ScaleObject/Building2").gameObject;
		_building3 = this.transform.Find ("ScaleObject/Building3").gameObject;
		_building4 = this.transform.Find ("ScaleObject/Building4").gameObject;
		_building5 = this.transform.Find ("ScaleObject/Building5").gameObject;

	}

	public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0) {
		base.OnClick(fromSwype, swypeType, swypeItemId);
		AnalyticsProcessor.TrackHouseBuildingTap();

		// The tap is tracked even on a friend's farm; only the window is skipped there.
		if (GameManager.instance.atFriendsFarm) {
			return;
		}
		
		GameManager.instance.GUI.showWindow ("Achievements");
	}

	public override void UpdateState() {
		base.UpdateState ();

		// Uses the player's own level, not a visited friend's. Example: level 12 fails the under-6
		// and under-10 tests and lands in the under-15 branch, which shows Building3.
		var gameLevel = GameManager.instance.gameState.getUserLevel (meVisitingFriend: false);

		if (gameLevel < 6) {
			_building.SetActive (true);
			_building2.SetActive (false);
			_building3.SetActive (false);
			_building4.SetActive (false);
			_building5.SetActive (false);
		} else if (gameLevel < 10) {
			_building2.SetActive (true);
			_building2.GetComponent<Spine.Unity.SkeletonAnimation> ().state.SetAnimation (0, "animation", true);
			_building.SetActive (false);
			_building3.SetActive (false);
			_building4.SetActive (false);
			_building5.SetActive (false);
		}
		else if (gameLevel < 15) {
			_building3.SetActive (true);
			_building3.GetComponent<Spine.Unity.SkeletonAnimation> ().state.SetAnimation (0, "animation", true);
			_building.SetActive (false);
			_building2.SetActive (false);
			_building4.SetActive (false);
			_building5.SetActive (false);
		}
		else if (gameLevel < 20) {
			_building4.SetActive (true);
			_building4.GetComponent<Spine.Unity.SkeletonAnimation> ().state.SetAnimation (0, "animation", true);
			_building.SetActive (false);
			_building2.SetActive (false);
			_building3.SetActive (false);
			_building5.SetActive (false);
		}
		else {
			_building5.SetActive (true);
			_building5.GetComponent<Spine.Unity.SkeletonAnimation> ().state.SetAnimation (0, "animation", true);
			_building.SetActive (false);
			_building2.SetActive (false);
			_building3.SetActive (false);
			_building4.SetActive (false);
		}
	}
}
