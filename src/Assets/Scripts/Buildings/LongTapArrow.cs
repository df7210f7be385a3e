/*
 * Keeps a UI arrow over a building's screen position each frame; ShowArrow binds a building and
 * activates the arrow, HideArrow deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LongTapArrow : MonoBehaviour 
{
	public Building building;
	private Animator animator;

	void Start()
	{
		animator = GetComponent<Animator> ();
	}

	void Update()
	{
		// The building must be assigned before the arrow is active, since Update reads it every
		// frame.
		Vector3 position = building.transform.position;

		Vector2 localPosition;

		RectTransformUtility.ScreenPointToLocalPointInRectangle(GameManager.instance.GUI.transform as RectTransform, Camera.main.WorldToScreenPoint(position), Camera.main, out localPosition);

		transform.localPosition = localPosition;
	}

	public void ShowArrow(Building building)
	{
		// While the arrow is already shown, a second call keeps the first building.
		if(gameObject.active)
			return;

		this.building = building;
		gameObject.SetActive(true);
	}

	public void HideArrow()
	{
		if(!gameObject.active)
			return;

		gameObject.SetActive(false);
	}
}
