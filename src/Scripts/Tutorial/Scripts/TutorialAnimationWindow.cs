/*
 * Shows exactly one of three tutorial animation children, chosen by the integer payload given to
 * Init after Awake has found the children by name. Any other payload leaves their active states
 * unchanged.
 */
using UnityEngine;

public class TutorialAnimationWindow : Window
{
	// Animation Declarations
	private GameObject _plant;
	private GameObject _crop;
	private GameObject _feed;

	// Use this for initialization
	void Awake ()
	{
		_plant = transform.Find("TutuorAnimPlant").gameObject;
		_crop = transform.Find("TutuorAnimHarvest").gameObject;
		_feed = transform.Find("TutuorAnimFeed").gameObject;
	}

	public override void Init(object payload, System.Action callback) {
		base.Init(payload, callback);
    // Only a boxed int selects an animation; other payloads still run base.Init but change no
    // child.
    if (payload is int) {
		switch ((int)payload) 
		{
				case STATE_PLANT:
						_plant.SetActive(true);
						_crop.SetActive(false);
						_feed.SetActive(false);
						break;
				case STATE_CROP:
						_crop.SetActive(true);
						_plant.SetActive(false);
						_feed.SetActive(false);
						break;
				case STATE_FEED:
						_feed.SetActive(true);
						_plant.SetActive(false);
						_crop.SetActive(false);
						break;
			}
		}
	}

	public const int STATE_PLANT = 1; 
	public const int STATE_CROP = 2; 
	public const int STATE_FEED = 3; 
}
