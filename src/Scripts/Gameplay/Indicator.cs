/*
 * Plays a looping alert animation (mark or exclamation) on this object, switches to a one-shot
 * idle variant when an alert cycle completes, and hides by deactivating the object. Animation
 * names are built from the type number, so type 2 gives "Alert2" and then "Alert2_idle".
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class Indicator : MonoBehaviour
{
	public static int EXCLAMATION_INDICATOR = 2;
	public static int MARK_INDICATOR = 1;
	
	SkeletonAnimation animation;
	int indicatorType;
	bool indicatorIsShowing = false;

	private void Start ()
	{
		InitAnimation ();
	}

	private void InitAnimation ()
	{
		if (animation == null) {
			animation = this.GetComponent<SkeletonAnimation> ();
		}
	}

	public void ShowExclamation ()
	{
		indicatorType = EXCLAMATION_INDICATOR;
		ShowIndicator ();	
	}

	public void ShowMark ()
	{
		indicatorType = MARK_INDICATOR;
		ShowIndicator ();	
	}

	/// <summary>
	/// Returns early while already showing, so a type set by ShowMark or ShowExclamation does not
	/// restart the running alert. The new type only changes the idle name picked on the next
	/// completion.
	/// </summary>
	private void ShowIndicator ()
	{
		if (indicatorIsShowing) {
			return;
		}

		InitAnimation ();

		indicatorIsShowing = true;
		this.animation.skeleton.SetToSetupPose ();
		this.animation.state.ClearTracks ();

		this.gameObject.SetActive (true);
		this.animation.state.SetAnimation (0, "Alert" + indicatorType, true);
		this.animation.state.Complete += SetIdleIndicator;
	}

	private void SetIdleIndicator (TrackEntry trackEntry = null)
	{
		if (!indicatorIsShowing) {
			return;
		}

		this.animation.state.SetAnimation (0, "Alert" + indicatorType + "_idle", false);
	}

	public void HideIndicator ()
	{
		InitAnimation ();

		indicatorIsShowing = false;

		this.gameObject.SetActive (false);
	}
}
