/*
 * Fills an item hint popup with a name, a production time, a stock count and a row of cards cloned
 * from hidden template children. Awake finds the child objects by path and hides the templates, so
 * Init must run after Awake. Init first destroys the active cards left from the last call, then
 * branches on the configuration type and building: recipe, seed, animal, feed for an animal
 * building, item for trash, or ore for a mine. An entry that is locked, either by hero level or by
 * a full animal house, shows a single restriction card instead of the time and the ingredients.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using SmartLocalization;

public class RecipeHintPanel : MonoBehaviour
{

    private GameObject _itemName;
    private GameObject _itemClock;
    private GameObject _itemTime;
    private GameObject _itemCount;
    private GameObject _itemsContainer;
    private GameObject _mineItemsContainer;
    /// <summary>
    /// Template cloned once for each mine reward icon.
    /// </summary>
    private GameObject _exampleMineItem;
    /// <summary>
    /// Card templates: red when stock is below the amount needed, green when it is enough, free for
    /// a seed ingredient with a zero amount, and restriction for a single line of message text.
    /// </summary>
    private GameObject _exampleRedComponent;
    private GameObject _exampleGreenComponent;
    private GameObject _exampleFreeComponent;
    private GameObject _exampleRestrictionComponent;

    void Awake()
    {
        _itemName = transform.Find("ItemName").gameObject;
        _itemClock = transform.Find("Clock").gameObject;
        _itemTime = transform.Find("Clock/Time").gameObject;
        _itemCount = transform.Find("InStorageCounter").gameObject;
        _itemsContainer = transform.Find("RecipeItems").gameObject;

        _mineItemsContainer = transform.Find("MineItems").gameObject;

        _exampleMineItem = transform.Find("MineItems/Item1").gameObject;
        // The template is kept inactive so that it is never shown itself and can be cloned for
        // each reward.
        _exampleMineItem.SetActive(false);

        _exampleRedComponent = transform.Find("RecipeItems/ItemNo").gameObject;
        // These templates are deactivated so that the cleanup in Init, which destroys only active
        // children, keeps them available for cloning.
        _exampleRedComponent.SetActive(false);
        _exampleGreenComponent = transform.Find("RecipeItems/ItemYes").gameObject;
        _exampleGreenComponent.SetActive(false);
        _exampleFreeComponent = transform.Find("RecipeItems/ItemFree").gameObject;
        _exampleFreeComponent.SetActive(false);
        _exampleRestrictionComponent = transform.Find("RecipeItems/ItemRestriction").gameObject;
        _exampleRestrictionComponent.SetActive(false);
    }

    public void Init(object itemConfiguration, Building building)
    {
        gameObject.SetActive(true);

        // Удаляем всё из списка компонентов ингредиентов
        foreach (Transform itemTransform in _itemsContainer.transform)
        {
            // Only active children are destroyed, so the inactive templates stay. Destroy takes
            // effect at the end of the frame, so the old cards still exist while the rest of this
            // call runs.
            if (itemTransform.gameObject.activeSelf)
            {
                Destroy(itemTransform.gameObject);
            }
        }

        int mainHeroLevel = GameManager.instance.gameState.getUserLevel(-1);
        // By default the ingredients container is shown and the mine rewards container is hidden;
        // only the mine branch changes this.
        _mineItemsContainer.SetActive(false);
        _itemsContainer.SetActive(true);
        // Рецепт
        if (itemConfiguration is RecipeConfiguration)
        {

            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(((RecipeConfiguration)itemConfiguration).id).name);

            // Level gate: a recipe with user_level 7 and a hero at level 5 is locked and shows a
            // "level needed 7" card. When the levels are equal, the recipe is unlocked.
            if (((RecipeConfiguration)itemConfiguration).user_level > mainHeroLevel)
            {
                _itemClock.SetActive(false);
                _itemTime.SetActive(false);
                _itemCount.SetActive(false);

                // Считываем пререквезиты для
                GameObject component = GameObject.Instantiate(_exampleRestrictionComponent, _itemsContainer.transform);
                component.SetActive(true);
                component.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_level_needed") + " " + ((RecipeConfiguration)itemConfiguration).user_level;
            }
            else
            {

                _itemClock.SetActive(true);
                _itemTime.SetActive(true);
                int time = ((RecipeConfiguration)itemConfiguration).time;
                // With an active subscription, the time shown is the shortened time from
                // SpeedUpProduction, formatted as hours, minutes and seconds.
                if (GameManager.instance.gameState.HasActiveSubscriptions())
                {
                    time = SubscriptionConfiguration.SpeedUpProduction(time);
                }
                _itemTime.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(time);

                _itemCount.SetActive(true);
                // The "Count" child holds the localized label, and the Text on the counter object
                // itself holds the number.
                _itemCount.transform.Find("Count").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_at_warehouse") + " ";
                _itemCount.GetComponent<Text>().text = GameManager.instance.gameState.getItemCount(((RecipeConfiguration)itemConfiguration).id).ToString();

                // Считываем ингредиенты для производства
                List<RecipeIngredientConfiguration> ingredients = GameConfiguration.GetRecipeCost(((RecipeConfiguration)itemConfiguration).id);
                for (int i = 0; i < ingredients.Count; i++)
                {
                    int hasCount = GameManager.instance.gameState.getItemCount(ingredients[i].item_id);
                    GameObject component;
                    // Card colour: if the recipe needs 3 and the player has 3, the card is green;
                    // if the player has 2, it is red.
                    if (hasCount < ingredients[i].item_count)
                    {
                        component = GameObject.Instantiate(_exampleRedComponent, _itemsContainer.transform);
                    }
                    else
                    {
                        component = GameObject.Instantiate(_exampleGreenComponent, _itemsContainer.transform);
                    }
                    component.SetActive(true);
                    component.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(ingredients[i].item_id).IconName);
                    component.transform.Find("ItemCounter/Need").GetComponent<Text>().text = ingredients[i].item_count.ToString();
                    component.transform.Find("ItemCounter/Have").GetComponent<Text>().text = hasCount.ToString();

                    // The counter layouts are rebuilt at once, inner texts before their container,
                    // so their sizes fit the new numbers in this frame instead of the next layout
                    // pass.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Need").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Have").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter").transform as RectTransform);
                }
            }

        }
        // Семечко
        else if (itemConfiguration is SeedConfiguration)
        {

            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(GameConfiguration.GetItem(((SeedConfiguration)itemConfiguration).id).name);

            if (((SeedConfiguration)itemConfiguration).user_level > mainHeroLevel)
            {
                _itemClock.SetActive(false);
                _itemTime.SetActive(false);
                _itemCount.SetActive(false);

                // Считываем пререквезиты для
                GameObject component = GameObject.Instantiate(_exampleRestrictionComponent, _itemsContainer.transform);
                component.SetActive(true);
                component.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_level_needed") + " " + ((SeedConfiguration)itemConfiguration).user_level;
            }
            else
            {

                _itemClock.SetActive(true);
                _itemTime.SetActive(true);
                // Seeds use grow_time where recipes and animals use time.
                int time = ((SeedConfiguration)itemConfiguration).grow_time;
                if (GameManager.instance.gameState.HasActiveSubscriptions())
                {
                    time = SubscriptionConfiguration.SpeedUpProduction(time);
                }
                _itemTime.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(time);

                _itemCount.SetActive(true);
                _itemCount.transform.Find("Count").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_at_warehouse") + " ";
                _itemCount.GetComponent<Text>().text = GameManager.instance.gameState.getItemCount(((SeedConfiguration)itemConfiguration).id).ToString();

                // Считываем ингредиенты для производства
                List<SeedCostConfiguration> ingredients = GameConfiguration.GetSeedCost(((SeedConfiguration)itemConfiguration).id);
                for (int i = 0; i < ingredients.Count; i++)
                {
                    int hasCount = GameManager.instance.gameState.getItemCount(ingredients[i].item_id);
                    // An ingredient with a zero amount gets a plain free card, and no image or
                    // numbers are set on it.
                    if (ingredients[i].item_count == 0)
                    {
                        GameObject component = GameObject.Instantiate(_exampleFreeComponent, _itemsContainer.transform);
                        component.SetActive(true);
                    }
                    else
                    {
                        GameObject component;
                        if (hasCount < ingredients[i].item_count)
                        {
                            component = GameObject.Instantiate(_exampleRedComponent, _itemsContainer.transform);
                        }
                        else
                        {
                            component = GameObject.Instantiate(_exampleGreenComponent, _itemsContainer.transform);
                        }
                        component.SetActive(true);
                        // Seed cards show only the amount needed: the owned count and the divider
                        // are hidden, though the owned count text is still filled in.
                        component.transform.Find("ItemCounter/Have").gameObject.SetActive(false);
                        component.transform.Find("ItemCounter/Divider").gameObject.SetActive(false);
                        component.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(ingredients[i].item_id).IconName);
                        component.transform.Find("ItemCounter/Need").GetComponent<Text>().text = ingredients[i].item_count.ToString();
                        component.transform.Find("ItemCounter/Have").GetComponent<Text>().text = hasCount.ToString();

                        LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Need").transform as RectTransform);
                        LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Have").transform as RectTransform);
                        LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter").transform as RectTransform);
                    }
                }
            }

        }

        // Животное
        else if (itemConfiguration is AnimalConfiguration)
        {

            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(((AnimalConfiguration)itemConfiguration).name);

            // For an animal configuration, the building must be an AnimalBuilding; any other type
            // makes this explicit cast throw InvalidCastException.
            AnimalBuilding animalBuilding = (AnimalBuilding)building;
            // The house is full once the animal count reaches the limit. For example, a limit of 4
            // with 4 animals shows the "max animals" card and no cost.
            if (animalBuilding.animals.Count >= animalBuilding.animalLimit)
            {
                _itemClock.SetActive(false);
                _itemTime.SetActive(false);
                _itemCount.SetActive(false);

                // Считываем пререквезиты для
                GameObject component = GameObject.Instantiate(_exampleRestrictionComponent, _itemsContainer.transform);
                component.SetActive(true);
                component.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_max_animals");
            }
            else
            {
                _itemClock.SetActive(true);
                _itemTime.SetActive(true);
                int time = ((AnimalConfiguration)itemConfiguration).time;
                if (GameManager.instance.gameState.HasActiveSubscriptions())
                {
                    time = SubscriptionConfiguration.SpeedUpProduction(time);
                }
                _itemTime.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(time);

                _itemCount.SetActive(true);
                _itemCount.transform.Find("Count").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_at_animal_house") + " ";
                // Here the counter shows the number of animals in this house, not the warehouse
                // stock.
                _itemCount.GetComponent<Text>().text = animalBuilding.animals.Count.ToString();

                // Считываем ингредиенты для производства
                List<AnimalCostConfiguration> ingredients = GameConfiguration.GetAnimalCost(((AnimalConfiguration)itemConfiguration).id, building.userBuilding.configuration.sub_type);
                for (int i = 0; i < ingredients.Count; i++)
                {
                    int hasCount = GameManager.instance.gameState.getItemCount(ingredients[i].item_id);
                    GameObject component;
                    if (hasCount < ingredients[i].item_count)
                    {
                        component = GameObject.Instantiate(_exampleRedComponent, _itemsContainer.transform);
                    }
                    else
                    {
                        component = GameObject.Instantiate(_exampleGreenComponent, _itemsContainer.transform);
                    }
                    component.SetActive(true);
                    component.transform.Find("Image").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(ingredients[i].item_id).IconName);
                    component.transform.Find("ItemCounter/Need").GetComponent<Text>().text = ingredients[i].item_count.ToString();
                    component.transform.Find("ItemCounter/Have").GetComponent<Text>().text = hasCount.ToString();

                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Need").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter/Have").transform as RectTransform);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(component.transform.Find("ItemCounter").transform as RectTransform);

                }
            }

        }

        // Корм
        else if (itemConfiguration is ItemConfiguration && building is AnimalBuilding)
        {
            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(((ItemConfiguration)itemConfiguration).name);

            AnimalBuilding animalBuilding = (AnimalBuilding)building;

            _itemClock.SetActive(true);
            _itemTime.SetActive(true);
            // Feed shows the production time of the animal that AnimalConfiguration.buildingAnimal
            // maps from this building's sub_type.
            int time = GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[building.userBuilding.configuration.sub_type]).time;
            if (GameManager.instance.gameState.HasActiveSubscriptions())
            {
                time = SubscriptionConfiguration.SpeedUpProduction(time);
            }
            _itemTime.GetComponent<Text>().text = Helpers.SecondsToHHMMSS(time);

            _itemCount.SetActive(true);
            _itemCount.transform.Find("Count").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_at_warehouse") + " ";
            _itemCount.GetComponent<Text>().text = GameManager.instance.gameState.getItemCount(((ItemConfiguration)itemConfiguration).id).ToString();

            GameObject component = GameObject.Instantiate(_exampleRestrictionComponent, _itemsContainer.transform);
            component.SetActive(true);
            // The one message card tells the player to drag the feed onto an animal when any
            // animal is hungry, and otherwise says there is none to feed.
            if (animalBuilding.GetHungryAnimals().Count > 0)
            {
                component.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_drag_to_animal");
            }
            else
            {
                component.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_no_animals_to_feed");
            }
        }
        else if (itemConfiguration is ItemConfiguration && building is TrashBuilding) {
            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(((ItemConfiguration)itemConfiguration).name);

            // Trash has no time, so only the stock count and the drag-to-trash hint are shown.
            _itemClock.SetActive(false);
            _itemTime.SetActive(false);

            _itemCount.SetActive(true);
            _itemCount.transform.Find("Count").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_at_warehouse") + " ";
            _itemCount.GetComponent<Text>().text = GameManager.instance.gameState.getItemCount(((ItemConfiguration)itemConfiguration).id).ToString();

            GameObject component = GameObject.Instantiate(_exampleRestrictionComponent, _itemsContainer.transform);
            component.SetActive(true);
            component.transform.Find("Text").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("items_panel_drag_to_trash");
        }

        // Руда для добычи
        else if (itemConfiguration is ItemConfiguration && building is MineBuilding)
        {

            _itemName.GetComponent<Text>().text = GameConfiguration.GetTranslation(((ItemConfiguration)itemConfiguration).name);
            _itemClock.SetActive(false);
            _itemTime.SetActive(false);
            _itemCount.SetActive(false);
            _mineItemsContainer.SetActive(true);
            _mineItemsContainer.transform.Find("Text").gameObject.SetActive(false);

            Helpers.RemoveAllInactiveChildren(_mineItemsContainer);

            _mineItemsContainer.transform.Find("Text").gameObject.SetActive(true);

            // Keeps the reward entries whose cost_item_id is this item's id, which are the rewards
            // that mining with this item can give.
            List<MineRewardConfiguration> mineReward = GameConfiguration.mineRewardConfiguration.list.Where(rewardConfiguration => rewardConfiguration.cost_item_id == ((ItemConfiguration)itemConfiguration).id).ToList();
            for (int i = 0; i < mineReward.Count; i++)
            {
                // Diamond rewards get no icon in this list.
                if (mineReward[i].item_id == ItemConfiguration.ITEM_DIAMONDS) continue;

                GameObject component = GameObject.Instantiate(_exampleMineItem, _mineItemsContainer.transform);
                component.SetActive(true);
                component.GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(mineReward[i].item_id).IconName);
                // The clone is named after the cost item's icon, not the reward's icon.
                component.name = ((ItemConfiguration)itemConfiguration).IconName;

            }
        }
    }
}
