/*
 * Runs a building whose behaviour depends on the user level compared with MINE_LEVEL. Below that
 * level, a touch opens a teaser window and UpdateState shows the old model. At or above it,
 * touches go to the base class, and once the building is finalized the new model loops a full or
 * empty idle based on mineRewardHolder.
 */
using UnityEngine;
using Spine.Unity;

public class MineBuilding : Building
{
	public const int MINE_LEVEL = 15;

	private GameObject _mineOld;

	private GameObject _mine;

	/// <summary>
	/// UpdateState uses both child references found here.
	/// </summary>
	private void Awake()
	{
		_mineOld = transform.Find("ScaleObject/MineOld").gameObject;
		_mine    = transform.Find("ScaleObject/Mine").gameObject;
	}

	public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
	{
		base.OnClick(fromSwype, swypeType, swypeItemId);

		GameManager.instance.GUI.showWindow(
			"Mine",
			this,
			() => {}
		);
	}

	public override void ProcessTouch(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
	{
		// Tutorial gates run before the level check, so a blocked touch shows no teaser and sends
		// no analytics.
		if (GameManager.instance.TutorialEngine.EverythingIsBlocked)
		{
			return;
		}

		if (!GameManager.instance.TutorialEngine.CanClick(gameObject))
		{
			return;
		}

		int currentLevel = GameManager.instance.gameState.getUserLevel();

		if (currentLevel >= MINE_LEVEL)
		{
			base.ProcessTouch(fromSwype, swypeType, swypeItemId);
		}
		else
		{
			GameManager.instance.GUI.showWindow(
				"TeaserWindow",
				(int) TeaserType.Mine,
				() => {}
			);

			if (userBuilding != null)
			{
				AnalyticsProcessor.TrackBuildingClick(userBuilding.building_id);
			}
		}
	}

	public override void UpdateState()
	{
		base.UpdateState();

		int currentLevel = GameManager.instance.gameState.getUserLevel();

		// At or above the level but not yet finalized, neither branch runs, and both models keep
		// their current visibility.
		if (currentLevel >= MINE_LEVEL && userBuilding.Finalized)
		{
			_mineOld.SetActive(false);
			_mine.SetActive(true);

			_mine.GetComponent<SkeletonAnimation>().skeleton.SetToSetupPose();
			_mine.GetComponent<SkeletonAnimation>().state.ClearTracks();

			if (GameManager.instance.gameState.mineRewardHolder.list.Count > 0)
			{
				_mine.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "Idle_full", true);
			}
			else
			{
				_mine.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "Idle_empty", true);
			}
		}
		else if (currentLevel < MINE_LEVEL)
		{
			_mineOld.SetActive(true);
			_mine.SetActive(false);
		}
	}
}
