/*
 * Sets up a button that opens the dungeon teaser window and a label showing the elevator level;
 * Check shows or hides it by user level and a remembered tutorial step.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class which represent button in dungeon shows when dungeon unavailable (before level 8)
/// </summary>
public class ElevatorIndicator : MonoBehaviour
{
    private Button _button;
    private Text _label;

	// Use this for initialization
	void Awake ()
	{
	    _button = GetComponent<Button>();
        _button.onClick.AddListener(OnClick);
        // The child path must exist, or GetComponent is called on null.
        _label = transform.Find("Hero/HeroTimer").GetComponent<Text>();
	}

    void Start()
    {
        _label.text = string.Format(LanguageManager.Instance.GetTextValue("gui_elevator_coundown"), ElevatorBuilding.ELEVATOR_LEVEL);
    }

    private void OnClick()
    {
        GameManager.instance.GUI.showWindow("TeaserDungeon");
    }

    public void Check()
    {
        var level = GameManager.instance.gameState.getUserLevel(-1, false);
        // Visible only from the half-up level up to, but not including, the elevator level.
        gameObject.SetActive(level >= ElevatorBuilding.ELEVATOR_HALF_UP_LEVEL && level<ElevatorBuilding.ELEVATOR_LEVEL && GameManager.instance.gameState.RememberedTutorialsSteps.Contains("Tutorial_22_1"));
    }
}
