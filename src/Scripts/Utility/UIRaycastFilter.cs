/*
 * Lets UI raycasts hit this element only where the screen point falls on its RectTransform plane
 * inside its 2D collider.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
{
	Collider2D _myCollider;
	RectTransform _rectTransform;

	void Awake()
	{
		_myCollider = GetComponent<Collider2D>();
		_rectTransform = GetComponent<RectTransform>();
	}

	public bool IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera)
	{
		Vector3 worldPoint = Vector3.zero;
		// When the point cannot be projected onto the rectangle's plane, this returns false and
		// the collider test is skipped.
		bool isRaycastLocationValid = RectTransformUtility.ScreenPointToWorldPointInRectangle(_rectTransform, screenPos, eventCamera, out worldPoint);

		if (isRaycastLocationValid)
		{
			isRaycastLocationValid = _myCollider.OverlapPoint(worldPoint);
		}

		return isRaycastLocationValid;
	}
}
