/*
 * Plays a tutorial comic as a sequence of Spine animations on track 0, advanced by clicks only
 * while the cursor hand is visible. With several animations, the hand appears after one second.
 * With a single animation, it appears when that animation completes. Each click plays the next
 * animation. Once the last one has started, its completion closes the comic, and so does a further
 * click.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;

public class ComixAnimation : MonoBehaviour {
	public List<string> Animations;

	private int _currentStep;

	void Start() {
		_currentStep = 0;
		transform.Find("AnimationContainer/SkeletonGraphic").GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, Animations[_currentStep], false);
		// Removing a handler that was never added does nothing, so this line only matters if Close
		// is already attached to this state.
		transform.Find("AnimationContainer/SkeletonGraphic").GetComponent<SkeletonGraphic>().AnimationState.Complete -= Close;
		transform.Find("GreenButtonBig").gameObject.SetActive(false);
		transform.Find("CursorHand").gameObject.SetActive(false);
		if (Animations.Count > 1) {
			StartCoroutine(ShowButton());
		}
		else
		{
			transform.Find("AnimationContainer/SkeletonGraphic").GetComponent<SkeletonGraphic>().AnimationState.Complete += ShowHand;
		}
	}

	public void ProcessClick() {
		// Clicks before the hand is shown are ignored, so the first animation cannot be skipped.
		if (!transform.Find("CursorHand").gameObject.activeSelf)
			return;
		if (_currentStep +1 < Animations.Count)
		{
			_currentStep++;
			transform.Find("AnimationContainer/SkeletonGraphic").GetComponent<SkeletonGraphic>().AnimationState.SetAnimation(0, Animations[_currentStep], false);
			// With three animations, the click that reaches index 2 attaches Close. Finishing that
			// last animation then ends the comic without another click.
			if (_currentStep + 1 >= Animations.Count)
			{
				transform.Find("AnimationContainer/SkeletonGraphic").GetComponent<SkeletonGraphic>().AnimationState.Complete += Close;
			}
		}
		else
		{
			Close();
		}
	}

	private IEnumerator ShowButton()
	{
		yield return new WaitForSeconds(1);
		ShowHand();
	}

	private void ShowHand(TrackEntry trackEntry = null)
	{
		// Element 0 of each building lookup is used, so the game state must already hold a berth
		// and a desk.
		GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_BERTH)[0]].GetComponent<Building>().UpdateState();
		GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_DESK)[0]].GetComponent<Building>().UpdateState();
		transform.Find("CursorHand").gameObject.SetActive(true);
		transform.Find("CursorHand").GetComponent<Animator>().Play("CursorHand_tap-tap-tap");
	}

	private void Close(TrackEntry trackEntry = null)
	{
		GameManager.instance.GUI.OnComixClose();
		GameObject.Destroy(this.gameObject);
		this.transform.SetParent(null);
		GameManager.instance.GUI.ScheduleRemovingUnusedAssets();
		GameManager.instance.TutorialEngine.Process();
	}
}
