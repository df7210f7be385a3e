/*
 * Base behaviour for a placed map object. Taps are filtered through tutorial, edit-mode and
 * friend-farm rules before being dispatched to the overridable OnClick or to the finalize and
 * speed-up flows. The class also runs the edit-mode move cycle: pickUp frees the occupied cells,
 * shows a coloured placement grid and starts a colour pulse; setIsoPosition and setAvailability
 * then track the candidate cells; putDown reoccupies them and restores the sorting layers. All
 * tinting, mirroring and layer changes go through the renderers listed in the DepthPositioner, and
 * a static field keeps at most one building running the grey pulse started by PulseThisBuilding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Building : MonoBehaviour 
{
    public const int DIR_LEFT = 1;
    public const int DIR_RIGHT = 2;
    public const int DIR_TOP = 3;
    public const int DIR_BOT = 4;

    /// <summary>
    /// Aliases of building configuration type constants.
    /// </summary>
    public const int BEDS = BuildingConfiguration.BUILDING_TYPE_PLANT;
    public const int HERO_HOUSE = BuildingConfiguration.BUILDING_TYPE_FACTORY;
    public const int SHOP = BuildingConfiguration.BUILDING_TYPE_ANIMALS;

    public enum Type
    {
        BED = BuildingConfiguration.BUILDING_TYPE_PLANT,
        TRUCK = BuildingConfiguration.BUILDING_TYPE_DESK
    }

    public int sizeX;
    public int sizeY;
    public UserBuilding userBuilding;
    public bool isUp = false;
    public bool movedFromMouseDown = false;

    public bool canBePlaced = true;
    /// <summary>
    /// Shared by all buildings. PulseThisBuilding and StopPulsingThis keep it pointing at the
    /// single building currently running the grey pulse, or at null.
    /// </summary>
    public static Building CurrentlyPulsingBuilding;
    public GameObject scaleObject;
    public float pressScaleX = 1.02f;
    public float pressScaleY = 0.95f;

    /// <summary>
    /// Invoked on the first Update after it is set, then cleared.
    /// </summary>
    public Action onFirstUpdate = null;

    /// <summary>
    /// Chooses between the exclamation and mark display in SetBuildingIndicator; subclasses may
    /// change it.
    /// </summary>
    protected int indicatorType = Indicator.EXCLAMATION_INDICATOR;

    public GameObject leftCorner;

    #region inner objects

    private GameObject grid;
    private List<GameObject> cellList;
    private List<GameObject> arrowsList;
    #endregion

    #region components

    protected Indicator indicator;
    protected DepthPositioner depthPositioner;
    protected Transform tutorialArrowPosition;
    protected Transform topCornerPosition;

    #endregion

    #region pulse
    /// <summary>
    /// State for the colour pulse driven in Update. _pulseTime runs from 0 up past _pulseDuration,
    /// and _pulseLow picks the direction of the blend between _pulseColor and white.
    /// </summary>
    private Color _pulseColor = new Color(0f, 0.5f, 0f);
    private float _pulseDuration = 1f;
    private bool _pulseIsActive = false;
    private bool _pulseLow = false;
    private float _pulseTime = 0;
    #endregion

    // Use this for initialization
    virtual public void Awake() 
    {
        // Child transforms are looked up by name and may be null. SetBuildingIndicator falls back
        // to a computed height when TutorialArrowPosition is absent.
        depthPositioner = GetComponent<DepthPositioner>();
        tutorialArrowPosition = transform.Find("TutorialArrowPosition");
        topCornerPosition = transform.Find("TopCorner");
        CornersPositioner cornersPositioner = GetComponent<CornersPositioner>();
        if (cornersPositioner != null)
        {
            leftCorner = cornersPositioner.leftCorner;
        }
    }

    virtual public void Start()
    {
        // Covers the case where depthPositioner is still null here, as happens when an override of
        // Awake skips the base call.
        if(depthPositioner == null)
            depthPositioner = GetComponent<DepthPositioner>();

        UpdateState();
    }
    
    // Update is called once per frame
    virtual public void Update () 
    {
        // The callback is cleared after running, so it fires once even though Update runs every
        // frame.
        if (onFirstUpdate != null)
            onFirstUpdate();
        onFirstUpdate = null;

        if (!_pulseIsActive)
            return;

        // The increment is divided by the duration, so with the default of 1 second the blend
        // factor goes from 0 to 1 in one second. Color.Lerp clamps the factor, and once it passes
        // the duration the direction flips and the factor restarts at 0.
        _pulseTime += Time.deltaTime / _pulseDuration;
         
        if (!_pulseLow)
            setColor(Color.Lerp(_pulseColor, Color.white, _pulseTime)); 
        else
            setColor(Color.Lerp(Color.white, _pulseColor, _pulseTime)); 
         

        if (_pulseTime > _pulseDuration)
        {
            _pulseTime = 0;
            _pulseLow = !_pulseLow;
        }
    }

    #region touches
    virtual public void ProcessTouch(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {   
        // The gates run in order: a full tutorial block, the tutorial's per-object filter, edit
        // mode, then the friend-farm whitelist of building types.
        if (GameManager.instance.TutorialEngine.EverythingIsBlocked)
            return;

        if (!GameManager.instance.TutorialEngine.CanClick(gameObject))
            return; 

        if (GameManager.instance.GUI.currentGameMode == MainGUI.GAME_MODE_EDIT)
            return;

        // Позволяем только посещение домиков
        if (GameManager.instance.atFriendsFarm && userBuilding != null
            && !(GameManager.instance.background.friendClickableBuildings.Contains(userBuilding.configuration.type))) {
            return;
        }

        // These kinds go straight to OnClick without the finalized check. Other buildings must be
        // finalized; otherwise a direct tap leads to finalization or speed-up, and a swipe over
        // them does nothing besides analytics.
        if (this is Truck || this is FlyingChest || this is AdsChest)
        {
            // Трактор и летающий сундук всегда обрабатываем
            OnClick(fromSwype, swypeType, swypeItemId);
        }
        else if (userBuilding.Finalized)
        {
            OnClick(fromSwype, swypeType, swypeItemId);
        }
        else if (!fromSwype)
        {
            // Construction time has elapsed, so the finalize window is shown. Its callback marks
            // the building finalized directly unless a FinalizableObject component takes over.
            if (userBuilding.finish_time <= Helpers.GetCurrentTime())
            {
                GameManager.instance.AdviceManager.TakeAdvice(
                    Adviser.AdviceType.Finalize,
                    userBuilding.id
                );

                GameManager.instance.GUI.showWindow("FinalizeWindow", this.userBuilding, () =>
                {
                    FinalizableObject finalizableObject = GetComponent<FinalizableObject>();
                    if (finalizableObject == null)
                    {
                        userBuilding.status = UserBuilding.STATUS_FINALIZED;
                        if (this is MineBuilding)
                        {
                            ((MineBuilding)this).UpdateState();
                        }
                    } else {
                        finalizableObject.Finalize();
                    }
                });
            } else {
                // Still under construction, so the player is offered a speed-up.
                GameManager.instance.GUI.ShowSpeedUpPanel(this);
            }
        }

        // Analytics are recorded for every tap that passes the gates, whichever branch ran.
        if (userBuilding != null)
        {
          AnalyticsProcessor.TrackBuildingClick(userBuilding.building_id); 
        }
    }

    virtual public void SetBuildingIndicator(bool isActive)
    {
        // The indicator is created on first use, parented to the building at z -1, and registered
        // with the DepthPositioner so it sorts with the building's own renderers.
        if (indicator == null)
        {
            Indicator indicatorPrefab = Resources.Load<Indicator>("indicator");
            indicator = Instantiate(indicatorPrefab);
            indicator.transform.parent = gameObject.transform;

            if (tutorialArrowPosition != null)
            {
                indicator.transform.localPosition = new Vector3(tutorialArrowPosition.transform.localPosition.x, tutorialArrowPosition.transform.localPosition.y, -1);
            }
            else
            {
                // Without an arrow anchor, the indicator sits at half the building's height in
                // grid units; for sizeY 2 that is 0.36.
                indicator.transform.localPosition = new Vector3(0, sizeY * 0.36f / 2, -1);
            }

            DepthPositioner depthPositioner = GetComponent<DepthPositioner>();
            depthPositioner.innerRenderers.Add(indicator.GetComponent<MeshRenderer>());
            depthPositioner.updatePositions();
        }

        if (isActive)
        {
            if (indicatorType == Indicator.EXCLAMATION_INDICATOR)
            {
                indicator.ShowExclamation();
            }
            else
            {
                indicator.ShowMark();
            }
        }
        else
        {
            indicator.HideIndicator();
        }

    }

    /// <summary>
    /// Empty hook for subclasses; Start calls it once.
    /// </summary>
    virtual public void UpdateState()
    { 
    }

    virtual public void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0)
    {
        Debug.Log("Base building click");
        SoundPlayer.instance.PlayBuildingSound(userBuilding.configuration);
    }
    #endregion

    #region building move

    /// <summary>
    /// Freeing the current cells first lets setAvailability treat the building's own footprint as
    /// free while it is being moved.
    /// </summary>
    public void pickUp()
    {
        isUp = true;
        canBePlaced = true;
        movedFromMouseDown = false;
        GameManager.instance.location.freeMapArea(new Vector2(userBuilding.coords_x, userBuilding.coords_y), sizeX, sizeY, cellType);

        setColor(Color.green);

        changeLayer("MovingBuilding");
        showGrid();
        colorGrid();
        _pulseLow = true;
        _pulseIsActive = true;
        _pulseColor = new Color(0f, 0.5f, 0f);
        setAvailability();

        // The edit panel's save button follows the result of the placement check.
        GameManager.instance.GUI.editMode.buttonSave.interactable = canBePlaced;
    }

    public void putDown()
    {
        isUp = false;
        canBePlaced = true;
        // Reserves the cells at the final coordinates, mirroring the freeMapArea call in pickUp.
        // cellType decides whether road or building cells are recorded.
        GameManager.instance.location.occupyMapArea(new Vector2(userBuilding.coords_x, userBuilding.coords_y), sizeX, sizeY, cellType);
        _pulseIsActive = false;
        _pulseColor = new Color(0f, 0.5f, 0f);
        setColor(Color.white);

        if (BuildingConfiguration.isRoad(userBuilding.configuration.type))
        {
            changeLayer("Roads");
        }
        else
        {
            changeLayer("Buildings");
        }

        depthPositioner.updatePositions();
        hideGrid();
        updateBuilding();
        userBuilding.position = UserBuilding.POSITION_ON_MAP;

        // Runs last, after the cells are occupied, so MoveIfOnBlockedPlace sees the newly covered
        // area.
        GameManager.instance.background.girl.MoveIfOnBlockedPlace();
    }


    public void StopPulsingThis()
    {
        if (CurrentlyPulsingBuilding == this)
        {
            PulseWithBlack(false);
            CurrentlyPulsingBuilding = null;
        }
    }

    /// <summary>
    /// Only one building pulses grey at a time: the previous one is stopped before this one starts.
    /// Calling this again on the same building does nothing.
    /// </summary>
    public void PulseThisBuilding()
    {
        if (CurrentlyPulsingBuilding != this)
        {
            if (CurrentlyPulsingBuilding != null)
            {
                CurrentlyPulsingBuilding.PulseWithBlack(false); 
            }
            PulseWithBlack(true);
            CurrentlyPulsingBuilding = this;
        }
    }

    /// <summary>
    /// Turning the pulse off also resets _pulseColor to the green used by pickUp and restores
    /// white.
    /// </summary>
    public void PulseWithBlack(bool value)
    {
        if (value)
        {
            _pulseLow = true;
            _pulseIsActive = true;
            _pulseColor = new Color(0.7f, 0.7f, 0.7f);
            setColor(new Color(0.7f, 0.7f, 0.7f));
        }
        else
        {
            _pulseIsActive = false;
            _pulseColor = new Color(0f, 0.5f, 0f);
            setColor(Color.white);
        }
    }

    /// <summary>
    /// Roads and other buildings occupy different cell types, so the free, occupy and availability
    /// calls all depend on this value.
    /// </summary>
    public int cellType
    {
        get
        {
            if (BuildingConfiguration.isRoad(userBuilding.configuration.type))
            {
                return LocationController.CELL_TYPE_ROAD;
            }
            else
            {
                return LocationController.CELL_TYPE_BUILDING;
            }
        }
    }

    #region transform

    public void invertRotation()
    {
        // Rotation is stored as 0 or 1, and updateRotation treats any nonzero value as rotated.
        userBuilding.rotation = (userBuilding.rotation == 0) ? 1 : 0;
        updateRotation();
    }

    public void updateRotation()
    {
        if (depthPositioner != null)
        {
            foreach (var renderer in depthPositioner.innerRenderers)
            {
                var scale = renderer.transform.localScale;
                var k = (userBuilding.rotation != 0) ? -1 : 1;
                // Taking the absolute scale makes this idempotent: with rotation 1, a scale of 0.8
                // or -0.8 both become -0.8.
                renderer.transform.localScale = new UnityEngine.Vector3(Math.Abs(scale.x) * k, scale.y, scale.z);
            }
        }
    }

    public void setIsoPosition(Vector2 isoPosition)
    {
        // Coordinates are truncated by the int cast, so 3.7 becomes 3. movedFromMouseDown records
        // that the cell actually changed, not just that the pointer moved.
        if (userBuilding.coords_x != (int)isoPosition.x || userBuilding.coords_y != (int)isoPosition.y)
        {
            movedFromMouseDown = true;
        }

        userBuilding.coords_x = (int)isoPosition.x;
        userBuilding.coords_y = (int)isoPosition.y;
    }

    public virtual void setAlpha(float alpha)
    {
        if (depthPositioner)
        {
            foreach (var renderer in depthPositioner.innerRenderers)
            {
                Helpers.SetAlpha(renderer, alpha);
            }
        }
    }
     

    public void placeOnIsoPositions(Vector2 isoPosition)
    {
        setIsoPosition(isoPosition);

        Vector3 scrPosition = GameManager.instance.background.gridLayer.transform.TransformPoint(Grid.isoToScr(isoPosition));

        GameObject leftCorner = GetComponent<CornersPositioner>().leftCorner;
        // Subtracting the left corner's local offset places that corner, rather than the pivot, on
        // the grid point.
        transform.position = scrPosition - leftCorner.transform.localPosition;

        updateBuilding();
    }

    public void changeLayer(string layerName)
    {
        if (depthPositioner)
        {
            foreach (Renderer renderer in depthPositioner.innerRenderers)
            {
                // For fences, the left and right fence renderers keep their current sorting layer.
                if (BuildingConfiguration.isFence(userBuilding.configuration.type))
                {
                    if ((this as FenceBuilding).leftFence == renderer.gameObject || (this as FenceBuilding).rightFence == renderer.gameObject)
                    {
                        continue;
                    }
                }

                renderer.sortingLayerName = layerName;
            }
        }
    }

    public void setAvailability()
    {
        // Out-of-range coordinates fail at once. The upper check uses greater-than, so a
        // coordinate equal to the location size passes here and is left to cellIsFree.
        if ((userBuilding.coords_x < 0) || (userBuilding.coords_y < 0)
            || (userBuilding.coords_x > Grid.LOCATION_X_SIZE) ||
            (userBuilding.coords_y > Grid.LOCATION_Y_SIZE))
        {
            canBePlaced = false;
            colorGrid();
        }
        else
        {
            // Every footprint cell must be free for the building's cell type. For a 2x2 building
            // at (3,4) that means cells x 3 to 4 and y 4 to 5, and the first occupied one ends the
            // scan.
            for (int x = userBuilding.coords_x; x < userBuilding.coords_x + sizeX; x++)
            {
                for (int y = userBuilding.coords_y; y < userBuilding.coords_y + sizeY; y++)
                {
                    if (!GameManager.instance.location.cellIsFree(x, y, cellType))
                    {
                        canBePlaced = false;
                        colorGrid();
                        return;
                    }
                }
            }
            canBePlaced = true;
            colorGrid();
        }
    }

    private void setColor(Color newColor)
    {
        if (depthPositioner)
        {
            foreach (Renderer renderer in depthPositioner.innerRenderers)
            {
                Helpers.SetColor(renderer, newColor);
            }
        }
    }

    #endregion

    #region grid
    public void showGrid()
    {
        if (grid == null)
        {
            createGrid();
        }
        grid.SetActive(true);
    }

    public void hideGrid()
    {
        if (grid != null)
        {
            grid.SetActive(false);
        }
    }

    private void createGrid()
    {
        if (grid != null)
        {
            return;
        }

        // The grid is built once and then reused by showGrid and hideGrid.
        grid = new GameObject();
        grid.transform.parent = transform;
        grid.transform.localPosition = Vector3.zero;

        cellList = new List<GameObject>();
        GameObject cellPrefab = GameManager.instance.background.gridLayer.GetComponent<GridController>().gridCell;

        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                GameObject cell = Instantiate(cellPrefab);
                cell.transform.parent = grid.transform; 
                cell.GetComponent<SpriteRenderer>().sortingLayerName = "MovingBuilding";
                // Cells are added x-major, which is the order that getGridCell's index x * sizeY +
                // y expects.
                cellList.Add(cell);

                // Isometric layout with steps of 0.36 across and 0.18 up. For sizeX 2 and sizeY 1,
                // cell (0,0) sits at (-0.36, 0) and cell (1,0) at (0, -0.18).
                float x_pos = (x + y + 1 - sizeX) * (0.36f * 2f) / 2f;
                float y_pos = (-x + y) * 0.36f / 2f;

                cell.transform.localPosition = new Vector3(x_pos, y_pos);
            }
        }

        // One arrow per corner, each mirrored through the signs of its scale.
        arrowsList = new List<GameObject>();
        addArrow(-1, -1);
        addArrow(1, -1);
        addArrow(-1, 1);
        addArrow(1, 1);
    }

    private void addArrow(int scaleX, int scaleY)
    {
        GameObject arrow = new GameObject();
        arrow.name = string.Format("arrow {0} {1}", scaleX, scaleY);
        SpriteRenderer renderer = arrow.AddComponent<SpriteRenderer>();
        // Arrows with scaleY -1 are drawn at half opacity.
        if (scaleY == -1)
        {
            renderer.color = new Color(1, 1, 1, 0.5f);
        }
        renderer.sprite = GameManager.instance.GetImage("arrow_move");
        arrow.transform.parent = grid.transform;
        arrow.transform.localPosition = new Vector3(
            scaleX * (sizeX * (0.36f * 2f) / 4f + 0.18f),
            -scaleY * (sizeY * 0.36f / 4f + 0.09f)
        );
        arrow.transform.localScale = new Vector3(scaleX, scaleY);
        arrow.GetComponent<SpriteRenderer>().sortingLayerName = "MovingBuilding";
        arrowsList.Add(arrow);
    }

    private GameObject getGridCell(int x, int y)
    {
        // Returns null when the grid has not been built or the index is past the end of the list.
        int index = x * sizeY + y;
        if (cellList == null || index > cellList.Count - 1)
        {
            return null;
        }
        return cellList[index];
    }

    private void colorGrid()
    {
        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                SpriteRenderer renderer = getGridCell(x, y).GetComponent<SpriteRenderer>();

                // Each cell turns green if free and red if taken, checked at the building's
                // current coordinates.
                if (GameManager.instance.location.cellIsFree(userBuilding.coords_x + x,
                userBuilding.coords_y + y,
                LocationController.GetCellType(userBuilding.configuration.type)))
                {
                    renderer.color = new Color(0, 1, 0, 0.5f);
                }
                else
                {
                    renderer.color = new Color(1, 0, 0, 0.5f);
                }
            }
        }


        // In addition, the whole grid and its arrows move to another sorting layer whenever the
        // building cannot be placed.
        foreach (GameObject cell in cellList)
        {
            cell.GetComponent<SpriteRenderer>().sortingLayerName = (canBePlaced) ? "MovingBuilding" : "NotAvaliableGrid";
        }
        foreach (GameObject arrow in arrowsList)
        {
            arrow.GetComponent<SpriteRenderer>().sortingLayerName = (canBePlaced) ? "MovingBuilding" : "NotAvaliableGrid";
        }
    }

    #endregion

    #endregion

    // Создание/загрузка постройки
    virtual public void updateBuilding(bool onCreate = false)
    {
        // The base update only reapplies the stored mirroring; subclasses extend it.
        updateRotation();
    }


    public void updatePositions()
    {
        if (depthPositioner == null)
            return;
        depthPositioner.updatePositions();
    }

    // Создание постройки
    virtual public void OnCreateBuilding()
    {
        // Creation goes through updateBuilding with onCreate set to true so subclasses can load
        // their contents.
        updateBuilding(true);
    }

    public void SetOrderInLayer(int order) {
        if (depthPositioner != null) {
            foreach (Renderer renderer in depthPositioner.innerRenderers) {
                renderer.sortingOrder = order;
            }
        }
    }

    /// <summary>
    /// Removes the saved record first, then releases the cells using the same footprint and cell
    /// type they were occupied with, drops the object from the location's list, and destroys it.
    /// </summary>
    virtual public void RemoveBuilding() {
        GameManager.instance.gameState.buildingsHolder.delete(this.userBuilding);
        GameManager.instance.location.freeMapArea(
            new Vector2(userBuilding.coords_x, userBuilding.coords_y)
            , this.sizeX, this.sizeY, this.cellType
        );
        GameManager.instance.location.buildings.Remove(gameObject);
        Destroy(gameObject);
    }

    public void MouseDownAnimation() {
        if (!scaleObject || GameManager.instance.background.isEditMode) {
            return;
        }

        // Killing running tweens first keeps a quick press and release from fighting over the
        // scale.
        scaleObject.transform.DOKill();
        scaleObject.transform.DOScale(new Vector3(pressScaleX, pressScaleY, 1), 0.1f);
    }

    public void MouseUpAnimation() {
        if (!scaleObject || GameManager.instance.background.isEditMode) {
            return;
        }

        scaleObject.transform.DOKill();
        scaleObject.transform.DOScale(new Vector3(1, 1, 1), 0.1f);
    }

    public void ClickAnimation() {
        if (!scaleObject || GameManager.instance.background.isEditMode) {
            return;
        }

        scaleObject.transform.DOKill();
        // Squashes to the press scale over 0.15 s, then returns to 1 over 0.1 s.
        Sequence sequence = DOTween.Sequence();
        sequence.Append(scaleObject.transform.DOScale(new Vector3(pressScaleX, pressScaleY, 1), 0.15f));
        sequence.Append(scaleObject.transform.DOScale(new Vector3(1, 1, 1), 0.1f));
    }
}
