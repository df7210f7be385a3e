/*
 * Drives the scrollable, zoomable farm map. Each frame, Update reads one- or two-finger touch
 * input and does three things: it pans the background transform, pinch-zooms the main orthographic
 * camera, and routes taps to buildings, animals, extensions or the background. Panning includes
 * edge auto-scroll while a building is dragged and decaying inertia after release. Taps are
 * resolved through GetTouchObject, which raycasts at the touch point and picks one object by
 * category and lowest y. In edit modes the picked building lives in currentlySelected, and GUI
 * panels place, discard, store, rotate or delete it through public methods; placing, discarding,
 * storing and deleting also clear it and refresh the edit buttons. After every map move,
 * fixCameraPosition clamps the background and then updateConnectedObjects realigns the grid, gates
 * and parallax layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

using SmartLocalization;

// Attach this to the scene in placeholder 03 to get a zoom in/out and move around.
public class BackgroundController : MonoBehaviour {
  /// <summary>
  /// World-space distance, checked separately in x and y, under which the finger still counts as
  /// resting at its touch-down point. It separates taps from drags when hiding panels, walking the
  /// girl and placing a building on tap.
  /// </summary>
  private const float ACCEPTED_DELTA = 0.3f;
    
  /// <summary>
  /// Set once a long press has switched a building into edit mode, so the long-press check cannot
  /// fire again until the finger lifts.
  /// </summary>
  private bool isLongTap = false;
  /// <summary>
  /// Time.time and world position recorded at touch-down; the long-press timer and its movement
  /// limit are measured from these.
  /// </summary>
  private float mouseDownTime;
  private Vector3 mouseDownPosition;

  /// <summary>
  /// Building types that edit-mode touches ignore outside craft mode, and that long presses never
  /// pick. Membership is tested with IndexOf, so order does not matter.
  /// </summary>
  [NonSerialized] public List<int> notMovableBuildigs = new List<int> { 0, BuildingConfiguration.BUILDING_TYPE_BERTH, BuildingConfiguration.BUILDING_TYPE_DESK, BuildingConfiguration.BUILDING_TYPE_MINE, BuildingConfiguration.BUILDING_TYPE_AIRPORT, BuildingConfiguration.BUILDING_TYPE_GOOD_STALL, BuildingConfiguration.BUILDING_TYPE_TRASH, BuildingConfiguration.BUILDING_TYPE_EVENT, BuildingConfiguration.BUILDING_TYPE_ELEVATOR };
  /// <summary>
  /// At a friend's farm, interact-mode building clicks go through only for types in this list.
  /// </summary>
  [NonSerialized] public List<int> friendClickableBuildings = new List<int> { BuildingConfiguration.BUILDING_TYPE_BERTH, BuildingConfiguration.BUILDING_TYPE_ELEVATOR };
    
  [Header ("Editor variables")]
  public GameObject gridLayer;
  /// <summary>
  /// Added to the background position in updateConnectedObjects so the grid layer moves with the
  /// map.
  /// </summary>
  public Vector3 gridOffset;

  /// <summary>
  /// Instantiated only when running in the editor; the copy is then moved each frame to the touch
  /// point mapped through the grid.
  /// </summary>
  public GameObject followingGridPrefab;

  public Parallax parallax2;
  public Parallax parallax3;
  public Gates gates;
  /// <summary>
  /// Reapplied as the gates' local position on every updateConnectedObjects call.
  /// </summary>
  public Vector3 gatesPosition;

  public Girl girl;
  public Vector2 girlStartPosition;

  /// <summary>
  /// Position handed to girl.MoveToFreePlace in Start.
  /// </summary>
  Vector2 GIRL_START_POSITON = new Vector2(Mathf.RoundToInt(47) + 0.0f, Mathf.RoundToInt(30));

  /// <summary>
  /// Building picked up in edit mode; placing, discarding, storing, deleting and
  /// putDownSelectedBuilding reset it to null.
  /// </summary>
  [HideInInspector] public Building currentlySelected;
  /// <summary>
  /// Set only while the finger holds the already selected, raised building; cleared on touch-up and
  /// whenever a GUI window is open.
  /// </summary>
  [HideInInspector] public Building currentlyDragging;
  /// <summary>
  /// Iso offset from the touch point to the dragged building's left corner. It lets the building
  /// keep the spot where it was grabbed instead of snapping its corner under the finger.
  /// </summary>
  [HideInInspector] public Vector3 currentlyDraggingOffset;

  /// <summary>
  /// True from a touch-down (unless the tutorial disables manual scrolling) until touch-up or a
  /// second finger. Inertia runs only while it is false.
  /// </summary>
  private bool isMouseDownForScroll;
  /// <summary>
  /// Last world point used for incremental panning; it is advanced each frame so each frame applies
  /// only the latest delta.
  /// </summary>
  private Vector3 mouseDownForScroll;
  private GameObject followingObject;
  /// <summary>
  /// Local and iso positions of the selected building when it was picked; discarding an edit
  /// restores both.
  /// </summary>
  private Vector3 currentBuildingStartPosition;
  private Vector3 currentBuildingStartIsoPosition;
  /// <summary>
  /// World point of the touch-down that started scrolling, used by the tap-versus-drag tests.
  /// </summary>
  private Vector3 startMousePosition;

  /// <summary>
  /// Screen positions of the single touch this frame and last frame; their difference feeds the
  /// scroll velocity. With no single touch, currentTouchPosition keeps its last value.
  /// </summary>
  private Vector3 currentTouchPosition;
  private Vector3 previousTouchPosition;

  /// <summary>
  /// Becomes true once the finger travels more than ACCEPTED_DELTA from touch-down. It suppresses
  /// building, animal and extension clicks on release, and ResetScrollVariables clears it.
  /// </summary>
  bool _wasMoved = false;

  [Header ("Other variables")]
  public float scrollSpeed = 1.15f;
  public float minZoom = 3f;
  public float minZoomCraft = 4.4f;
  public float maxZoom = 10f;
  public float moveSpeed = 0.05f;
  /// <summary>
  /// The arrow hint appears LONG_TAP_DELAY seconds after touch-down; selection happens after both
  /// values together, 0.2 + 0.35 = 0.55 s with the defaults.
  /// </summary>
  public float LONG_TAP_DELAY = 0.2f;
  public float LONG_TAP_TIME = 0.35f;

  /// <summary>
  /// Becomes true at the end of Start, just before GameManager.CheckReady is called.
  /// </summary>
  public bool IsReady {
    get {
      return _isReady;
    }
  }

  bool _isReady = false;

  /// <summary>
  /// Previous positions of the two pinch fingers. Zero means there was no previous two-finger
  /// frame, which blocks zooming on the first such frame.
  /// </summary>
  Vector2 prevTouchPositionZero = Vector2.zero;
  Vector2 prevTouchPositionOne = Vector2.zero;

  [HideInInspector]
  private Dictionary<float, GameObject> _depthObjects = new Dictionary<float, GameObject>();
  [HideInInspector]
  private Dictionary<float, GameObject> _animalObjects = new Dictionary<float, GameObject>();
  [HideInInspector]
  private Dictionary<float, GameObject> _buildingObjects = new Dictionary<float, GameObject>();
  [HideInInspector]
  private Dictionary<float, GameObject> _extensionObjectts = new Dictionary<float, GameObject>();
  [HideInInspector]
  private Dictionary<float, GameObject> _finalizeObjects = new Dictionary<float, GameObject>();
  [HideInInspector]
  private List<GameObject> _allDepthObjects = new List<GameObject> ();

  /// <summary>
  /// Object under the finger at touch-down. A release acts on an object only if that same object is
  /// under the finger, so sliding onto another object does not click it.
  /// </summary>
  GameObject _touchedDownObject = null;

  /// <summary>
  /// Craft mode counts as an edit mode for every check in this class.
  /// </summary>
  public bool isEditMode { get { return (GameManager.instance.GUI.currentGameMode == MainGUI.GAME_MODE_EDIT ||
                                         GameManager.instance.GUI.currentGameMode == MainGUI.GAME_MODE_CRAFT); } }



  // On Awake()
  void Awake () {
    // Registers this controller and creates a new LocationController. The location then builds the
    // grid (craft mode only), blocked cells, buildings, extensions and extension availability, in
    // that order.
    GameManager.instance.background = this;
    GameManager.instance.location = new LocationController();
    if (GameManager.instance.GUI.currentGameMode == MainGUI.GAME_MODE_CRAFT) {
      GameManager.instance.location.drawGrid();
    }
    GameManager.instance.location.fillBlockCells();
    GameManager.instance.location.placeBuildings();
    GameManager.instance.location.placeExtensions();
    GameManager.instance.location.SetExtensionsAvaliability();
  }

  // On Start()
  void Start () {
    
    // in edit mode use a copy of an existing grid prefab
    if (UnityEngine.Application.isEditor && followingGridPrefab != null) {
      // The copy is parented to the grid layer, so it moves with it when updateConnectedObjects
      // shifts the grid.
      followingObject = Instantiate(followingGridPrefab);
      followingObject.transform.parent = gridLayer.transform;
    }
    
    // Aligns the grid, gates and parallax with the background before the gates update their
    // positions and the girl is placed.
    updateConnectedObjects();
    gates.UpdatePositions();

    girl.MoveToFreePlace(GIRL_START_POSITON);

    // Set before CheckReady so the manager sees this controller as ready when it checks.
    _isReady = true;
    GameManager.instance.CheckReady();
  }

  // On Update()
  void Update () {
    // While any GUI window is visible, dragging and scrolling are dropped and the rest of Update
    // is skipped, so the map stays still under the window.
    if (GameManager.instance.GUI.AnyWindowIsVisible()) {
      currentlyDragging = null;
      isMouseDownForScroll = false;
      return;
    }

    // With anything but one touch, worldMousePosition stays at zero and the grid conversions below
    // run on that point.
    Vector3 worldMousePosition = Vector3.zero;
    bool moreThanOneTouches = false;

    previousTouchPosition = currentTouchPosition;

    if (Input.touchCount == 1) {
      Touch touch = Input.GetTouch(0);
      currentTouchPosition = touch.position;
      worldMousePosition = Camera.main.ScreenToWorldPoint(touch.position);
    } else if (Input.touchCount == 2) {
      moreThanOneTouches = true;
    }
      
    // Converts the touch into the grid layer's iso coordinates, then maps that iso point back to
    // world space as rawMousePosition.
    Vector3 isoMousePosition = Grid.scrToIso(gridLayer.transform.InverseTransformPoint(worldMousePosition));
    Vector3 rawMousePosition = gridLayer.transform.TransformPoint(Grid.isoToScr(isoMousePosition));

    if (followingObject != null) {
      followingObject.transform.position = rawMousePosition;
    }

    // Edge auto-scroll while dragging. The edge band is a tenth of the screen width on both axes,
    // and each frame in the band moves the map by moveSpeed times the camera size. Example: 0.05 ×
    // 5 = 0.25 units per frame; at the left edge x grows, so the map slides right.
    if (currentlyDragging != null) {
      int bounds = Screen.width / 10;
      float moveMagnifier = moveSpeed * Camera.main.orthographicSize;

      bool leftScroll =   (currentTouchPosition.x < bounds);
      bool rightScroll =  (Screen.width - currentTouchPosition.x < bounds);
      bool topScroll =    (currentTouchPosition.y < bounds);
      bool bottomScroll = (Screen.height - currentTouchPosition.y < bounds);

      Vector3 viewDelta = new Vector3();
      if (leftScroll)   viewDelta.x += moveMagnifier;
      if (rightScroll)  viewDelta.x -= moveMagnifier;
      if (topScroll)    viewDelta.y += moveMagnifier;
      if (bottomScroll) viewDelta.y -= moveMagnifier;

      this.transform.position += viewDelta;

      // The target point is the touch plus the grab offset. The building is then shifted back by
      // its left corner's local position so that corner lands on the target point.
      Vector3 rawDraggingPosition = gridLayer.transform.TransformPoint(Grid.isoToScr(isoMousePosition + currentlyDraggingOffset));

      // drag the part of a building that is currently closest to the touched point
      currentlyDragging.transform.position = rawDraggingPosition - currentlyDragging.leftCorner.transform.localPosition;
      currentlyDragging.setIsoPosition(isoMousePosition + currentlyDraggingOffset);

      currentlyDragging.setAvailability();

      // Reads currentlySelected; dragging only starts on the selected building, so both refer to
      // the same object.
      GameManager.instance.GUI.editMode.buttonSave.interactable = currentlySelected.canBePlaced;
      GameManager.instance.GUI.editMode.buttonEnd.interactable = currentlySelected.canBePlaced;

      currentlyDragging.GetComponent<DepthPositioner>().updatePositions();
      currentlyDragging.updateBuilding();

      fixCameraPosition();
      updateConnectedObjects();
    } else if (isMouseDownForScroll && !moreThanOneTouches) {
      DG.Tweening.DOTween.Kill(Camera.main, false);
      DG.Tweening.DOTween.Kill(transform, false);
      
      // Velocity in screen pixels per second, smoothed with 0.8 weight on the new sample. Example:
      // 12 px in a 0.02 s frame gives 600; with a previous value of 100 the result is 0.8 × 600 +
      // 0.2 × 100 = 500.
      float deltaMaginitudeX = Math.Abs(previousTouchPosition.x - currentTouchPosition.x);
      float velocityX = deltaMaginitudeX / Time.deltaTime;
      scrollDirectionX = (currentTouchPosition.x > previousTouchPosition.x) ? 1 : -1;
      scrollVelocityX = 0.8f * velocityX + 0.2f * scrollVelocityX;

      
      float deltaMaginitudeY = Math.Abs(previousTouchPosition.y - currentTouchPosition.y);
      float velocityY = deltaMaginitudeY / Time.deltaTime;
      scrollDirectionY = (currentTouchPosition.y > previousTouchPosition.y) ? 1 : -1;
      scrollVelocityY = 0.8f * velocityY + 0.2f * scrollVelocityY;

      // Panels are hidden only once the finger has left the tap zone around touch-down.
      bool isFirstTap = (Math.Abs(startMousePosition.x - worldMousePosition.x) <  ACCEPTED_DELTA && Math.Abs(startMousePosition.y - worldMousePosition.y) <  ACCEPTED_DELTA);

      if (!isFirstTap) {
        if (GameManager.instance.GUI.CanHidePanels()) {
          GameManager.instance.GUI.HideAllPanels(false, true);
        }
      }

      // The map follows the world-space finger delta since last frame, then the anchor moves to
      // the current point.
      this.transform.position += (worldMousePosition - mouseDownForScroll);
      mouseDownForScroll = worldMousePosition;



      if (Vector3.Distance(startMousePosition, worldMousePosition) > ACCEPTED_DELTA) {
        _wasMoved = true;
      }

      fixCameraPosition();
      updateConnectedObjects();
    }

    // Inertial scroll
    if (!isMouseDownForScroll) {
      // Inertia runs after release while either smoothed velocity exceeds 20. When inertiaRemain
      // runs out, it is refilled, scrollVelocityX is zeroed and the rest of Update is skipped for
      // this frame.
      if (scrollVelocityX > 20.0f || scrollVelocityY > 20.0f) {

        if (inertiaRemain > 0)
          inertiaRemain -= Time.deltaTime;
        else {
          inertiaRemain = inertiaDuration;
          scrollVelocityX = 0;
          scrollDirectionY = 0;
          return;
        }


        Vector3 newPosition = this.transform.position;
        // Per-frame step is direction × Lerp(v, 0, dt / duration) / 100 × dt. Example: v = 500, dt
        // = 0.02, duration 1 gives Lerp 490, then 4.9, then a 0.098-unit move. Both velocities
        // then decay by 0.9 per frame.
        float ratio = Time.deltaTime / inertiaDuration;
        float newVelocityX = Mathf.Lerp(scrollVelocityX, 0, ratio) / 100;
        newPosition.x += scrollDirectionX * newVelocityX * Time.deltaTime;
        float newVelocityY = Mathf.Lerp(scrollVelocityY, 0, ratio) / 100;
        newPosition.y += scrollDirectionY * newVelocityY * Time.deltaTime;

        scrollVelocityX *= 0.9f;
        scrollVelocityY *= 0.9f;

        this.transform.position = newPosition;

        fixCameraPosition();
        updateConnectedObjects();
      }
    }

    // get flags about touches
    bool touchDown = false;
    bool touchUp = false;
    // Touch phases are read only with exactly one finger down, so two-finger gestures never count
    // as taps.
    if (Input.touchCount == 1) {
      Touch touch = Input.GetTouch(0);
      touchDown = (touch.phase == TouchPhase.Began);
      touchUp = (touch.phase == TouchPhase.Ended);
    }

    // get flags about clicks
    Building mouseOverBuilding = null;
    Animal mouseOverAnimal = null;
    Extension mouseOverExtension = null;
    bool buildingTouched = false;
    bool animalTouched = false;
    bool extensionTouched = false;
    bool isBackgroundTouched = false;
    bool hasBuildingSelected = false;
    

    // Objects are raycast only on touch-down and touch-up frames.
    if (touchUp || touchDown) {
      GameObject go = GetTouchObject(worldMousePosition);
      mouseOverBuilding = go.GetComponent<Building>();

      var isTruck = go.GetComponent<Truck>() != null;
      var isFlyingChest = go.GetComponent<FlyingChest>() != null;
      var isAdsChest = go.GetComponent<AdsChest>() != null;

      // In edit modes, trucks, flying chests, ads chests, animals and extensions are not treated
      // as interactive.
      if (isTruck && isEditMode) {
        mouseOverBuilding = null;
      }
      if (isFlyingChest && isEditMode) {
        mouseOverBuilding = null;
      }
      if (isAdsChest && isEditMode) {
        mouseOverBuilding = null;
      }

      // Outside craft mode, edit-mode touches on the listed fixed building types are ignored.
      if (GameManager.instance.GUI.currentGameMode != MainGUI.GAME_MODE_CRAFT &&
          mouseOverBuilding != null && isEditMode && notMovableBuildigs.IndexOf(mouseOverBuilding.userBuilding.configuration.type) != -1) {
        mouseOverBuilding = null;
      }

      mouseOverAnimal = go.GetComponent<Animal>();
      if (mouseOverAnimal != null && isEditMode) {
        mouseOverAnimal = null;
      }

      mouseOverExtension = go.GetComponent<Extension>();
      if (mouseOverExtension != null && isEditMode) {
        mouseOverExtension = null;
      }

      buildingTouched = (mouseOverBuilding != null);
      animalTouched = (mouseOverAnimal != null);
      extensionTouched = (mouseOverExtension != null);
      // A road counts as background as well as the object named "Background", so tapping a road
      // acts like tapping ground.
      isBackgroundTouched = (go.name == "Background" || (mouseOverBuilding != null && mouseOverBuilding.userBuilding.configuration != null && BuildingConfiguration.isRoad(mouseOverBuilding.userBuilding.configuration.type)));
      hasBuildingSelected = (currentlySelected != null);
    }

    if (touchDown) {
      // Records whether touch-down landed on UI; if so, release handling below is skipped
      // entirely.
      GameManager.instance.GUI.AnythingWasTouchedOnTouchDown = EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
    }

    if (touchDown && !EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)) {
      _touchedDownObject = null;

      mouseDownTime = Time.time;
      mouseDownPosition = worldMousePosition;

      // Priority is animal, then building, then extension; only a building gets the press
      // animation.
      if (animalTouched) {
        _touchedDownObject = mouseOverAnimal.gameObject;
      } else if (buildingTouched) {
        _touchedDownObject = mouseOverBuilding.gameObject;
        mouseOverBuilding.MouseDownAnimation();
      } else if (extensionTouched) {
        _touchedDownObject = mouseOverExtension.gameObject;
      }

      GameManager.instance.GUI.AnyPanelIsActiveOnTouchDown = GameManager.instance.GUI.AnyPanelIsVisible();
      // A drag starts only on the building that is already selected and raised. The grab offset is
      // measured from its left corner in grid-local iso space.
      if (buildingTouched && isEditMode && mouseOverBuilding.isUp && currentlySelected == mouseOverBuilding) {
        // when hitting the building connect the grid and building
        currentlyDragging = mouseOverBuilding;
        mouseOverBuilding.movedFromMouseDown = false;

        Vector3 cornerTouchingPosition = gridLayer.transform.InverseTransformPoint(mouseOverBuilding.transform.TransformPoint(currentlyDragging.leftCorner.transform.localPosition));
        Vector3 cornerIsoPosition = Grid.scrToIso(cornerTouchingPosition);

        currentlyDraggingOffset = cornerIsoPosition - isoMousePosition;
      }

      // The tutorial can disable manual scrolling, in which case no scroll anchor is set.
      if (!GameManager.instance.TutorialEngine.ManualMapScrollDisabled) {
        // set starting point for screen moving
        startMousePosition = worldMousePosition;
        isMouseDownForScroll = true;
        mouseDownForScroll = worldMousePosition;
      }
    }

    // Release handling runs only when touch-down was not over UI.
    if (touchUp && !GameManager.instance.GUI.AnythingWasTouchedOnTouchDown) {
      // A release is a tap on an object only if the same animal, building or extension was under
      // the finger at touch-down; a background release always qualifies. && binds tighter than ||.
      var isObjectWasTouchedOnTouchDown = (animalTouched && _touchedDownObject == mouseOverAnimal.gameObject ||
                                           buildingTouched && _touchedDownObject == mouseOverBuilding.gameObject ||
                                           extensionTouched && _touchedDownObject == mouseOverExtension.gameObject ||
                                           isBackgroundTouched);
      if (isObjectWasTouchedOnTouchDown) {
        currentlyDragging = null;

        if (!GameManager.instance.GUI.AnyPanelIsTouched()) {
          if (buildingTouched) {
            mouseOverBuilding.MouseUpAnimation();

            // EDIT MODE — workaround to allow building selection and rearranging (it won't happen if the edit panel is visible)
            if (isEditMode) {
            
              // If no building is chosen or the chosen building is not "floating" (holded by mouse cursor).
              if (!GameManager.instance.GUI.editFromShop && ((hasBuildingSelected && currentlySelected.isUp && currentlySelected.canBePlaced) || !hasBuildingSelected)) {

                // Switching selection happens only when not placing from the shop and the current
                // selection is absent or raised and placeable. A tapped building that is already
                // raised is left alone. Any previous selection is put down, after being restored
                // to its start position if it cannot be placed.
                if (!mouseOverBuilding.isUp) {
                  if (hasBuildingSelected) {
                    if (!currentlySelected.canBePlaced) {
                      // if we selected building and put it on the place out of the board
                      currentlySelected.setIsoPosition(currentBuildingStartIsoPosition);
                      currentlySelected.transform.localPosition = currentBuildingStartPosition;
                    }

                    currentlySelected.putDown();
                  }

                  SelectedBuilding(mouseOverBuilding);
                }
              } else {
                // Otherwise the selection stays as it is, and its placement check and Save/End
                // buttons are refreshed.
                if (hasBuildingSelected) {
                  currentlySelected.setAvailability();
                  GameManager.instance.GUI.editMode.buttonSave.interactable = currentlySelected.canBePlaced;
                  GameManager.instance.GUI.editMode.buttonEnd.interactable = currentlySelected.canBePlaced;
                }
              }

            // INTERACT MODE
            } else {
              if (!GameManager.instance.GUI.AnyGUIElementIsDragged && GameManager.instance.GUI.CanHidePanels(mouseOverBuilding)) {
                GameManager.instance.GUI.HideAllPanels(false, false);
              }

              // At a friend's farm, clicks are limited to friendClickableBuildings types.
              bool canClick = !GameManager.instance.atFriendsFarm;
              if (GameManager.instance.atFriendsFarm) {
                canClick = (mouseOverBuilding.userBuilding.configuration != null && friendClickableBuildings.IndexOf(mouseOverBuilding.userBuilding.configuration.type) != -1);
              }

              // Choose desired building to operate
              if (!this._wasMoved && !GameManager.instance.GUI.AnyGUIElementIsDragged) {
                if (canClick) {
                  Debug.Log("Click building in normal mode " + mouseOverBuilding.name);
                  mouseOverBuilding.ProcessTouch();
                }
              }
            }
          } else {
            //тыкнули в животное и панелька ещё не раскрыта вначале
            if (GameManager.instance.GUI.CanHidePanels(mouseOverBuilding, mouseOverAnimal)) {
              GameManager.instance.GUI.HideAllPanels(false, false);
            }

            // Animal and extension clicks never fire at a friend's farm.
            if (!GameManager.instance.atFriendsFarm && !GameManager.instance.GUI.AnyGUIElementIsDragged && !this._wasMoved) {
              if (animalTouched) {
                mouseOverAnimal.OnClick();
              } else if (extensionTouched) {
                mouseOverExtension.OnClick();
              }
            }
          }

          // The tap test is repeated with the release point, against the touch-down point.
          var isFirstTap = (Math.Abs(startMousePosition.x - worldMousePosition.x) <  ACCEPTED_DELTA && Math.Abs(startMousePosition.y - worldMousePosition.y) <  ACCEPTED_DELTA);

          // Move the girl to clicked place
          if (girl != null && !isEditMode && (isBackgroundTouched  && isFirstTap)) {
            girl.WalkTo(isoMousePosition);
          } else if (isEditMode) {
            
            // Move the currently selected building
            if (hasBuildingSelected) {
              // Centres the selected building on the tapped cell by subtracting half its size.
              // Example: iso tap (10, 8) with a 4×2 building gives corner (8, 7).
              Vector3 currentVector = new Vector2(isoMousePosition.x - currentlySelected.sizeX / 2, isoMousePosition.y - currentlySelected.sizeY / 2);

              // Only on a tap, so a drag that ends somewhere does not also relocate the building.
              if (isFirstTap) { // чтобы при первом таске, а  потом перетаскивании не происходило перемещения на итоговый i j
                currentlySelected.placeOnIsoPositions(currentVector);
                currentlySelected.setAvailability();
                GameManager.instance.GUI.editMode.buttonSave.interactable = currentlySelected.canBePlaced;
                GameManager.instance.GUI.editMode.buttonEnd.interactable = currentlySelected.canBePlaced;
              }
            }
          }
        }
      } else {
        //тыкнули в жижу  и панели раскрыты
        if (!GameManager.instance.TutorialEngine.IsSomethingBlocked() && GameManager.instance.GUI.CanHidePanels()) {
          GameManager.instance.GUI.HideAllPanels(false, false);
        }
      }
    }

    // Stop scrolling and dragging
    if (touchUp) {
      //Case when tap is cancelled so scroll should be cancelled too
      _touchedDownObject = null;
      // Every touch-up ends dragging and scrolling and resets the long-press state, including the
      // arrow.
      currentlyDragging = null;
      ResetScrollVariables();

      isLongTap = false;
      GameManager.instance.GUI.longTapArrow.HideArrow();
    }

    //long press about building to send it to shop
    bool isSingleTouch = false;
    isSingleTouch = Input.touchCount == 1;

    // The long-press hint needs all of the following: not at a friend's farm, player level above
    // 2, no GUI draggable, pointer not over UI, no tutorial block, a single touch, and not in an
    // edit mode. The long press must also not have fired yet, and the finger must stay within
    // GameManager.MoveDelta screen pixels of touch-down.
    bool isShowHintCondition = !GameManager.instance.atFriendsFarm &&
                               GameManager.instance.gameState.getUserLevel() > 2 &&
                               GameManager.instance.GUI.CurrentDraggable == null &&
                               !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject () &&
                               !GameManager.instance.TutorialEngine.IsSomethingBlocked() &&
                               isSingleTouch &&
                               !isEditMode &&
                               !isLongTap &&
                               Vector2.Distance(Camera.main.WorldToScreenPoint(mouseDownPosition),
                                                Camera.main.WorldToScreenPoint(worldMousePosition)) < GameManager.MoveDelta;

    if (isShowHintCondition) {

      // Raycasts every frame while held, so the arrow hides as soon as the finger leaves the
      // touched-down building.
      GameObject go = GetTouchObject(worldMousePosition);
      Building mouseOver = go.GetComponent<Building>();

      if (mouseOver != null && mouseOver.userBuilding.configuration != null &&
          notMovableBuildigs.IndexOf(mouseOver.userBuilding.configuration.type) == -1 &&
          _touchedDownObject == go)
      {
        //считаем крайнее тыкание и если тыкаем в здание с которого можно убрать и мы до сих пор дотыкиваем и можно начать делать анимации
        if (Time.time - mouseDownTime >= (LONG_TAP_TIME + LONG_TAP_DELAY))
        {
          GameManager.instance.GUI.longTapArrow.HideArrow();
          isLongTap = true;
          if (notMovableBuildigs.IndexOf(mouseOver.userBuilding.configuration.type) == -1)
          {
            mouseOver.MouseUpAnimation();
            GameManager.instance.GUI.setEditMode();
            SelectedBuilding(mouseOver);
          }
        }
        else 
          if (Time.time - mouseDownTime >= LONG_TAP_DELAY)
          {
            GameManager.instance.GUI.longTapArrow.ShowArrow(mouseOver);
          }
      }
      else 
      {
        GameManager.instance.GUI.longTapArrow.HideArrow();
      }

    } else {
      GameManager.instance.GUI.longTapArrow.HideArrow();
    }


    var isZoomUpdated = false;
    var isPinchZoomIn = false;
    var sizeDelta = 0f;
    // A second finger cancels single-finger scrolling. sizeDelta is the previous distance minus
    // the current one, so it is negative when the fingers spread.
    if (Input.touchCount == 2)
    {
      isMouseDownForScroll = false;

      Touch touchZero = Input.GetTouch(0);
      Touch touchOne = Input.GetTouch(1);

      
      var prevDistance = (prevTouchPositionOne - prevTouchPositionZero).magnitude;
      var currentDistance = (touchZero.position - touchOne.position).magnitude;
      
      sizeDelta = prevDistance - currentDistance;

      // Zero positions mark the first two-finger frame, on which no zoom is applied.
      isZoomUpdated = (prevTouchPositionZero != Vector2.zero &&
                       prevTouchPositionOne != Vector2.zero && sizeDelta != 0);
      
      isPinchZoomIn = sizeDelta < 0;

      prevTouchPositionZero = touchZero.position;
      prevTouchPositionOne = touchOne.position;
    }
    else
    {
      prevTouchPositionZero = Vector2.zero;
      prevTouchPositionOne = Vector2.zero;
    }
    
    // Orthographic size changes by maxZoom × sizeDelta / shorter screen side. Example: on a
    // 1080-pixel short side, spreading by 54 px gives 10 × (−54 / 1080) = −0.5, clamped at
    // minZoom; pinching in is clamped at maxZoom.
    if (isZoomUpdated && !GameManager.instance.TutorialEngine.ManualZoomDisabled) {
      DG.Tweening.DOTween.Kill(Camera.main, false);
      DG.Tweening.DOTween.Kill(transform, false);
      
      if (isPinchZoomIn)
      {
        Camera.main.orthographicSize = Mathf.Max(Camera.main.orthographicSize + maxZoom * (sizeDelta / Mathf.Min(Screen.width, Screen.height)), minZoom);
      }
      else
      {
        Camera.main.orthographicSize = Mathf.Min(Camera.main.orthographicSize + maxZoom * (sizeDelta / Mathf.Min(Screen.width, Screen.height)), maxZoom);
      }
      fixCameraPosition();
      updateConnectedObjects();
    }
  }

  public void SelectedBuilding(Building newSelected) {
    // Raises the building and selects it. The info string shows a cost only for new shop purchases
    // not taken from storage. Start positions are saved from the stored coords and the local
    // position so a discard can restore them.
    newSelected.pickUp();
    currentlySelected = newSelected;

    if (GameManager.instance.GUI.editFromShop && !GameManager.instance.fromStorage) {
      BuildingCostConfiguration cost = currentlySelected.userBuilding.configuration.ValuableCost;
      GameManager.instance.GUI.editMode.ShowInfoString(GameConfiguration.GetTranslation(currentlySelected.userBuilding.configuration.name), cost);
    } else {
      //previous cost is set to null bacause it contains cash/gold which should not to be shown while building is editing
      GameManager.instance.GUI.editMode.ShowInfoString(GameConfiguration.GetTranslation(currentlySelected.userBuilding.configuration.name), null);
    }

    GameManager.instance.GUI.editMode.SetEditButtons();
    currentBuildingStartIsoPosition = new Vector3 (currentlySelected.userBuilding.coords_x, currentlySelected.userBuilding.coords_y);
    currentBuildingStartPosition = currentlySelected.transform.localPosition;
  }

  public void ResetScrollVariables() {
    // Called on every touch-up; it ends scroll tracking and clears the moved flag that suppresses
    // clicks.
    isMouseDownForScroll = false;
    _wasMoved = false;
  }

	// This is called from "EditMode" panel
	public void placeCurrentBuilding () {
    // Called from the EditMode panel. A building from the shop is first stored unless it came from
    // storage. Its finish_time is set to now plus upgrade_time, sped up by an active subscription,
    // and it is registered in PlacedBuildings. Then achievements update, the building is put down
    // and the selection is cleared.
    Debug.Log ("Place current building");

    // if placing from the shop
    if (GameManager.instance.GUI.editFromShop) {
      
      if (!GameManager.instance.fromStorage) {
        GameManager.instance.gameState.buildingsHolder.add(currentlySelected.userBuilding);
      }

      //installation collision time to  building settings
      var time = currentlySelected.userBuilding.configuration.upgrade_time;
      if (GameManager.instance.gameState.HasActiveSubscriptions())
      {
        time = SubscriptionConfiguration.SpeedUpProduction(time);
      }
      currentlySelected.userBuilding.finish_time = Helpers.GetCurrentTime() + time;

      GameManager.instance.location.PlacedBuildings.Add(currentlySelected.userBuilding, currentlySelected);
      
      currentlySelected.OnCreateBuilding();
    }

    UpdateBuildingAchievements(currentlySelected.userBuilding.configuration);
    currentlySelected.putDown();
    GameManager.instance.GUI.editMode.HideInfoString();
    currentlySelected = null;
    GameManager.instance.GUI.editMode.SetEditButtons();

  }

  /// <summary>
  /// Bed and factory achievement counts are set to the current total of buildings of that type.
  /// </summary>
  private void UpdateBuildingAchievements(BuildingConfiguration configuration) {
    if (configuration.type == BuildingConfiguration.BUILDING_TYPE_PLANT) {
      GameManager.instance.gameState.achievementCounter.SetCount(
          AchievementConfiguration.ACHIEVEMENT_TYPE_BEDS,
          GameManager.instance.gameState.GetBuildingCountWithType(configuration.type));
    }

    if (configuration.type == BuildingConfiguration.BUILDING_TYPE_FACTORY) {
      GameManager.instance.gameState.achievementCounter.SetCount(
          AchievementConfiguration.ACHIEVEMENT_TYPE_FACTORIES,
          GameManager.instance.gameState.GetBuildingCountWithType(configuration.type));
    }
  }

	/// This is called from the panel in GUI
	public void discardCurrentBuilding () {
    // Does nothing without a selection. A shop building is deactivated, removed from
    // location.buildings and destroyed; an existing building returns to its recorded start
    // position and is put down.
    if (currentlySelected != null) {
      if (GameManager.instance.GUI.editFromShop) {
        currentlySelected.gameObject.SetActive(false);

        GameManager.instance.location.buildings.Remove(currentlySelected.gameObject);
        
        GameObject.Destroy(currentlySelected.gameObject);
      } else {
        // put back to its place
        currentlySelected.setIsoPosition(currentBuildingStartIsoPosition);
        currentlySelected.transform.localPosition = currentBuildingStartPosition;
        currentlySelected.putDown();
      }

      GameManager.instance.GUI.editMode.HideInfoString();
      currentlySelected = null;
      GameManager.instance.GUI.editMode.SetEditButtons();
    }
  }


  public void MoveBuildingToStorage() {
    if (currentlySelected == null) return;
    // Marks the stored record as in storage, then removes the object from the map and from
    // PlacedBuildings.
    currentlySelected.userBuilding.position = UserBuilding.POSITION_IN_STORAGE; // in storage
    GameManager.instance.location.buildings.Remove(currentlySelected.gameObject);
    
    GameObject.Destroy(currentlySelected.gameObject);

    GameManager.instance.GUI.editMode.HideInfoString();
    // Object.Destroy takes effect at the end of the frame, so currentlySelected's fields are still
    // read after the Destroy call above.
    GameManager.instance.location.PlacedBuildings.Remove(currentlySelected.userBuilding);

    // Fences and roads update their neighbours so adjoining pieces can change their look.
    if (BuildingConfiguration.isFence(currentlySelected.userBuilding.configuration.type) || BuildingConfiguration.isRoad(currentlySelected.userBuilding.configuration.type)) {
      //Update neighbours for change road and fence texture
      GameManager.instance.location.UpdateNeighbours(currentlySelected.userBuilding);
    }

    currentlySelected = null;
    GameManager.instance.GUI.editMode.SetEditButtons();
  }

  public void SelectNewBuilding(UserBuilding userBuilding) {
    // Creates the object through the location and selects it as if it had been tapped.
    var newBuilding = GameManager.instance.location.PlaceNewBuilding(userBuilding);
    SelectedBuilding(newBuilding);
  }
  

  /// This is called from the panel in GUI
  public void rotateCurrentBuilding () {
    Debug.Log ("Rotate current building");
    // Requires a selected building.
    currentlySelected.invertRotation();
  }



  /// This is called from the EditMode panel
  public void deleteCurrentBuilding () {
    // delete DB entry
    GameManager.instance.gameState.buildingsHolder.delete(currentlySelected.userBuilding);

    // Requires a selected building. After the persisted entry is deleted, the object is
    // deactivated, removed from both location collections and destroyed, and the selection is
    // cleared.
    currentlySelected.gameObject.SetActive(false);
    GameManager.instance.location.buildings.Remove(currentlySelected.gameObject);
    GameManager.instance.location.PlacedBuildings.Remove(currentlySelected.userBuilding);
    GameObject.Destroy(currentlySelected.gameObject);

    GameManager.instance.GUI.editMode.HideInfoString();
    currentlySelected = null;
    GameManager.instance.GUI.editMode.SetEditButtons();
  }

  // gets the closest object below the touch
  public GameObject GetTouchObject (Vector3 worldMousePosition) {

    // A zero direction returns every collider overlapping the touch point.
    RaycastHit2D[] hits = Physics2D.RaycastAll(worldMousePosition, Vector2.zero);

    if (hits.Length > 0) {
      _depthObjects.Clear();
      _animalObjects.Clear();
      _buildingObjects.Clear();
      _extensionObjectts.Clear ();
      _finalizeObjects.Clear ();
      for (int i = 0; i < hits.Length; i++) {
        // In edit mode, a hit on the selected building wins at once; flying and ads chests are
        // also returned as soon as they are hit.
        if (isEditMode && currentlySelected != null && hits[i].transform.gameObject == currentlySelected.gameObject) {
          return currentlySelected.gameObject;
        }
        var building  = hits[i].transform.gameObject.GetComponent<Building>();
        var flyingChest  = hits[i].transform.gameObject.GetComponent<FlyingChest>();
        var adsChest  = hits[i].transform.gameObject.GetComponent<AdsChest>();
        var animalTriggerCatcher = hits[i].transform.gameObject.GetComponent<AnimalCollideCatcher>();
        var extension = hits[i].transform.gameObject.GetComponent<Extension>();
        var treeCatcher = hits[i].transform.gameObject.GetComponent<TreeCollideCatcher>();
        var finalizeObjectCatcher = hits[i].transform.gameObject.GetComponent<FinalizeObject>();

        if (flyingChest != null) {
          return flyingChest.gameObject;
        }

        if (adsChest != null) {
          return adsChest.gameObject;
        }

        // Hits are grouped by category and keyed by world y; the smallest y in a category wins,
        // and later hits at an equal y are dropped. Tree catchers join the building category
        // through their tree.
        var depth = hits[i].transform.position.y;

        
        if (building != null && !_buildingObjects.ContainsKey(depth)) {
          _buildingObjects.Add(depth, building.gameObject);
        } else if (treeCatcher != null && !_buildingObjects.ContainsKey(depth)) {
          _buildingObjects.Add(depth, treeCatcher.tree.gameObject);
        } else if (animalTriggerCatcher != null && !_animalObjects.ContainsKey(depth)) {
          _animalObjects.Add(depth, animalTriggerCatcher.animal.gameObject);
        } else if (extension != null && !_extensionObjectts.ContainsKey (depth)) {
          _extensionObjectts.Add(depth, extension.gameObject);
        } else if (finalizeObjectCatcher != null && !_finalizeObjects.ContainsKey(depth)) {
          _finalizeObjects.Add(depth, finalizeObjectCatcher.gameObject);
        } else if (!_depthObjects.ContainsKey (depth)) {
          _depthObjects.Add(depth, hits[i].transform.gameObject);
        }
      }

      // When both an animal and a building are hit, the building wins in edit mode or when the
      // animal is not in its NORMAL state.
      if (_animalObjects.Count > 0 && _buildingObjects.Count > 0) {
        var building = _buildingObjects[_buildingObjects.Keys.Min()].GetComponent<Building>();
        var animal = _animalObjects[_animalObjects.Keys.Min()].GetComponent<Animal>();

        if (isEditMode || animal.currentState != Animal.NORMAL) {
          return building.gameObject;
        } else {
          return animal.gameObject;
        }

      } else if (_buildingObjects.Count > 0) {
        return _buildingObjects[_buildingObjects.Keys.Min()];
      } else if (_extensionObjectts.Count > 0) {
        return _extensionObjectts[_extensionObjectts.Keys.Min()];
      } else if (_finalizeObjects.Count > 0) {
        // Finalize objects resolve to their parent object.
        return _finalizeObjects[_finalizeObjects.Keys.Min()].transform.parent.gameObject;
      } else {
        // With no categorised hit, the uncategorised object at the lowest y is returned.
        return _depthObjects[_depthObjects.Keys.Min()];
      }
    }

    // Null when the raycast hits nothing.
    return null;
  }

  public List<GameObject> GetAllTouchedObjects(Vector3 worldMousePosition) {
    // Returns each distinct hit object once, in hit order, or null when nothing is hit.
    RaycastHit2D[] hits = Physics2D.RaycastAll(worldMousePosition, Vector2.zero);
    _allDepthObjects.Clear ();
    if (hits.Length > 0) {
      for (int i = 0; i < hits.Length; i++) {
        if (_allDepthObjects.Contains(hits[i].transform.gameObject) == false) {
          _allDepthObjects.Add(hits[i].transform.gameObject);
        }
      }

      return _allDepthObjects;
    }

    return null;
  }

  // This is called from the GUI button
  public bool putDownSelectedBuilding () {
    // Returns true when nothing is selected, or after putting down a selection that is raised and
    // placeable; otherwise returns false and keeps the selection.
    if (currentlySelected != null && currentlySelected.isUp && currentlySelected.canBePlaced || currentlySelected == null) {
      if (currentlySelected != null) {
        currentlySelected.putDown();
        currentlySelected = null;
        GameManager.instance.GUI.editMode.HideInfoString();
        GameManager.instance.GUI.editMode.SetEditButtons();
      }
      return true;
    }
    return false;
  }

  // keep the map fully covering the screen
  private void fixCameraPosition () {
    // calculate borders
    float border = Camera.main.orthographicSize;
    float borderX = border * Screen.width / Screen.height;

    BoxCollider2D collider = GetComponent<BoxCollider2D>();
    Bounds theBounds = collider.bounds;
    Vector3 theCenter = collider.offset;
    Vector3 theExtents = theBounds.extents;
    Vector3 lowerLeft = new Vector3(theCenter.x - theExtents.x, 0, 0) + transform.position;
    Vector3 upperRight = new Vector3(theCenter.x + theExtents.x, 0, 0) + transform.position;
    Vector3 bottom = new Vector3(0, theCenter.y - theExtents.y, 0) + transform.position;
    Vector3 up = new Vector3(0, theCenter.y + theExtents.y, 0) + transform.position;

    // clamp position
    if (lowerLeft.x > -borderX) {
      transform.position = new Vector3(-theCenter.x + -borderX + theExtents.x, transform.position.y, transform.position.z);
    }
    if (upperRight.x < borderX) {
      transform.position = new Vector3(-theCenter.x + borderX - theExtents.x, transform.position.y, transform.position.z);
    }
    if (bottom.y > -border) {
      transform.position = new Vector3(transform.position.x, -theCenter.y + -border + theExtents.y, transform.position.z);
    }
    if (up.y < border) {
      transform.position = new Vector3(transform.position.x, -theCenter.y + border - theExtents.y, transform.position.z);
    }
  }

  private void updateConnectedObjects() {
    // Keeps the grid, gates and parallax layers aligned with the background; it is called after
    // each clamp.
    gridLayer.transform.position = transform.position + gridOffset;
    gates.transform.localPosition = gatesPosition;
    parallax2.UpdatePosition();
    parallax3.UpdatePosition();
  }

  /// Move to the specified position.
  public void MoveToPosition(Vector3 position, float zoom = Single.NaN) {
    // A NaN zoom keeps the current camera size. The target is the current local position minus
    // position, so the map shifts relative to where it is. Each tween frame re-clamps and
    // realigns.
    if (!Single.IsNaN(zoom)) {
      DG.Tweening.DOTween.Kill(Camera.main, false);
      Camera.main.DOOrthoSize(zoom, 1.0f);
    }
    DG.Tweening.DOTween.Kill(transform, false);
    transform.DOLocalMove(transform.localPosition - position, 1.0f, false).OnUpdate(() => {
      fixCameraPosition();
      updateConnectedObjects();
    });
  }

  public void MoveToBackgroundPosition(Vector3 position, float zoom = Single.NaN) {
    // Same as MoveToPosition, except position is the absolute local target of the map.
    if (!Single.IsNaN(zoom)) {
      DG.Tweening.DOTween.Kill(Camera.main, false);
      Camera.main.DOOrthoSize(zoom, 1.0f);
    }
    DG.Tweening.DOTween.Kill(transform, false);
    transform.DOLocalMove(position, 1.0f, false).OnUpdate(() => {
      fixCameraPosition();
      updateConnectedObjects();
    });
  }

  #region field

  /// <summary>
  /// Length of one inertia glide in seconds and the time left in it; inertiaRemain is refilled when
  /// a glide ends.
  /// </summary>
  public float inertiaDuration = 1f;
  public float inertiaRemain = 1f;
  /// <summary>
  /// Direction signs and smoothed pixel-per-second speeds from the last finger movement, consumed
  /// by the inertia step.
  /// </summary>
  private int scrollDirectionX = 1;
  private int scrollDirectionY = 1;
  private float scrollVelocityX;
  private float scrollVelocityY;
  #endregion
}
