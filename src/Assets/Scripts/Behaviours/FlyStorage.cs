/*
 * Shows a warehouse-fill panel while flying item icons are on screen. AddIcon registers an icon
 * and shows the panel. BeforeDestroy unregisters it and refreshes the fill, then hides the panel
 * two seconds later if no icons remain, or at once in edit mode.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

using UnityEngine.UI;
using ProgressBar;

public class FlyStorage : MonoBehaviour {

	private ProgressBarBehaviour _progressBar;

	/// <summary>
	/// Keys are icon objects and values are item id and count; Add throws on a duplicate icon.
	/// </summary>
	public Dictionary<GameObject, KeyValuePair<int, int>> Icons = new Dictionary<GameObject, KeyValuePair<int, int>> ();

	void Awake()
	{
		_progressBar = transform.Find ("Image").GetComponent<ProgressBarBehaviour> ();
	}

	// Use this for initialization
	void Start () {
		UpdateProgress (true);
	}

	void OnDisable() {
		gameObject.SetActive (false);
	}

	public void AddIcon(GameObject icon, int item_id, int item_count)
	{
		Icons.Add (icon, new KeyValuePair<int, int>(item_id, item_count));
		gameObject.SetActive (true);
	}

	public void BeforeDestroy(GameObject icon)
	{
		if (Icons.ContainsKey (icon)) {
			Icons.Remove (icon);
		}
		if (GameManager.instance.background.isEditMode) {
			gameObject.SetActive (false);
		} else if (gameObject.activeSelf) {
			UpdateProgress ();
			// The coroutine is started by name, so stopping it by name restarts the two-second
			// countdown on each removal.
			StopCoroutine ("TryToClose");
			StartCoroutine ("TryToClose");
		}
	}

	public void UpdateProgress(bool initial = false)
	{
		// Capacity is specific_1 of the first warehouse's building config; for example, 30 items
		// of 120 fills 25%.
		int maxCount = GameConfiguration.GetBuilding(GameManager.instance.gameState.GetBuildingsByType (BuildingConfiguration.BUILDING_TYPE_WAREHOUSE) [0].building_id).specific_1;
		int currentItemsCount = GameManager.instance.gameState.GetWarehouseItemsCount();
		if (initial) {
			_progressBar.SetCurrentValue ((float)currentItemsCount/(float)maxCount * 100.0f);
		}
		_progressBar.SetMaximumTextValue(maxCount);
		_progressBar.SetCurrentTextValue(currentItemsCount);
		_progressBar.SetFillerSizeAsPercentage ((float)currentItemsCount/(float)maxCount * 100.0f);
	}

	private IEnumerator TryToClose()
	{
		yield return new WaitForSeconds (2.0f);
		if (Icons.Count == 0) {
			gameObject.SetActive (false);
		}
	}

}
