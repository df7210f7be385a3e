/*
 * Shows and hides a looping Spine "Zzz" animation on this object, and a flag keeps repeated show
 * calls from restarting the loop until it is hidden.
 */
using UnityEngine;
using Spine.Unity;

public class ZzzIndicator : MonoBehaviour {
	SkeletonAnimation animation;
	private bool zzzIsRunning;

	void Start () {
		InitAnimation();
	}

	/// <summary>
	/// Looks the component up lazily, because ShowIndicator may run before Start on an inactive
	/// object.
	/// </summary>
	private void InitAnimation() {
		if (animation == null) {
			animation = GetComponent<SkeletonAnimation>();
		}
	}

	public void ShowIndicator() {
		if (zzzIsRunning) {
			return;
		}

		InitAnimation();
		gameObject.SetActive(true);

		animation.skeleton.SetToSetupPose();
		animation.state.ClearTracks();

		zzzIsRunning = true;
		animation.state.SetAnimation(0, "Zzz", true);
	}
	
	public void HideIndicator() {
		if (!gameObject.active) {
			return;
		}

		InitAnimation();

		gameObject.SetActive(false);
		zzzIsRunning = false;
	}
}
