/*
 * Moves this object to follow a background, scaling its horizontal movement by coef but following
 * vertical movement one to one.
 */
using UnityEngine;

public class Parallax : MonoBehaviour {
	public BackgroundController background;
	public float width;
	public float offsetY;
	public float coef;

	private BoxCollider2D backgroundCollider;

	public void UpdatePosition() {
		if (backgroundCollider == null){
			backgroundCollider = background.gameObject.GetComponent<BoxCollider2D>();
		}
		// Example: with coef 0.5 and background x at 10, this gives 5 plus the collider offset.
		float x = background.transform.localPosition.x * coef + backgroundCollider.offset.x;
		float y = background.transform.localPosition.y + backgroundCollider.offset.y + offsetY;
		transform.localPosition = new Vector3(x, y);
	}
}
