/*
 * Chooses one piece of gameplay advice, going round a fixed list of advice types so that
 * back-to-back calls move on to different types. GetAdvice starts just after the last type it
 * returned and tries each type at most once through GetAdviceWithType. That method asks GameState
 * for a matching user building, animal or bed and looks up the scene Building through the
 * location. AdviceHolder works out its localized message once, at construction, from the advice
 * type and, for animal advice, the building's sub-type.
 */
using System.Collections.Generic;
using UnityEngine;

public class Adviser
{
    public class AdviceHolder
    {
        public AdviceType adviceType;
        public Building adviceBuilding;
        public string adviceMessage;

        public AdviceHolder(AdviceType adviceType, Building adviceBuilding = null)
        {
            this.adviceType = adviceType;
            this.adviceBuilding = adviceBuilding;

            // adviceBuilding must be assigned first, because the GetAnimal branch reads the
            // building's sub-type.
            this.adviceMessage = GetAdviceMessage();
        }

        private string GetAdviceMessage()
        {
            switch(adviceType)
            {
                case AdviceType.Finalize: return SmartLocalization.LanguageManager.Instance.GetTextValue("advicePopup_everythingIsReady");
                case AdviceType.BuildBed: return SmartLocalization.LanguageManager.Instance.GetTextValue("advicePopup_moreBeds");
                case AdviceType.GetAnimal:
                    {
                        // GetAnimal advice needs a building; a sub-type not listed here breaks out
                        // to the empty-string fallback.
                        switch (adviceBuilding.userBuilding.configuration.sub_type)
                        {
                            case BuildingConfiguration.BUILDING_SUBTYPE_COOP: return SmartLocalization.LanguageManager.Instance.GetTextValue("advicePopup_takeEgg");
                            case BuildingConfiguration.BUILDING_SUBTYPE_COWSHED: return SmartLocalization.LanguageManager.Instance.GetTextValue("advicePopup_takeMilk");
                            case BuildingConfiguration.BUILDING_SUBTYPE_PIGSTY: return SmartLocalization.LanguageManager.Instance.GetTextValue("advicePopup_takeBacon");
                            case BuildingConfiguration.BUILDING_SUBTYPE_FOLD: return SmartLocalization.LanguageManager.Instance.GetTextValue("advicePopup_takeWool");
                        }
                        break;
                    }
                case AdviceType.GetProduct: return SmartLocalization.LanguageManager.Instance.GetTextValue("advicePopup_craftIsReady");
                case AdviceType.UpdateWarehouse: return SmartLocalization.LanguageManager.Instance.GetTextValue("advicePopup_warehouseIsFull");
                case AdviceType.PlantBed: return  SmartLocalization.LanguageManager.Instance.GetTextValue("advicePopup_canPlant");
                case AdviceType.GetCrop: return SmartLocalization.LanguageManager.Instance.GetTextValue("advicePopup_timeToHarvest");
            }

            return string.Empty;
        }
    }

    private GameState _gameState;
    private GameManager _gameManager;

    /// <summary>
    /// -1 means no advice has been returned yet.
    /// </summary>
    private int _lastAdviceIndex = -1;

    /// <summary>
    /// Buffer that GetFreeBed and GetReadyBed reassign on every call.
    /// </summary>
    private List<UserBuilding> _userBeds = new List<UserBuilding>();
    /// <summary>
    /// The order of this list sets the rotation order, independent of the enum values.
    /// </summary>
    private List<AdviceType> _adviceTypes = new List<AdviceType>
    {
        AdviceType.Finalize,
        AdviceType.BuildBed,
        AdviceType.GetAnimal,
        AdviceType.GetProduct,
        AdviceType.UpdateWarehouse,
        AdviceType.PlantBed,
        AdviceType.GetCrop
    };

    public enum AdviceType
    {
        Finalize = 0,
        BuildBed,
        GetAnimal,
        GetProduct,
        UpdateWarehouse,
        PlantBed,
        GetCrop
    }

    public Adviser(GameState gameState, GameManager gameManager)
    {
        _gameState = gameState;
        _gameManager = gameManager;
    }

    /// <summary>
    /// Trace: on the first call the index becomes 6, and the first type tried is (6+1)%7 = 0,
    /// Finalize. If only PlantBed (5) is available, it is returned and stored; the next call then
    /// tries 6, 0, 1 and so on, back to 5. If nothing matches, all seven are tried, null comes back
    /// and the index is unchanged.
    /// </summary>
    public AdviceHolder GetAdvice()
    {
        AdviceHolder resultAdvice = null;
        if (_lastAdviceIndex < 0)
        {
            _lastAdviceIndex = _adviceTypes.Count - 1;
        }
        int currentIndex = _lastAdviceIndex;

        do
        {
            currentIndex = (currentIndex + 1) % _adviceTypes.Count;
            resultAdvice = GetAdviceWithType(_adviceTypes[currentIndex]);

            if(resultAdvice != null)
            {
                break;
            }

        } while(currentIndex != _lastAdviceIndex);

        // When no advice is found, currentIndex has wrapped back to the old value, so the rotation
        // point stays the same.
        _lastAdviceIndex = currentIndex;
        return resultAdvice;
    }

    private AdviceHolder GetAdviceWithType(AdviceType adviceType)
    {
        switch (adviceType)
        {
            case AdviceType.Finalize:
                {
                    UserBuilding userBuilding = GetFinalizableBuilding();
                    if(userBuilding == null)
                    {
                        return null;
                    }

                    Building building = _gameManager.location.GetBuildingWithUserBuilding(userBuilding);
                    // If the user building has no scene Building, the switch falls through to
                    // null.
                    if(building != null)
                    {
                        return new AdviceHolder(AdviceType.Finalize, building);
                    }
                }
                break;
            case AdviceType.BuildBed:
                {
                    if(HasBedsCanBuild() == true)
                    {
                        return new AdviceHolder(AdviceType.BuildBed, null);
                    }
                }
                break;
            case AdviceType.GetAnimal:
                {
                    UserAnimal animal = GetFatAnimal();
                    if (animal == null)
                    {
                        return null;
                    }

                    // The animal's city_building_id must exist in buildingsHolder, since the
                    // dictionary indexer is used directly.
                    UserBuilding userBuilding = _gameState.buildingsHolder.dict[animal.city_building_id];
                    Building building = _gameManager.location.GetBuildingWithUserBuilding(userBuilding);

                    if(building != null)
                    {
                        return new AdviceHolder(AdviceType.GetAnimal, building);
                    }
                }
                break;
            case AdviceType.GetProduct:
                {
                    UserBuilding userBuilding = GetReadyProductBuilding();
                    if (userBuilding == null)
                    {
                        return null;
                    }

                    Building building = _gameManager.location.GetBuildingWithUserBuilding(userBuilding);
                    return new AdviceHolder(AdviceType.GetProduct, building);
                }
            case AdviceType.UpdateWarehouse:
                {
                    if(HasFullWarehouse())
                    {
                        // Advice points at the first warehouse building.
                        UserBuilding userBuilding = _gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0];
                        Building building = _gameManager.location.GetBuildingWithUserBuilding(userBuilding);
                        return new AdviceHolder(AdviceType.UpdateWarehouse, building);
                    }
                }
                break;
            case AdviceType.PlantBed:
                {
                    Building bed = GetFreeBed();
                    if(bed != null)
                    {
                        return new AdviceHolder(AdviceType.PlantBed, bed);
                    }
                }
                break;
            case AdviceType.GetCrop:
                {
                    Building bed = GetReadyBed();
                    if(bed != null)
                    {
                        return new AdviceHolder(AdviceType.GetCrop, bed);
                    }
                }
                break;
        }

        return null;
    }

    /// <summary>
    /// Returns the first building in list order that is unfinalized but can be finalized.
    /// </summary>
    private UserBuilding GetFinalizableBuilding()
    {
        foreach(UserBuilding userBuilding in _gameState.buildingsHolder.list)
        {
            if(userBuilding.Finalized == false && userBuilding.CanFinalize == true)
            {
                return userBuilding;
            }    
        }

        return null;
    }

    private bool HasBedsCanBuild()
    {
        LevelConfiguration levelConfig = LevelConfiguration.getCurrentLevelConfiguration();
        int bedsCount = _gameState.GetBuildingsByGroupType(BuildingConfiguration.BUILDING_GROUP_TYPE_BED).Count;

        // For example, 8 beds with max_beds 10 gives true.
        return bedsCount < levelConfig.max_beds;
    }

    private UserAnimal GetFatAnimal()
    {
        foreach(UserAnimal animal in _gameState.animalsHolder.list)
        {
            if(animal.isFat == true)
            {
                return animal;
            }
        }

        return null;
    }

    private UserBuilding GetReadyProductBuilding()
    {
        foreach(UserBuilding userBuilding in _gameState.buildingsHolder.list)
        {
            foreach (UserCraft userCraft in userBuilding.crafts)
            {
                if (userCraft.IsReady == true)
                {
                    return userBuilding;
                }
            }
        }

        return null;
    }

    private bool HasFullWarehouse()
    {
        int warehouseSize = GameConfiguration.GetBuilding(GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_WAREHOUSE)[0].building_id).specific_1;
        int warehouseCurrentCount = GameManager.instance.gameState.GetWarehouseItemsCount();

        // For example, size 50 with 47 items gives 3, so true; 46 items gives 4, so false. Being
        // over capacity also counts as full.
        return warehouseSize - warehouseCurrentCount <= 3;
    }

    private Building GetFreeBed()
    {
        _userBeds.Clear();
        // Returns the first bed in the group whose scene BedBuilding has no seed.
        _userBeds = _gameState.GetBuildingsByGroupType(BuildingConfiguration.BUILDING_GROUP_TYPE_BED);

        foreach(UserBuilding userBuilding in _userBeds)
        {
            BedBuilding bed = _gameManager.location.GetBuildingWithUserBuilding(userBuilding) as BedBuilding;
            if(bed.HasSeed == false)
            {
                return bed;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first bed in group order whose crop is ready.
    /// </summary>
    private Building GetReadyBed()
    {
        _userBeds.Clear();
        _userBeds = _gameState.GetBuildingsByGroupType(BuildingConfiguration.BUILDING_GROUP_TYPE_BED);

        foreach (UserBuilding userBuilding in _userBeds)
        {
            BedBuilding bed = _gameManager.location.GetBuildingWithUserBuilding(userBuilding) as BedBuilding;
            if (bed.IsReady == true)
            {
                return bed;
            }
        }

        return null;
    }

}
