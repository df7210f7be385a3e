/*
 * While a button is held in the dungeon, a hint panel loaded from Resources shows the localized
 * text for LocalizationKey and follows the button each frame until release. Pointer down creates
 * the panel only if none exists, Update moves it while isDown is true, and pointer up destroys it.
 * Outside the dungeon all three handlers return at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SmartLocalization;

[RequireComponent(typeof(Button))]
public class DungeonButtonWithHint : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public string LocalizationKey;
    /// <summary>
    /// Static, so one panel is shared by every instance of this component, and pointer down creates
    /// a panel only while this is null.
    /// </summary>
    private static GameObject _hintPanel;
    private Button _button;
    private RectTransform _selfRect;
    private RectTransform _hintRect;
    private bool isDown;

    public void Awake()
    {
        _button = GetComponent<Button>();
        _selfRect = GetComponent<RectTransform>();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!GameManager.instance.atDungeon)
            return;
        isDown = false;
        Destroy(_hintPanel);
        _hintPanel = null;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!GameManager.instance.atDungeon)
            return;
        isDown = true;
        if (_hintPanel == null)
        {
            _hintPanel = Instantiate(Resources.Load("HintPanel") as GameObject);
            _hintPanel.transform.SetParent(GameManager.instance.GUI.transform, false);
            _hintPanel.transform.Find("TextName").gameObject.SetActive(false);
            _hintPanel.transform.Find("TextDesc").GetComponent<Text>().text =
                LanguageManager.Instance.GetTextValue(LocalizationKey);
            _hintRect = _hintPanel.GetComponent<RectTransform>();
        }
    }

    private void Update()
    {
        if (!GameManager.instance.atDungeon)
            return;
        if (isDown && _hintPanel != null)
        {
            // Moves the panel right by half its own width and up 20 units from the button; for a
            // 300-wide panel that is 150 units right.
            Vector3 pos = gameObject.transform.position + new Vector3(_hintRect.sizeDelta.x / 2f, 20);
            pos.z = transform.position.z;
            _hintPanel.transform.position = pos;
        }
    }
}
