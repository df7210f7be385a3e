/*
 * Tutorial comic overlay that takes two taps. The first tap reveals the child named Text. The
 * second destroys the overlay, schedules asset cleanup, advances the tutorial and plays the
 * current background sound.
 */
using UnityEngine;

public class Comix0 : MonoBehaviour {
	private GameObject _skipText;

	void Awake() {
		 _skipText = transform.Find("Text").gameObject;
	}

	public void ComixClick() {
		if (_skipText.activeSelf) {
			HideComix();
		} else {
			_skipText.SetActive(true);
		}	
	}

	public void HideComix() {
		GameObject.Destroy(this.gameObject);
		this.transform.SetParent(null);
		GameManager.instance.GUI.ScheduleRemovingUnusedAssets();
		GameManager.instance.TutorialEngine.Process();
		GameObject.Find("SoundPlayer").GetComponent<SoundPlayer>().currentBackground.Play();
	}
}
