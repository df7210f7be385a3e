/*
 * Keeps the cell-level state of the isometric location map and places building and extension
 * objects on it. fillBlockCells reads the location JSON into blockedCells and the girlMap walk
 * grid; placeBuildings and placeExtensions then create objects from the saved game state, and each
 * placement or removal goes through occupyMapArea or freeMapArea, which update the per-type taken
 * dictionaries (X keys, lists of Y) and girlMap together. A new building with no given cell gets
 * one from FindNextBuildingPosition next to a building of the same group, or else from the
 * GetFreeArea spiral around the cell from getCenterScreenCell. The free-cell checks read
 * blockedCells, the map for the cell type and extensionMap, so searches respect blocked cells only
 * once fillBlockCells has run. The remaining methods toggle colliders and transparency for edit
 * mode and refresh neighbouring buildings of the same group.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System.Linq;

public class LocationController
{
    /// <summary>
    /// Cell types choose which taken dictionary a cell goes into in occupyCell: building cells go
    /// to takenMap, road cells to takenRoadMap and extension cells to extensionMap.
    /// </summary>
    public const int CELL_TYPE_BUILDING = 1;
    public const int CELL_TYPE_ROAD     = 2;
    public const int CELL_TYPE_EXTENSION     = 3;

    /// <summary>
    /// Values stored in girlMap; a new int array starts all zero, so every cell is GIRL_MAP_FREE
    /// until fillBlockCells or occupyMapArea changes it.
    /// </summary>
    public const int GIRL_MAP_FREE = 0;
    public const int GIRL_MAP_BLOCKED = 1;
    public const int GIRL_MAP_WALKABLE = 2;

    /// <summary>
    /// placeExtensions compares the stored building count with this value, together with user level
    /// 1, to detect an untouched starting game.
    /// </summary>
    public const int START_BUILDINGS_COUNT = 423;

	/// <summary>
	/// Parsed location JSON, indexed [x][y]; each cell value is read as a string type code.
	/// </summary>
	private JSONNode userLocation;
    /*
	 * appearance of extension on field by extensionId
	 * it's not level of ext
	 */
	public List<Vector2> extensionPositions = new List<Vector2> {

		/* 0 */ new Vector2(0, 18),  /* 1 */ new Vector2(7, 18),  /* 2 */ new Vector2(14, 18),  /* 3 */ new Vector2(21, 18),

		/* 4 */ new Vector2(0, 25), /* 5 */ new Vector2(7, 25), /* 6 */ new Vector2(14, 25), /* 7 */ new Vector2(21, 25),  /* 8 */ new Vector2(28, 25),

		/* 9 */ new Vector2(0, 32), /* 10*/ new Vector2(7, 32), /*11*/ new Vector2(14, 32),  /*12*/ new Vector2(21, 32), /*13*/ new Vector2(28, 32),

		/*14 */ new Vector2(0, 39), /*15*/ new Vector2(7, 39),  /*16*/ new Vector2(14, 39),   /*17*/ new Vector2(21, 39), /*18*/ new Vector2(28, 39), /*19*/ new Vector2(63, 39),

		/*20*/ new Vector2(0, 46),  /*21*/ new Vector2(7, 46),  /*22*/ new Vector2(14, 46),  /*23*/ new Vector2(21, 46), /*24*/ new Vector2(28, 46), /*25*/ new Vector2(35, 46), /*26*/ new Vector2(42, 46), /*27*/ new Vector2(49, 46), /*28*/ new Vector2(56, 46), /*29*/ new Vector2(63, 46),

		/*30*/ new Vector2(0, 53),  /*31*/ new Vector2(7, 53),  /*32*/ new Vector2(14, 53),  /*33*/ new Vector2(21, 53), /*34*/ new Vector2(28, 53), /*35*/ new Vector2(35, 53), /*36*/ new Vector2(42, 53), /*37*/ new Vector2(49, 53), /*38*/ new Vector2(56, 53), /*39*/ new Vector2(63, 53),

		/*40*/ new Vector2(0, 60),  /*41*/ new Vector2(7, 60),  /*42*/ new Vector2(14, 60),  /*43*/ new Vector2(21, 60), /*44*/ new Vector2(28, 60), /*45*/ new Vector2(35, 60), /*46*/ new Vector2(42, 60), /*47*/ new Vector2(49, 60), /*48*/ new Vector2(56, 60), /*49*/ new Vector2(63, 60),

		/*50*/ new Vector2(7, 67),  /*51*/ new Vector2(14, 67),  /*52*/ new Vector2(21, 67),  /*53*/ new Vector2(28, 67), /*54*/ new Vector2(49, 67), /*55*/ new Vector2(56, 67), /*56*/ new Vector2(63, 67),

		/*57*/ new Vector2(28, 18),  /*58*/ new Vector2(28, 11), /*59*/ new Vector2(63, 32), /*60*/ new Vector2(63, 25)
	};
    
    private List<Vector2> girlWalkablePoints = new List<Vector2>();

    /* all blocked cell. no need to update */
    public Dictionary<int, List<int> > blockedCells = new Dictionary<int, List<int> >();

    /* all taken cell. dynamically updated keys - X, value - Y. Building cells */
    public Dictionary<int, List<int> > takenMap = new Dictionary<int, List<int> >();

    /* all taken cell. dynamically updated keys - X, value - Y. Road cells */
    public Dictionary<int, List<int> > takenRoadMap = new Dictionary<int, List<int> >();

    /* all extensions cells. updated when extensionPositions updated */
    public Dictionary<int, List<int> > extensionMap = new Dictionary<int, List<int> >();

    /* describe where girl can walk on location map */
    public int[,] girlMap = new int[Grid.LOCATION_X_SIZE, Grid.LOCATION_Y_SIZE];

    /* array of placed buildings */
    public List<GameObject> buildings = new List<GameObject>();

    /* array of placed extensions */
    public List<GameObject> extensions = new List<GameObject>();


    /// <summary>
    /// Links each loaded UserBuilding to its Building component; placeBuildings fills it, and
    /// GetLastPlacedBuilding, GetBuildingOnPosition and GetBuildingWithUserBuilding read it.
    /// </summary>
    public Dictionary<UserBuilding, Building> PlacedBuildings = new Dictionary<UserBuilding, Building>();

    /// <summary>
    /// All map state starts empty and is filled by fillBlockCells, placeBuildings and
    /// placeExtensions.
    /// </summary>
    public LocationController()
    {
    }   

	/*
	 * Заполнить из файла массив заблокированных ячеек
	 */ 
    public void fillBlockCells() { 
        // Parses the grid anew on each call, but blockedCells lists are only appended to, so a
        // second call would add each blocked Y to its list again.
        userLocation = JSON.Parse(GameManager.instance.userLocationJson.text);
    	for (int j = 0; j < Grid.LOCATION_X_SIZE; j++) {
    		for (int i = 0; i < Grid.LOCATION_Y_SIZE; i++) {
	    		// The outer loop runs over LOCATION_X_SIZE, so the first JSON index is X and the
	    		// second is Y.
	    		string type = userLocation[j][i];
    	        // Only the codes "1", "2" and "3" count as blocked; any other value leaves the
    	        // cell out of blockedCells and leaves girlMap unchanged.
    	        if (new string[]{"1","2","3"}.Contains(type)) {
                    if (!blockedCells.ContainsKey(j)) {
    	            	blockedCells[j] = new List<int>();
                    }
    	            blockedCells[j].Add(i);
                    // Code "2" cells are blocked for buildings yet marked walkable in girlMap, so
                    // building placement and walking treat them differently.
                    bool cellWalkable = type == "2";
                    if (cellWalkable) {
                        girlMap[j, i] = LocationController.GIRL_MAP_WALKABLE;
                    }

                    // This runs after the walkable assignment and wins over it: with code "2", a
                    // cell at X 63 inside InGameArea ends as GIRL_MAP_BLOCKED, while one at X 62
                    // stays WALKABLE.
                    bool outsideOfViewableArea = j > 62;
                    if (InGameArea(j, i) && outsideOfViewableArea) {
                        girlMap[j, i] = LocationController.GIRL_MAP_BLOCKED;
                    }
    	        }
	    	}
        }
    }

    /*
     * Нарисовать постройки
     */
    public void placeBuildings() { 
        // Creates one GameObject per stored UserBuilding in list order; a second call would create
        // duplicates, and PlacedBuildings.Add throws for a key already present.
        foreach (UserBuilding building in GameManager.instance.gameState.buildingsHolder.list) {
            
            // Buildings kept in storage have no cell on the map, so they get no object and occupy
            // nothing.
            if (building.position == UserBuilding.POSITION_IN_STORAGE)
            {
                continue;
            }

            BuildingConfiguration buildingConfiguration = GameConfiguration.GetBuilding(building.building_id);
            // Decorations are looked up in GameManager.instance.buildings by const_name and all
            // other types by image, the same rule PlaceNewBuilding uses.
            var buildingRecourceName = BuildingConfiguration.IsDecoration(buildingConfiguration.type)? buildingConfiguration.const_name : buildingConfiguration.image;
            GameObject buildingObject = Object.Instantiate(GameManager.instance.buildings[buildingRecourceName]);
            Building buildingComponent = buildingObject.GetComponent<Building>();
            buildingComponent.userBuilding = building;
            buildingObject.name = building.id.ToString() + " " + buildingRecourceName;

            buildingObject.transform.parent = GameManager.instance.background.gridLayer.transform;

            GameObject leftCorner = buildingObject.transform.Find("LeftCorner").gameObject;
            // Aligns the prefab's LeftCorner child, not its pivot, with the building's cell:
            // Grid.isoToScr gives the point in grid-layer space, TransformPoint makes it world
            // space, and the corner's local offset is subtracted.
            buildingObject.transform.position = GameManager.instance.background.gridLayer.transform.TransformPoint( 
                     Grid.isoToScr(new Vector2(building.coords_x, building.coords_y))
                ) - leftCorner.transform.localPosition;

            var cellType = BuildingConfiguration.isRoad(buildingConfiguration.type) ? LocationController.CELL_TYPE_ROAD : LocationController.CELL_TYPE_BUILDING;
            
            // Marks the full sizeX by sizeY rectangle from the stored coords as taken; for
            // building cells this also blocks the inner cells in girlMap.
            occupyMapArea(new Vector2(building.coords_x, building.coords_y), buildingComponent.sizeX, buildingComponent.sizeY, cellType);

            // A building whose coords fall off the location grid and whose configuration type is 4
            // counts as the train station; SetBuildingsAvailability uses the same bounds test.
            var outsideOfLocation = building.coords_x < 0 || building.coords_y < 0 || building.coords_x >= Grid.LOCATION_X_SIZE || building.coords_y >= Grid.LOCATION_Y_SIZE;
            var isTrainStation = outsideOfLocation && building.configuration.type == 4;
            // Fences at column 0 or row 0 that GameConfiguration lists as start buildings also
            // lose their collider, like the train station.
            var isFenceToRemove = building.coords_x == 0 || building.coords_y == 0;
            var needToBeRemoved = (isFenceToRemove && BuildingConfiguration.isFence(buildingConfiguration.type) && GameConfiguration.IsStartBuilding(buildingConfiguration.group_type, building.coords_x, building.coords_y));
            if (isTrainStation || needToBeRemoved) {
                // In MODE_STARTMAP_EDIT the collider stays on, so these objects remain clickable
                // in that mode.
                if (GameManager.instance.GUI.currentGameMode != MainGUI.MODE_STARTMAP_EDIT) {
					buildingObject.GetComponent<PolygonCollider2D>().enabled = false;
				}
			}
          
            buildings.Add(buildingObject);
            // Registration goes through GameManager.instance.location rather than this, so the
            // entry lands in the PlacedBuildings of the controller the GameManager holds.
            GameManager.instance.location.PlacedBuildings.Add(buildingComponent.userBuilding, buildingComponent);
            // OnCreateBuilding runs only after the object is positioned, its cells are occupied
            // and it is in both collections.
            buildingComponent.OnCreateBuilding();
            
        }
    }

    /*
     * Нарисовать сетку
     */
    public void drawGrid() {
        // Parses the same JSON text as fillBlockCells and hands it to the GridController;
        // blockedCells and girlMap are not touched here.
        userLocation = JSON.Parse(GameManager.instance.userLocationJson.text);
        GameManager.instance.background.gridLayer.GetComponent<GridController>().drawGrid(userLocation);
    }

    /*
     * Нарисовать расширения
     */
    public void placeExtensions() {

        // Extension ids are the list index plus one, so extensionPositions[0] is id 1; the list
        // holds 61 entries, giving ids 1 to 61.
        for (int i = 0; i < extensionPositions.Count; i++) {
            var extId = i + 1;
            Vector2 coords = extensionPositions[i];
            int x = (int)coords.x;
            int y = (int)coords.y;
            // A UserExtension that does not exist yet is created and added to extensionsHolder, so
            // after the loop the game state holds an entry for every position.
            var userExt = GameManager.instance.gameState.GetUserExtension(extId);
            if (userExt == null) {
				// True only for a level 1 player whose building list still has exactly
				// START_BUILDINGS_COUNT entries.
				var simpleGameStart = GameManager.instance.gameState.getUserLevel() == 1 && GameManager.instance.gameState.buildingsHolder.list.Count == LocationController.START_BUILDINGS_COUNT;
                // Picks the last four ids: with 61 positions Count - 4 is 57, so ids 58 to 61, at
                // (28, 18), (28, 11), (63, 32) and (63, 25), qualify.
                var hideExtension = extId > extensionPositions.Count - 4;
                userExt = new UserExtension(extId);
				// Outside a simple start, these newly created last four are marked ready with a
				// finish time already past; in a simple start they stay as freshly created.
				if (!simpleGameStart) {
                    if (hideExtension) {
						userExt.finishTime = Helpers.GetCurrentTime() - 1;
						userExt.status = UserExtension.STATUS_READY;
					}
				}
                GameManager.instance.gameState.extensionsHolder.add(userExt);
            }

            // Only extensions that are not ready get a GameObject, cells in extensionMap and
            // blocked girlMap cells; ready ones leave their square free.
            if (!userExt.isReady) {
                GameObject ext = Object.Instantiate(GameManager.instance.buildings["ext"]);
                var extComponent = ext.GetComponent<Extension>();
                extComponent.id = extId;
                extComponent.coordX = x;
                extComponent.coordY = y;
                ext.name = extId + " ext";
                extComponent.userExtension = userExt;
                ext.transform.parent = GameManager.instance.background.gridLayer.transform;

                GameObject leftCorner = ext.transform.Find("LeftCorner").gameObject;
                // Uses the same LeftCorner alignment as buildings, with the extension's top-left
                // cell from extensionPositions.
                ext.transform.position = GameManager.instance.background.gridLayer.transform.TransformPoint( 
                        Grid.isoToScr(coords)
                    ) - leftCorner.transform.localPosition;


                // Occupies an EXTENSION_SIZE square, and CELL_TYPE_EXTENSION blocks every covered
                // cell inside InGameArea in girlMap.
                occupyMapArea(coords, ExtensionConfiguration.EXTENSION_SIZE, ExtensionConfiguration.EXTENSION_SIZE, LocationController.CELL_TYPE_EXTENSION);

                extComponent.SetBuildingsClickable(false);
                extensions.Add(ext);
            }

        }

        Debug.Log("EXTERNSIONS COUNT " + GameManager.instance.gameState.GetStartedExtensionsCount());
    }

    /// <summary>
    /// Creates the object for a new UserBuilding, chooses its cell when none is given, writes the
    /// cell back into coords_x and coords_y, occupies it and scrolls the background to it.
    /// </summary>
    public Building PlaceNewBuilding(UserBuilding userBuilding, Vector2 isoPoint = default(Vector2))
    {
        var buildingRecourceName = BuildingConfiguration.IsDecoration(userBuilding.configuration.type) ? userBuilding.configuration.const_name : userBuilding.configuration.image;

        GameObject buildingObject = Object.Instantiate(GameManager.instance.buildings[buildingRecourceName]);
        buildingObject.transform.parent = GameManager.instance.background.gridLayer.transform;
        Building buildingComponent = buildingObject.GetComponent<Building>();

        // The zero vector doubles as 'no position given', so a caller cannot ask for cell (0, 0)
        // itself; the search below runs instead.
        if (isoPoint == new Vector2(0, 0)) {
            var scrCell = getCenterScreenCell();

            // First choice is a cell next to an existing building of the same group, trying the
            // direction of the latest move first.
            isoPoint = FindNextBuildingPosition(
                    buildingComponent.sizeX,
                    buildingComponent.sizeY,
                    userBuilding.configuration.group_type,
                    CalculateNextDirection(userBuilding.configuration.group_type));

            // FindNextBuildingPosition reports failure as Vector2.zero; then GetFreeArea spirals
            // out from the centre cell, checking the road or building map according to the type.
            if (isoPoint == Vector2.zero) {
                isoPoint = GetFreeArea((int)scrCell.x, (int)scrCell.y, buildingComponent.sizeX, buildingComponent.sizeY, GetCellType(userBuilding.configuration.type));
            }

            // Until quest Tutorial_11 is completed, cell (53, 16) replaces whatever the searches
            // found, and it is not checked for being free.
            if (!GameManager.instance.TutorialEngine.IsQuestCompleted("Tutorial_11"))
            {
                isoPoint = new Vector2(53, 16);
            }

            // If every search failed, the centre cell is used even though it was not found free.
            if (isoPoint == Vector2.zero)
				isoPoint = scrCell;
        }

        // Coordinates are stored rounded, e.g. an isoPoint of (12.6, 3.2) is saved as (13, 3),
        // while the object is positioned from isoPoint as given.
        userBuilding.coords_x = Mathf.RoundToInt(isoPoint.x);
        userBuilding.coords_y = Mathf.RoundToInt(isoPoint.y);
        GameObject leftCorner = buildingObject.transform.Find("LeftCorner").gameObject;
        buildingObject.transform.position = GameManager.instance.background.gridLayer.transform.TransformPoint( 
                Grid.isoToScr(isoPoint)
            ) - leftCorner.transform.localPosition;
        buildingComponent.userBuilding = userBuilding;
        var cellType = BuildingConfiguration.isRoad(userBuilding.configuration.type) ? LocationController.CELL_TYPE_ROAD : LocationController.CELL_TYPE_BUILDING;
        occupyMapArea(isoPoint, buildingComponent.sizeX, buildingComponent.sizeY, cellType);

        // The object is added to buildings only; PlacedBuildings is not changed by this method.
        buildings.Add(buildingObject);

        GameManager.instance.background.MoveToPosition(buildingObject.transform.parent.TransformPoint(buildingObject.transform.localPosition));

        return buildingComponent;
    }

    /// <summary>
    /// Returns the direction from the second-latest to the latest placed building, or 0 when fewer
    /// than two exist, which leaves OrderDirections in its default order.
    /// </summary>
    int CalculateNextDirection(int groupType)
    {
        var lastPlacedBuilding = GetLastPlacedBuilding(groupType);
        var secondLastPlacedBuilding = GetLastPlacedBuilding(groupType, 2);

		if(lastPlacedBuilding == null || secondLastPlacedBuilding == null) {
            return 0;
        }

        var direction = GetDirection(new Vector2(secondLastPlacedBuilding.coords_x, secondLastPlacedBuilding.coords_y), new Vector2(lastPlacedBuilding.coords_x, lastPlacedBuilding.coords_y));

        return direction;
    }

    public UserBuilding GetLastPlacedBuilding(int groupType, int indexFromEnd = 1)
    {
        var placedBuildingsList = PlacedBuildings.Keys.ToList();

        // Fewer entries than requested gives null, e.g. one placed building and indexFromEnd 2.
        if (placedBuildingsList.Count < indexFromEnd)
        {
            return null;
        }

        // Sorts every key of PlacedBuildings ascending by finish_time, so the latest finish is
        // last.
        var sortedList = placedBuildingsList.OrderBy(b => b.finish_time).ToList();

        // Counts back from the end: with five entries, indexFromEnd 1 picks index 4 and
        // indexFromEnd 2 picks index 3.
        var item = sortedList[(sortedList.Count - indexFromEnd)];
        
        return item;
    }
    public Vector2 getCenterScreenCell()
    {
        // Negates the grid layer's position and converts it from screen to iso coordinates; the
        // result may be fractional or off the grid.
        return (Vector2)Grid.scrToIso(-GameManager.instance.background.gridLayer.transform.position);
    }

    public void occupyMapArea(Vector2 position, int sizeX, int sizeY, int cellType)
    {
        // Covers x from position.x to position.x + sizeX - 1, and y likewise, after truncating the
        // position to int.
        for(int ix = (int)position.x; ix < (int)position.x + sizeX; ix++) {
            for (int iy = (int)position.y; iy < (int)position.y + sizeY; iy++) {
                // Taken maps are updated through GameManager.instance.location, while girlMap
                // below is this instance's own.
                GameManager.instance.location.occupyCell(ix, iy, cellType);

                if (InGameArea(ix, iy) && cellType == CELL_TYPE_EXTENSION) {
                    girlMap[ix, iy] = GIRL_MAP_BLOCKED;
                }

                // Buildings block only their inner cells, skipping the footprint's first column
                // and first row: a 3x3 building at (10, 10) blocks the four cells (11..12,
                // 11..12). Roads never change girlMap.
                bool iyIsInnerAreaAndICellIsBuilding = InGameArea(ix, iy) && cellType == CELL_TYPE_BUILDING && ix != (int)position.x && iy != (int)position.y;
                if (iyIsInnerAreaAndICellIsBuilding) {
                    girlMap[ix, iy] = LocationController.GIRL_MAP_BLOCKED;
                }
            }
        }
    }

    /// <summary>
    /// Reverses occupyMapArea for the same rectangle and cell type.
    /// </summary>
    public void freeMapArea(Vector2 position, int sizeX, int sizeY, int cellType)
    {
		for(int ix = (int)position.x; ix < (int)position.x + sizeX; ix++) {
			for (int iy = (int)position.y; iy < (int)position.y + sizeY; iy++) {
                GameManager.instance.location.freeCell(ix, iy, cellType);
                // For buildings and extensions every freed cell inside InGameArea becomes
                // GIRL_MAP_FREE, including the footprint edge that occupyMapArea left alone; roads
                // leave girlMap as it is.
                if (InGameArea(ix, iy)) {
                    if (cellType == CELL_TYPE_BUILDING || cellType == CELL_TYPE_EXTENSION) {
                        girlMap[ix, iy] = LocationController.GIRL_MAP_FREE;
                    }
                }
			}
		}
    }

    /*
     * Проверка ячейки на обьекты
     */
    public bool cellIsFree(int x, int y, int cellType)
    {
        // Only CELL_TYPE_BUILDING and CELL_TYPE_ROAD select a map here; every caller in this class
        // passes a GetCellType result, which is one of the two.
        Dictionary<int, List<int>> map = null;
        if (cellType == CELL_TYPE_BUILDING) {
            map = takenMap;
        } else if (cellType == CELL_TYPE_ROAD) {
            map = takenRoadMap;
        }

        // A cell is free only when it is on the grid, not in blockedCells, not taken in its own
        // type's map and not under an extension; the other type's map is not read, so a building
        // does not make a road check fail or the reverse. Off-grid cells return false before any
        // lookup.
        if (x < 0 || x >= Grid.LOCATION_X_SIZE || y < 0 || y >= Grid.LOCATION_Y_SIZE ||
                (blockedCells.ContainsKey(x) && (blockedCells[x].IndexOf(y) != -1)) ||
                (map.ContainsKey(x) && (map[x].IndexOf(y) != -1)) || 
                (extensionMap.ContainsKey(x) && (extensionMap[x].IndexOf(y) != -1))) {
            return false;
        } else {
        	return true;
        }
    }



    /// <summary>
    /// Search for free position next to placed buildings of the same group
    /// </summary>
    /// <param name="sizeX">Building width (X)</param>
    /// <param name="sizeY">Building height (Y)</param>
    /// <param name="buildingGroupType">Group type of building we want to find place for</param>
    /// <param name="direction">
    /// 1 = Left,
    ///	2 = Right,
    /// 3 = Top,
    /// 4 = Bottom 
    /// </param>
    /// <returns>First found free position</returns>
    public Vector2 FindNextBuildingPosition(int sizeX, int sizeY, int buildingGroupType, int direction = 0){
        // Walks the stored building list backwards, so buildings later in the list are tried as
        // anchors first.
        for (int buildingIndex = GameManager.instance.gameState.buildingsHolder.list.Count - 1; buildingIndex > 0; buildingIndex--) {
            UserBuilding userBuilding = GameManager.instance.gameState.buildingsHolder.list[buildingIndex];

            if (userBuilding.InStorage || userBuilding.configuration.group_type != buildingGroupType)
                continue;

            //Cell type of the building we compare with to get right cell taken map.
            int compareBuildingCellType = GetCellType(userBuilding.configuration.type);
            // The preferred direction goes first, and the order is rebuilt for every anchor
            // building.
            List<int> orderedDirections = OrderDirections(direction);

            foreach (int directionToCheck in orderedDirections)
            {
                // The offset uses the new building's size, not the anchor's: for an anchor at (20,
                // 30) and a new 2x3 building, left is (18, 30), bottom (20, 33), right (22, 30)
                // and top (20, 27).
                Vector2 positionInDirection = PositionInDirection(userBuilding.coords_x, userBuilding.coords_y, sizeX, sizeY, directionToCheck);

                // A candidate needs its top-left on the grid and a free footprint in the map of
                // the anchor's cell type.
                if (Grid.cellOnGrid((int)positionInDirection.x, (int)positionInDirection.y) && areaIsFree((int)positionInDirection.x,
                      (int)positionInDirection.y, sizeX, sizeY, compareBuildingCellType)) {
                    return positionInDirection;
                }
            }
        }
        // Vector2.zero means no anchor had room; PlaceNewBuilding treats it as not found.
        return new Vector2();
    }

    /// <summary>
    /// Default order is left, bottom, right, top; a non-zero firstDirection moves to the front,
    /// e.g. DIR_RIGHT gives right, left, bottom, top.
    /// </summary>
    static List<int> OrderDirections(int firstDirection = 0)
    {
        //Add basic directions into the list
        List<int> directions = new List<int>() { Building.DIR_LEFT, Building.DIR_BOT, Building.DIR_RIGHT, Building.DIR_TOP };

        if (firstDirection == 0) {
            return directions;
        }

        directions.Remove(firstDirection);
        directions.Insert(0, firstDirection);
        return directions;
    }

    static Vector2 PositionInDirection(int x, int y, int sizeX, int sizeY, int direction)
    {
        switch (direction)
        {
            case Building.DIR_LEFT:
                return new Vector2(x - sizeX, y);
            case Building.DIR_RIGHT:
                return new Vector2(x + sizeX, y);
            case Building.DIR_TOP:
                return new Vector2(x, y - sizeY);
            case Building.DIR_BOT:
                return new Vector2(x, y + sizeY);
        }
        // Any other direction value gives (0, 0).
        return new Vector2();
    }

    /// <summary>
    /// Tests X before Y, so a diagonal move reports a horizontal direction: (5, 5) to (7, 9) gives
    /// DIR_RIGHT. Smaller y means top, matching PositionInDirection, and positions equal within
    /// Helpers.FloatEqueal give 0.
    /// </summary>
    public static int GetDirection(Vector2 position1, Vector2 position2)
    {
        if (!Helpers.FloatEqueal(position2.x, position1.x) && position2.x > position1.x)
        { //Right
            return Building.DIR_RIGHT;
        }
        if (!Helpers.FloatEqueal(position2.x, position1.x) && position2.x < position1.x)
        { //Left
            return Building.DIR_LEFT;
        }
        if (!Helpers.FloatEqueal(position2.y, position1.y) && position2.y > position1.y)
        { //Bottom
            return Building.DIR_BOT;
        }
        if (!Helpers.FloatEqueal(position2.y, position1.y) && position2.y < position1.y)
        { //Top
            return Building.DIR_TOP;
        }

        return 0;
    }

    /*
     * Ищет первый свободный квардат
                      -> 1
               -> 2
       -> 3
       x y
     */
    public Vector2 GetFreeArea(int x, int y, int sizeX, int sizeY, int cellType)
    {
        // step and side hold the current X and Y move; the walk turns onto the next direction only
        // when that cell is unvisited, which makes it spiral outward around the start.
        bool found = false;
        int step = 1;  
        int side = 0; 
        HashSet<Vector2> visitedCellsMap = new HashSet<Vector2>();

        for(int i = 0; i < Grid.LOCATION_X_SIZE * Grid.LOCATION_Y_SIZE; i++)
        {
            // The start cell is tested before any move; off-grid cells are walked through but
            // never accepted.
            if (Grid.cellOnGrid(x, y) && areaIsFree(x, y, sizeX, sizeY, cellType)) {
                found = true;
                break;
            }
            visitedCellsMap.Add(new Vector2(x, y));
            // Traced as offsets from the start, the walk visits (0, 0), (0, -1), (-1, -1), (-1,
            // 0), (-1, 1), (0, 1), (1, 1), (1, 0), each ring wrapping the cells already visited.
            int nextVisitCheckX = side;
            int nextVisitCheckY = side != 0 ? step : -step;

            bool cellIsNotVisited = !visitedCellsMap.Contains(new Vector2(x + nextVisitCheckX, y + nextVisitCheckY));
            if (cellIsNotVisited) {
                step = nextVisitCheckX;
                side = nextVisitCheckY;
            }

            x += step;
            y += side;
        }

        // Vector2.zero means nothing was found within LOCATION_X_SIZE * LOCATION_Y_SIZE steps.
        return !found ? Vector2.zero : new Vector2(x, y);
    }
    
    /*
     * Проверка - свободна ли площадь
     */
    public bool areaIsFree(int x, int y, int sizeX, int sizeY, int cellType)
    {
		// Checks the sizeX by sizeY rectangle from (x, y) and stops at the first cell that is not
		// free; a size of zero returns true.
		for(int ix = x; ix < x + sizeX; ix++) {
			for (int iy = y; iy < y + sizeY; iy++) {
				if (!cellIsFree(ix, iy, cellType)) {
					return false;
				}
			}
		}
		return true;
    }

    /*
     * Занять ячейку
     */
    public void occupyCell(int x, int y, int cellType)
    {

        Dictionary<int, List<int>> map = null;
        if (cellType == CELL_TYPE_BUILDING) {
            map = takenMap;
        } else if (cellType == CELL_TYPE_ROAD) {
            map = takenRoadMap;
        } else if (cellType == CELL_TYPE_EXTENSION) {
            map = extensionMap;
        }

        // Y values are appended without a duplicate check: occupying a cell twice stores y twice,
        // and a single freeCell removes only one copy, so the cell stays taken.
        if (!map.ContainsKey(x)) {
            map.Add(x, new List<int>{y});
        } else {
            map[x].Add(y);
        }
    }

    /*
     * Освободить ячейку
     */
    public void freeCell(int x, int y, int cellType)
    {
        Dictionary<int, List<int>> map = null;
        if (cellType == CELL_TYPE_BUILDING) {
            map = takenMap;
        } else if (cellType == CELL_TYPE_ROAD) {
            map = takenRoadMap;
        } else if (cellType == CELL_TYPE_EXTENSION) {
            map = extensionMap;
        }

        // A column with no entry is ignored; List.Remove drops only the first matching y, and
        // emptied lists stay in the dictionary.
        if (map.ContainsKey(x)) {
            List<int> map_y = map[x];
            map_y.Remove(y);
        }
    }

    public void printMap(Dictionary<int, List<int>> map)
    {
        // Logs one line per X key with its Y list, e.g. "Key 4 values: 7, 8".
        foreach(int key in map.Keys) {
            Debug.Log("Key " + key + " values: " + string.Join(", ",map[key].Select(x => x.ToString()).ToArray()));
        }
    }

    public bool IsBlocked(int x, int y)
    {

        // Any cell outside the location grid counts as blocked, so an extension on the map edge
        // finds no open neighbour on that side.
        if (x < 0 || x >= Grid.LOCATION_X_SIZE) {
            return true;
        }
        if (y < 0 || y >= Grid.LOCATION_Y_SIZE) {
            return true;
        }
         
        return blockedCells.ContainsKey(x) && (blockedCells[x].IndexOf(y) != -1);
    }

    public bool IsExtension(int x, int y)
    {
        // Reads only extensionMap, which holds the squares of extensions that placeExtensions
        // drew.
        return extensionMap.ContainsKey(x) && (extensionMap[x].IndexOf(y) != -1);
    }

    /// <summary>
    /// Sets the extensions avaliability.
    /// Extension must have empty space near him
    /// </summary>
    public void SetExtensionsAvaliability()
    {
		// Recomputes availability for every drawn extension from the current blockedCells and
		// extensionMap.
		foreach(GameObject gameObject in extensions) {
			Extension extension = gameObject.GetComponent<Extension>();
            extension.SetAvaliablity(ExtensionIsAvaliable(extension));
		}
    }

    public bool ExtensionIsAvaliable(Extension extension)
    {
        // Scans the column just left and just right of the square; the loop below scans the rows
        // just above and below, and diagonal corner cells are not checked.
        for (int i = extension.coordY; i < extension.coordY + ExtensionConfiguration.EXTENSION_SIZE; i++) {
            if (!IsBlocked(extension.coordX - 1, i) && !IsExtension(extension.coordX - 1, i))
            {
                // One side cell that is neither blocked nor under another extension is enough;
                // buildings and roads in takenMap or takenRoadMap do not count against it.
                return true;
            }

            if (!IsBlocked(extension.coordX + ExtensionConfiguration.EXTENSION_SIZE, i) && !IsExtension(extension.coordX + ExtensionConfiguration.EXTENSION_SIZE, i))
            {
                return true;
            }
        }

        for (int i = extension.coordX; i < extension.coordX + ExtensionConfiguration.EXTENSION_SIZE; i++) {
            if (!IsBlocked(i, extension.coordY - 1) && !IsExtension(i, extension.coordY - 1))
            {
                return true;
            }

            if (!IsBlocked(i, extension.coordY + ExtensionConfiguration.EXTENSION_SIZE) && !IsExtension(i, extension.coordY + ExtensionConfiguration.EXTENSION_SIZE))
            {
                return true;
            }

        }

        // Reached only when every side cell is off-grid, blocked or under another extension.
        return false;
    }

    public static int GetCellType(int buildingType)
    {
        // Every type that is not a road is treated as a building cell.
        return  BuildingConfiguration.isRoad(buildingType)
            ? LocationController.CELL_TYPE_ROAD
            : LocationController.CELL_TYPE_BUILDING;
    }

    /// <summary>
    /// Get Building on position.
    /// </summary>
    /// <param name="x">The x coordinate</param>
    /// <param name="y">The y coordinate</param>
    /// <returns>Building</returns>
    public Building GetBuildingOnPosition(int x, int y, int groupType = 0)
    {

        // Matches only the top-left cell in coords_x and coords_y, not every covered cell, and
        // only buildings in PlacedBuildings; the first match in list order wins, and groupType 0
        // accepts any group.
        foreach (UserBuilding building in GameManager.instance.gameState.buildingsHolder.list) {
            if (building.coords_x == x && building.coords_y == y && PlacedBuildings.ContainsKey(building)) {
                if (groupType == 0 || building.configuration.group_type == groupType) {
                    return PlacedBuildings[building];
                }
            }
        }
        return null;
    }

    public void SetMapForEditMode(bool isAvaliable)
    {
        SetBuildingsAvailability(isAvaliable);
        SetExtensionsBuildingsAvailability(isAvaliable);
    }

    public void SetBuildingsAvailability(bool isAvailable)
    {
        foreach (GameObject gameObject in buildings) {
            Building building = gameObject.GetComponent<Building>();

            // Only buildings whose configuration type is in background.notMovableBuildigs change:
            // they fade to 0.5 alpha and lose their collider when isAvailable is false.
            if (GameManager.instance.background.notMovableBuildigs.IndexOf(building.userBuilding.configuration.type) != -1) {
                building.setAlpha(isAvailable ? 1f: 0.5f);
                var collider = building.GetComponent<PolygonCollider2D>();
                bool buildingIsTrainStation = 
                    building.userBuilding.coords_x < 0 || 
                    building.userBuilding.coords_y < 0 || 
                    building.userBuilding.coords_x >= Grid.LOCATION_X_SIZE || 
                    building.userBuilding.coords_y >= Grid.LOCATION_Y_SIZE;
                // Buildings off the location grid keep the collider state placeBuildings gave
                // them.
                if (collider != null && !buildingIsTrainStation) {
                    collider.enabled = isAvailable;
                }
            }
        }       
    }

    public void SetExtensionsBuildingsAvailability(bool isAvailable)
    {
        foreach (GameObject gameObject in extensions) {
            var collider = gameObject.GetComponent<PolygonCollider2D>();
            collider.enabled = isAvailable;

            var depthPositioner = gameObject.GetComponent<DepthPositioner>();
            // Alpha is set on each inner renderer of the DepthPositioner, 1 when available and 0.5
            // otherwise.
            foreach (Renderer r in depthPositioner.innerRenderers) {
                Helpers.SetAlpha(r, isAvailable ? 1f: 0.5f);
            } 

            // Turning availability on re-applies SetBuildingsClickable(false), the same call
            // placeExtensions makes for each drawn extension.
            if (isAvailable) {
                Extension extension = gameObject.GetComponent<Extension>();
                extension.SetBuildingsClickable(false);
            }
        }   
    }

    public bool InGameArea(int x, int y)
    {
        // Row 0 and column 0 are excluded, unlike the bounds test in cellIsFree: InGameArea(0, 5)
        // is false, so occupy and free never change girlMap at x = 0 or y = 0.
        return x > 0 && x < Grid.LOCATION_X_SIZE && y >0 && y < Grid.LOCATION_Y_SIZE;
    }

    public Building GetBuildingWithUserBuilding(UserBuilding userBuilding)
    {
        Building build;
        // TryGetValue leaves build null when the UserBuilding is not in PlacedBuildings.
        PlacedBuildings.TryGetValue(userBuilding, out build);

        return build;
    }

    public void UpdateNeighbours(UserBuilding building) {
        // Each neighbour is looked up by exact top-left cell within the same group and refreshed
        // with updateBuilding; empty cells are skipped.
        List<Vector2> coordinatesOfNeighbours = GetNeighbourCoordinates(building);

        foreach (var coordinate in coordinatesOfNeighbours) {
            var neigbour = GameManager.instance.location.GetBuildingOnPosition((int)coordinate.x, (int)coordinate.y, building.configuration.group_type);
            if (neigbour != null) {
                neigbour.updateBuilding();
            }
        }
    }

    List<Vector2> GetNeighbourCoordinates(UserBuilding building)
    {
        var coordX = building.coords_x;
        var coordY = building.coords_y;

        var buildingWidth = building.configuration.height; //Not a typo, height and width are confused in building configuration
        var buildingHeight = building.configuration.width; //Not a typo, height and width are confused in building configuration

        // Offsets equal this building's own size: at (10, 10) with configuration.height 1 and
        // width 1 the list is (11, 10), (9, 10), (10, 11), (10, 9).
        List<Vector2> result = new List<Vector2>() {
          new Vector2(coordX + buildingWidth, coordY), //Right
          new Vector2(coordX - buildingWidth, coordY), //Left
          new Vector2(coordX, coordY + buildingHeight),//Bottom
          new Vector2(coordX, coordY - buildingHeight)//Top
        };

        return result;
    }

}
