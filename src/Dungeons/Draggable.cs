/*
 * Lets an item in the scrolling bottom panel be dragged onto the game world with the first touch.
 * A touch that starts on the element begins a press, remembers the ScrollRect state and shows a
 * hint panel. Vertical movement past 10 units turns the press into a real drag. The original is
 * hidden, a clone follows the finger, scrolling stops, and CheckSwype applies the item to beds or
 * animals under the finger. Horizontal movement first blocks dragging so the list can scroll.
 * Releasing outside the bottom panel hands itemConfiguration to the panel's callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class Draggable : MonoBehaviour {

    public const string SWYPE_TYPE_CROP = "pl_c_i";
    /// <summary>
    /// Shared by all instances: set on every touch start and cleared after the first bed is
    /// processed in CheckSwype.
    /// </summary>
    public static bool IsInitialSwype = false;

    private bool _isDragged = false;
    private bool _hintPanelMovementEnabled = true;
    private bool _positionChanged = false;
    private bool _dragDisabled = false;
    private Vector2 _startMouseGlobalPosition = new Vector2();
    private GameObject _draggedImage = null;

    private bool _rememberedScrollRectState = false;

    
    public GameObject hintPanel = null;

    public object itemConfiguration;
    public Building building;
    public bool IsDisabled = false;
    public bool SwypeBeds; public string SwypeBedType;
    public bool SwypeAnimals; public string SwypeAnimalsType;


    void Update() {
        if (_isDragged) {

            Vector2 mousePos = Helpers.GetGlobalGUIMousePosition();

            if(!IsDisabled) {

                if(!_dragDisabled) {
                    // _positionChanged latches, so once started the drag continues regardless of
                    // position. For example, a start y of 100 and a current y of 115 give a
                    // difference of 15, which is over 10, so the drag begins.
                    if(_positionChanged || Mathf.Abs(mousePos.y - _startMouseGlobalPosition.y) > 10) {
                        HideHintPanel();
                        _positionChanged = true;
                        GetComponentInParent<ScrollRect>().enabled = false;
                        GetComponent<Image>().enabled = false;
                        transform.Find("Text").GetComponent<Text>().enabled = false;
                        if(_draggedImage == null) {
                            // Cloned only once per drag, then reparented to the GUI root so it is
                            // no longer laid out inside the scrolling list.
                            _draggedImage = GameObject.Instantiate(gameObject, transform.parent);
                            _draggedImage.GetComponent<Image>().enabled = true;
                            _draggedImage.transform.SetParent(GameManager.instance.GUI.gameObject.transform);
                        }
                        _draggedImage.transform.localPosition = mousePos;
                        CheckSwype();
                    }
                }

                // Only checked after the vertical test, so if both axes pass 10 in the same frame
                // the drag wins. It is skipped once DisableHintPanelMovement has been called.
                if(_hintPanelMovementEnabled && !_positionChanged && Mathf.Abs(mousePos.x - _startMouseGlobalPosition.x) > 10) {
                    _dragDisabled = true;
                }

            }
            
            // update Hint panel position only if it wasn't moved from building
            if(!_positionChanged) {
                UpdateHintPanelPosition();
            }
        }

        // Only the first touch is read; mouse input does not start or end a drag.
        bool touchBegan = false;
        bool touchEnded = false;
        if (Input.touchCount > 0) {
            Touch touch = Input.GetTouch(0);
            touchBegan = touch.phase == TouchPhase.Began;
            touchEnded = touch.phase == TouchPhase.Ended;
        }

        // Requires the tutorial to allow this element and the element to be the topmost GUI hit.
        if (touchBegan && GameManager.instance.TutorialEngine.CanClick(gameObject) && Helpers.CheckIfGUIElementTouchedFirst(gameObject)) {
            GameManager.instance.GUI.CurrentDraggable = this;
            // Saved because the drag disables the ScrollRect; it is restored on release.
            _rememberedScrollRectState = GetComponentInParent<ScrollRect>().enabled;
            GameManager.instance.GUI.AnyGUIElementIsDragged = true;
            _isDragged = true;
            _positionChanged = false;

            _dragDisabled = false;
            _startMouseGlobalPosition = Helpers.GetGlobalGUIMousePosition();

            GameManager.instance.TutorialEngine.Process();
            ShowHintPanel();

            IsInitialSwype = true;
        }

        if (touchEnded && _isDragged) {
            GameManager.instance.GUI.CurrentDraggable = null;
            HideHintPanel();

            _isDragged = false;
            GameManager.instance.GUI.AnyGUIElementIsDragged = false;

            // restore draggable elements appearance
            GetComponentInParent<ScrollRect>().enabled = _rememberedScrollRectState;
            GetComponent<Image>().enabled = true;
            transform.Find("Text").GetComponent<Text>().enabled = true;

            if(_draggedImage != null) {
                // A clone exists only if the press became a real drag, so a plain tap never
                // applies the item.
                Destroy(_draggedImage.gameObject);

                // choose item
                if(!Helpers.CheckIfGUIElementTouched(GameManager.instance.GUI.Panels["BottomItemsPanel"])) {

                    // Animal buildings accept only animal configurations and redraw their animal
                    // items afterwards. Any other building, or a null building, accepts any
                    // configuration.
                    if(building is AnimalBuilding == false || (building is AnimalBuilding && itemConfiguration is AnimalConfiguration)) {
                        GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<BottomPanel>().InvokeCallback(itemConfiguration);

                        if(building is AnimalBuilding) {
                            GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<BottomPanel>().DrawAnimalsItems();
                        }
                    }
                }
                
            }

            GameManager.instance.TutorialEngine.Process();
        }
    }

	/// <summary>
	/// Clear resets _isDragged only when a clone exists; a press that never became a drag is
	/// released from the global flag here.
	/// </summary>
	void OnDisable () {
		Clear ();
		if(_isDragged) {
			GameManager.instance.GUI.AnyGUIElementIsDragged = false;
		}
	}

    private void ShowHintPanel() {
        // Items without a configuration show no hint.
        if(itemConfiguration == null) {
            return;
        }
        hintPanel.GetComponent<RecipeHintPanel>().Init(itemConfiguration, building);

        // Forced, so the panel is placed once even when hint movement is disabled.
        UpdateHintPanelPosition(true);
    }

    private void HideHintPanel() {
        hintPanel.SetActive(false);
    }

    public void DisableHintPanelMovement() {
        _hintPanelMovementEnabled = false;
    }

    private void UpdateHintPanelPosition(bool force = false) {
        if(!force && !_hintPanelMovementEnabled) {
            return;
        }
        // The item's position is converted into BottomItemsPanel space and the hint panel keeps
        // its own y, so it follows horizontally only.
        Vector2 pos = Helpers.ConvertLocalGUIPointInObjectToOtherObject(gameObject.transform.parent, gameObject.transform.localPosition, GameManager.instance.GUI.Panels["BottomItemsPanel"].gameObject);
        pos.y = hintPanel.transform.localPosition.y;
        hintPanel.transform.localPosition = pos;
    }

    public void Clear() {
        Debug.Log("Clear draggable");
        if(_draggedImage != null)	{
            Destroy(_draggedImage.gameObject);
            _draggedImage = null;
            _isDragged = false;
            GameManager.instance.GUI.AnyGUIElementIsDragged = false;
        }
    }

    /// <summary>
    /// Bed and animal swiping are mutually exclusive; setting one clears the other.
    /// </summary>
    public void SetSwypeBeds(bool value, string type = SWYPE_TYPE_CROP) {
        SwypeBeds = true;
        SwypeBedType = type;
        SwypeAnimals = false;
    }

    public void SetSwypeAnimals(bool value, string type = "") {
        SwypeBeds = false;
        SwypeAnimals = true;
        SwypeAnimalsType = type;
    }

    /// <summary>
    /// Runs every frame of an active drag and applies the item to whatever world objects lie under
    /// the touch.
    /// </summary>
    public void CheckSwype() {

        if(!SwypeBeds && !SwypeAnimals) return;

        // With no touch the lookup uses the world origin.
        Vector3 mousePos = Vector3.zero;

        if (Input.touchCount > 0) {
            var touch = Input.GetTouch(0);
            mousePos = Camera.main.ScreenToWorldPoint(touch.position);
        }

        var touchedObjects = GameManager.instance.background.GetAllTouchedObjects(mousePos);
        if (touchedObjects == null) return;

        foreach (var touchedObject in touchedObjects) {
            var script = touchedObject.GetComponent<Building>();
            var animScript = touchedObject.GetComponent<AnimalCollideCatcher>();

            if(SwypeBeds && script is BedBuilding) {
                // During the initial swipe with a building pulsing, only that building accepts.
                // With nothing pulsing, or after the first bed is processed, any bed accepts.
                if((IsInitialSwype && Building.CurrentlyPulsingBuilding == script) || 
                   (!IsInitialSwype || Building.CurrentlyPulsingBuilding == null)) {
                    // Seeds pass their id; any other item passes 0.
                    script.ProcessTouch(true, SwypeBedType, itemConfiguration is SeedConfiguration ? ((SeedConfiguration)itemConfiguration).id : 0);
                    IsInitialSwype = false;
                }
            } else if(SwypeAnimals && SwypeAnimalsType != string.Empty && animScript != null) {
                AnimalConfiguration config = GameConfiguration.GetAnimal(animScript.animal.userAnimal.animal_id);
                if (SwypeAnimalsType == config.image || SwypeAnimalsType == config.SwypeIconName) {
                    animScript.animal.OnClick(true, SwypeAnimalsType);
                    GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<BottomPanel>().CheckAnimalsButtons();
                }
            }
        }
    }
}
