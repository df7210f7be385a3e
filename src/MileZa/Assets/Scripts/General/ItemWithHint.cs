/*
 * Shows a hint panel while a touch is held on this GUI element and removes it when the touch ends
 * or the element is disabled. The text comes from whichever source is set first: a configuration
 * object from Init, then a title and description pair from Init, then LocalizationKey. When a
 * touch begins, Update builds a fresh panel from the HintPanel resource under the game manager's
 * GUI, fills in the text, makes it transparent and starts PositionHint. At the end of the frame,
 * PositionHint makes the panel opaque and moves it around the element until all four corners are
 * on screen. The panel is held in a static field, so a new hint from any instance replaces the
 * current one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System.Linq;

public class ItemWithHint : MonoBehaviour {

	/// <summary>
	/// Handled as an ItemConfiguration, AnimalConfiguration or BuildingConfiguration; any other
	/// type leaves the panel text as the prefab has it.
	/// </summary>
	private object _itemConfiguration;
	private RectTransform _rect;
	private string _hintTitle;
	private string _hintDesc;
	/// <summary>
	/// Shared by every instance, so only one hint panel exists at a time.
	/// </summary>
	private static GameObject _hintPanel;
	public string LocalizationKey;

	// Update is called once per frame
	void Update () {
		// Instances with no hint source skip touch handling entirely, including the touch-end
		// cleanup below.
		if (_itemConfiguration == null && _hintDesc == null && string.IsNullOrEmpty(LocalizationKey))
			return;

		bool touchDown = false;
		bool touchUp = false;
		// Only the first touch is read, and each flag is true only on the frame that phase occurs.
		if (Input.touchCount > 0)
		{
			Touch t = Input.GetTouch (0);
			touchDown = t.phase == TouchPhase.Began;
			touchUp = t.phase == TouchPhase.Ended;
		}
		if (touchDown && Helpers.CheckIfGUIElementTouchedFirst(this.gameObject)) {
			// Stopped first so that only one positioning coroutine from this instance acts on the
			// new panel.
			this.StopCoroutine ("PositionHint");
			if (_hintPanel != null) {
				Destroy (_hintPanel);
				_hintPanel = null;
			}
			_hintPanel = Instantiate (Resources.Load ("HintPanel") as GameObject);
			// Passing false keeps the prefab's local layout under the GUI root.
			_hintPanel.transform.SetParent (GameManager.instance.GUI.transform, false);
			// The name line starts visible on each new panel; the branches below may hide it.
			_hintPanel.transform.Find ("TextName").gameObject.SetActive (true);
			if (_itemConfiguration != null) {
				if (_itemConfiguration is ItemConfiguration) {
					ItemConfiguration itemConfiguration = (_itemConfiguration as ItemConfiguration);
					_hintPanel.transform.Find ("TextName").GetComponent<Text> ().text = GameConfiguration.GetTranslation(itemConfiguration.name);
					_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().text = GameConfiguration.GetTranslation(itemConfiguration.description);
				} else if (_itemConfiguration is AnimalConfiguration) {
					AnimalConfiguration animalConfiguration = (_itemConfiguration as AnimalConfiguration);
					_hintPanel.transform.Find ("TextName").GetComponent<Text> ().text = GameConfiguration.GetTranslation(animalConfiguration.name);
					_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().text = string.Empty;
				} else if (_itemConfiguration is BuildingConfiguration) {
					BuildingConfiguration buildingConfiguration = (_itemConfiguration as BuildingConfiguration);
					_hintPanel.transform.Find ("TextName").GetComponent<Text> ().text = GameConfiguration.GetTranslation(buildingConfiguration.name);
					_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().text = GameConfiguration.GetTranslation(buildingConfiguration.description);
				}
			} else if (_hintDesc != null) {
				// A null title hides the name line, but an empty title leaves it shown and blank.
				if (_hintTitle != null)
					_hintPanel.transform.Find ("TextName").GetComponent<Text> ().text = _hintTitle;
				else
					_hintPanel.transform.Find ("TextName").gameObject.SetActive(false);
				_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().text = _hintDesc;
			} else {
				_hintPanel.transform.Find ("TextName").gameObject.SetActive(false);
				_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().text = LanguageManager.Instance.GetTextValue(LocalizationKey);
			}
			// The background and both texts get zero alpha, so the panel stays unseen at its
			// prefab position until PositionHint places it.
			_hintPanel.GetComponent<Image>().color = new Color(_hintPanel.GetComponent<Image>().color.r,
					_hintPanel.GetComponent<Image>().color.g,
					_hintPanel.GetComponent<Image>().color.b,
					0
			);
			_hintPanel.transform.Find ("TextName").GetComponent<Text> ().color = new Color(_hintPanel.transform.Find ("TextName").GetComponent<Text> ().color.r,
					_hintPanel.transform.Find ("TextName").GetComponent<Text> ().color.g,
					_hintPanel.transform.Find ("TextName").GetComponent<Text> ().color.b,
					0
			);
			_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().color = new Color(_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().color.r,
					_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().color.g,
					_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().color.b,
					0
			);
			// Started by name so that the StopCoroutine("PositionHint") calls can stop it.
			this.StartCoroutine ("PositionHint");
		}
		// Any touch end removes the shared panel, even one opened by another instance.
		if (touchUp) {
			this.StopCoroutine ("PositionHint");
			if (_hintPanel != null) {
				Destroy (_hintPanel);
				_hintPanel = null;
			}
		}
	}

	/// <summary>
	/// Destroys the shared panel even when another instance created it.
	/// </summary>
	void OnDisable() {
		if (_hintPanel != null) {
			Destroy (_hintPanel);
			_hintPanel = null;
		}
	}

	/// <summary>
	/// Leaves any earlier title and description in place, but a non-null configuration takes
	/// precedence over them in Update. A null rect makes PositionHint use this object's own
	/// RectTransform.
	/// </summary>
	public void Init(object itemConfiguration, RectTransform rect) {
		_itemConfiguration = itemConfiguration;
		_rect = rect;
	}

	/// <summary>
	/// Clears the configuration so the text pair is used; a null text falls through to
	/// LocalizationKey.
	/// </summary>
	public void Init(string title, string text, RectTransform rect) {
		_itemConfiguration = null;
		_hintTitle = title;
		_hintDesc = text;
		_rect = rect;
	}


	private IEnumerator PositionHint() {
		yield return new WaitForEndOfFrame ();
		if (_hintPanel != null) {
			Image hintBkg = _hintPanel.GetComponent<Image> ();
			hintBkg.color = new Color (_hintPanel.GetComponent<Image> ().color.r,
				_hintPanel.GetComponent<Image> ().color.g,
				_hintPanel.GetComponent<Image> ().color.b, 1f);
			Text textName = _hintPanel.transform.Find ("TextName").GetComponent<Text>();
			textName.color = new Color (_hintPanel.transform.Find ("TextName").GetComponent<Text> ().color.r,
				_hintPanel.transform.Find ("TextName").GetComponent<Text> ().color.g,
				_hintPanel.transform.Find ("TextName").GetComponent<Text> ().color.b, 1f);
			Text textDesc = _hintPanel.transform.Find ("TextDesc").GetComponent<Text>();
			textDesc.color = new Color (_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().color.r,
				_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().color.g,
				_hintPanel.transform.Find ("TextDesc").GetComponent<Text> ().color.b, 1f);

			// Try in different positions
			Vector3[] corners = new Vector3[4];

			if (_rect == null)
				_rect = this.gameObject.GetComponent<RectTransform>();
			
			// Local corners are bottom-left, top-left, top-right, bottom-right. Example: a 100x40
			// rect with a centered pivot gives (-50,-20), (-50,20), (50,20), (50,-20).
			_rect.GetLocalCorners(corners);

			// Middle of the bottom edge, which is (0,-20) in the example. It is paired with pivot
			// (0.5,1), so the panel hangs below the element.
			var topCenter = new Vector3((corners[1].x + corners[2].x)/2, corners[0].y, corners[0].z);
			// Middle of the top edge, (0,20) in the example. With pivot (0.5,0) the panel sits
			// above the element.
			var bottomCenter = new Vector3((corners[1].x + corners[2].x)/2, corners[1].y, corners[0].z);
			var leftCenter = new Vector3(corners[0].x, (corners[0].y + corners[1].y)/2, corners[0].z);
			var rightCenter = new Vector3(corners[2].x, (corners[0].y + corners[1].y)/2, corners[0].z);

			var points = new List<Vector3>{ bottomCenter, topCenter, leftCenter, rightCenter,
										corners[0], corners[1], corners[2], corners[3]
										};
			// Each pivot places the panel outside its point. The order is above, below, left and
			// right, then diagonally beyond the bottom-left, top-left, top-right and bottom-right
			// corners.
			var pivots = new List<Vector2>{new Vector2(0.5f, 0f), new Vector2(0.5f, 1f), new Vector2(1f, 0.5f), new Vector2(0f, 0.5f),
										new Vector2(1f, 1f), new Vector2(1f, 0), new Vector2(0f, 0), new Vector2(0f, 1f)
										};
			Rect screenBounds = new Rect (0, 0, Screen.width, Screen.height);  // Screen space bounds (assumes camera renders across entire screen)

			// Use the first one that's fully onscreen
			for (int i = 0; i < points.Count; i++)
			{
				_hintPanel.GetComponent<RectTransform>().pivot = pivots[i];
				// Points are local to _rect. Adding its localPosition moves them into its parent's
				// space before they are converted into the GUI object's space.
				_hintPanel.transform.localPosition = Helpers.ConvertLocalGUIPointInObjectToOtherObject(_rect.transform.parent, points[i] + _rect.transform.localPosition, GameManager.instance.GUI.gameObject);
				// Get the corners of the menu's rect transform
				Vector3[] tempCorners = new Vector3[4];
				_hintPanel.GetComponent<RectTransform>().GetWorldCorners(tempCorners);

				// Check if the menu is fully visible
				int visibleCorners = tempCorners.Select(t => Camera.main.WorldToScreenPoint(t)).Count(tempScreenSpaceCorner =>  // For each corner, transform it into screen space and check how many times it's contained in the screen's bounds
					screenBounds.Contains(tempScreenSpaceCorner));
				// If no candidate fits, the loop ends with the last one, past the bottom-right
				// corner, still applied.
				if (visibleCorners == 4)
					break;
			}
		}
	}

}
