/*
 * Builds the candidate items that order, boat and UFO generation can ask the player for, each
 * holding counters read from the current game state. PrepareFittableItems creates one
 * GeneratorItem for each configured item within the player's level whose weight for the chosen
 * generator is above zero. The constructor counts the open orders and boats that need the item,
 * its ready harvest and its producing building. The second pass then links each item to its
 * ingredients and to the other items of the same factory, and derives the factory-wide flags and
 * counts from those links.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// An item the generators (orders, boats, UFO, lottery) may ask the player for,
/// with the counters of the farm's current state
/// </summary>
public class GeneratorItem
{
    /// <summary>
    /// Selects the configuration weight that GetPriority returns: for_orders, for_boats or for_ufo.
    /// </summary>
    public const int PRIORITY_ORDERS = 1;
    public const int PRIORITY_BOATS = 2;
    public const int PRIORITY_UFO = 3;

    public ItemConfiguration itemConfiguration;
    public float weight;

    public int currentGeneratedCount;
    public int currentOrdersCountWithItem;
    public int currentBoatsCountWithItem;
    public int readyToPickCount;
    public bool wasCanceled;

    public UserBuilding itemFactory;
    public bool factoryWasBuilt;
    public bool factoryForIngridientsWasBuilt;
    public bool hasOrderWithProductFromThisFactory;
    public bool isFirstProductInFactory;

    /// <summary>
    /// How many orders have been generated since the last order that contained this item.
    /// </summary>
    public int ordersWithoutProduct;
    public int ordersWithoutProductsFromThisFactory;

    public List<GeneratorItem> ingridients = new List<GeneratorItem>();
    public List<GeneratorItem> sameFactoryProducts = new List<GeneratorItem>();

    public GeneratorItem(int itemId, int itemsWithPriority)
    {
        GameState gameState = GameManager.instance.gameState;

        itemConfiguration = GameConfiguration.GetItem(itemId);
        weight = GetPriority(itemConfiguration, itemsWithPriority);
        wasCanceled = gameState.CanceledOrderItems.Contains(itemId);
        isFirstProductInFactory = itemConfiguration.is_first == 1;

        // An order counts once, however many of its cost lines use the item.
        currentOrdersCountWithItem = gameState.ordersHolder.list.Count(order => order.cost.Any(cost => cost.item_id == itemId));

        // boxes of the boats in port still waiting for the item
        currentBoatsCountWithItem = gameState.boatsHolder.list.Where(boat => boat.start_time <= 0)
            .Sum(boat => boat.cost.Count(cost => cost.item_id == itemId && cost.item_count < cost.need_item_count));

        UserItem userItem;
        gameState.itemsHolder.dict.TryGetValue(itemId, out userItem);
        // With no record of the item, the whole lastGeneratedOrderId is counted; with last id 20
        // and lastOrderIdWithItem 14 the result is 6.
        ordersWithoutProduct = gameState.lastGeneratedOrderId - (userItem != null ? userItem.lastOrderIdWithItem : 0);

        // products of factories and animals that are ready but not picked yet
        foreach (UserBuilding building in gameState.buildingsHolder.list)
        {
            foreach (UserCraft craft in building.crafts)
            {
                if (craft.IsReady)
                {
                    // Each ready craft adds the item's count from its recipe results.
                    readyToPickCount += GameConfiguration.GetRecipeResult(craft.recipe_id).Where(result => result.item_id == itemId).Sum(result => result.item_count);
                }
            }
        }

        foreach (UserAnimal animal in gameState.animalsHolder.list)
        {
            if (animal.isFat)
            {
                readyToPickCount += GameConfiguration.GetAnimalResult(animal.animal_id).Where(result => result.item_id == itemId).Sum(result => result.item_count);
            }
        }

        // the producing building, a finalized one first: the item's sub type is the building's group type
        foreach (UserBuilding building in gameState.buildingsHolder.list)
        {
            // Keeps the first matching building on the map and replaces it only with a finalized
            // one while the current one isn't finalized, giving the first finalized match, else
            // the first match.
            if (building.OnMap && building.configuration.group_type == itemConfiguration.item_sub_type && (itemFactory == null || (!itemFactory.Finalized && building.Finalized)))
            {
                itemFactory = building;
            }
        }

        factoryWasBuilt = itemFactory != null && itemFactory.Finalized;
    }

    private static float GetPriority(ItemConfiguration item, int itemsWithPriority)
    {
        // Any other value gives weight 0, so PrepareFittableItems adds no items for it.
        switch (itemsWithPriority)
        {
            case PRIORITY_ORDERS:
                return item.for_orders;
            case PRIORITY_BOATS:
                return item.for_boats;
            case PRIORITY_UFO:
                return item.for_ufo;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Items to generate from (1 - orders and lottery, 2 - boats, 3 - UFO) up to the player's level
    /// </summary>
    public static List<GeneratorItem> PrepareFittableItems(int itemsWithPriority)
    {
        int userLevel = GameManager.instance.gameState.getUserLevel();

        List<GeneratorItem> items = new List<GeneratorItem>();

        foreach (ItemConfiguration item in GameConfiguration.items.list)
        {
            if (item.level <= userLevel && GetPriority(item, itemsWithPriority) > 0)
            {
                items.Add(new GeneratorItem(item.id, itemsWithPriority));
            }
        }

        Dictionary<int, GeneratorItem> itemsById = items.ToDictionary(generatorItem => generatorItem.itemConfiguration.id);

        foreach (GeneratorItem generatorItem in items)
        {
            foreach (int ingridientId in GetIngridientIds(generatorItem.itemConfiguration))
            {
                GeneratorItem ingridient;
                // An ingredient outside the list, above the player's level or with zero weight,
                // gets its own new instance, whose links stay empty.
                if (!itemsById.TryGetValue(ingridientId, out ingridient))
                {
                    ingridient = new GeneratorItem(ingridientId, itemsWithPriority);
                }

                generatorItem.ingridients.Add(ingridient);
            }

            // All is true for an empty list, so items without ingredients count as having every
            // ingredient factory built.
            generatorItem.factoryForIngridientsWasBuilt = generatorItem.ingridients.All(ingridient => ingridient.factoryWasBuilt);

            // Same building type and sub type; only items already in the list are matched.
            generatorItem.sameFactoryProducts = items.Where(
                product => product != generatorItem 
                && product.itemConfiguration.item_building_type == generatorItem.itemConfiguration.item_building_type
                && product.itemConfiguration.item_sub_type == generatorItem.itemConfiguration.item_sub_type
            ).ToList();

            generatorItem.hasOrderWithProductFromThisFactory = generatorItem.currentOrdersCountWithItem > 0 
                || generatorItem.sameFactoryProducts.Any(product => product.currentOrdersCountWithItem > 0);

            // The smallest count over the item and its factory mates; with 6 for the item and 3
            // and 9 for the others, the result is 3.
            generatorItem.ordersWithoutProductsFromThisFactory = generatorItem.sameFactoryProducts.Aggregate(
                generatorItem.ordersWithoutProduct, (min, product) => Mathf.Min(min, product.ordersWithoutProduct));
        }

        return items;
    }

    /// <summary>
    /// Ingredients: the factory recipe (recipe id = item id) or the feed of the animal giving the item
    /// </summary>
    private static List<int> GetIngridientIds(ItemConfiguration item)
    {
        if (item.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_FACTORY)
        {
            // The recipe is looked up by the item's own id.
            return GameConfiguration.GetRecipeCost(item.id).Select(ingridient => ingridient.item_id).ToList();
        }

        if (item.item_building_type == ItemConfiguration.ITEM_BUILDING_TYPE_ANIMAL)
        {
            // Distinct keeps one id when several animals giving the item eat the same feed.
            return GameConfiguration.animalRecipeResultConfiguration.list.Where(result => result.item_id == item.id)
                .Select(result => GameConfiguration.GetAnimal(result.animal_id).eat_item_id).Distinct().ToList();
        }

        return new List<int>();
    }
}
