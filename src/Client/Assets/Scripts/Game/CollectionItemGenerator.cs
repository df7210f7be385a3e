/*
 * Decides whether a collection item drops for a region and, if so, which one. ShouldGenerateItem
 * is the gate: it needs at least one opened room, always allows the first collection item the
 * player gets, refuses once every item of the opened rooms has reached the count cap, and
 * otherwise rolls a probability. GenerateItem then picks a room by weighted random choice and an
 * item in it uniformly, falling back to the other rooms. It returns an item id or -1.
 */
using System.Collections.Generic;
using System.Linq;

public class CollectionItemGenerator
{
    private GameState _gameState;
    /// <summary>
    /// Per-item count cap. The initial 99 is replaced by the constructor argument.
    /// </summary>
    private int _maxItemCount = 99;

    public CollectionItemGenerator(GameState gameState, int maxItemCount)
    {
        _gameState = gameState;
        _maxItemCount = maxItemCount;
    }

    public bool ShouldGenerateItem(int userLevel, int regionId) {
        if (!_gameState.HasOpenedRoomsWithRegion(regionId)) {
            UnityEngine.Debug.Log("NO OPENED ROOMS");
            return false;
        }

        // first item
        bool noCollectionItems = _gameState.GetItemCountWithType(ItemConfiguration.ITEM_TYPE_COLLECTION) == 0;
        if (noCollectionItems) {
            UnityEngine.Debug.Log("FIRST COLLECTION ITEM");
            return true;
        }

        // Checked after the first-item case, so a player with no collection items at all always
        // gets one.
        if (HasAllItems(regionId)) {
            UnityEngine.Debug.Log("HAS ALL REGION ITEMS");
            return false;
        }

        float probability = GetCollectionProbability(regionId);
        return Helpers.HasEventHappened(probability);
	}

	// prob depends on region order probability and collection_coef from LevelConfiguration
	private float GetCollectionProbability(int regionId) {
		float orderProb = GameConfiguration.GetOrderCollectionProbability(regionId);
		float collectionCoef = LevelConfiguration.getCurrentLevelConfiguration().collection_coef;
		// Example: an order probability of 20 and a collection_coef of 50 give 20 × 50 / 100 = 10,
		// which is passed to Helpers.HasEventHappened.
		return (orderProb * collectionCoef)/100;
	}

    /// <summary>
    /// True only if every item of every opened room is at or above the cap. With no opened rooms
    /// the loops do nothing and it returns true.
    /// </summary>
    private bool HasAllItems(int regionId) {
		List<UserRoom> rooms = _gameState.GetOpenedRoomsForRegion(regionId);
        foreach(UserRoom room in rooms) {
            List<ItemConfiguration> roomItems = GameConfiguration.GetRoomItems(room.id);
            foreach(ItemConfiguration item in roomItems) {
                if (_gameState.getItemCount(item.id) < _maxItemCount) {
                    return false;
                }
            }
        }

        return true;
    }

    // генерирует предмет для комнаты, вставку предмета в room_state нужно делать самостоятельно
	public int GenerateItem(int regionId) {
		int collectionRoomId = GetCollectionRoomId(regionId);
		int collectionItemId = GetCollectionItemId(collectionRoomId);
		if (collectionItemId == -1) {
			// If the chosen room has nothing left, rooms are tried in ascending id order and the
			// first one with an item below the cap wins.
			foreach (UserRoom room in _gameState.GetOpenedRoomsForRegion(regionId).OrderBy(x => x.id)) {
				collectionItemId = GetCollectionItemId(room.id);
				if (collectionItemId != -1)
					break;
			}
		}

		return collectionItemId;
	}

    private int GetCollectionRoomId(int regionId) {
		List<UserRoom> rooms = _gameState
			.GetOpenedRoomsForRegion(regionId);

		// A single opened room is returned directly, with no weighting.
		if (rooms.Count == 1) {
			return rooms[0].id;
		}

		List<UserRoom> orderedRooms = rooms
			.OrderBy(x => x.id)
			.ToList();

		// 1. вероятность зависит от порядка и числа предметов в комнате
		List<float> weightResults = new List<float>();
		// Index weights fall by 0.3 per room in id order (1, 0.3, 0.09, …) and are then scaled by
		// fullness. prevWeight keeps the index weight, not the product, so fullness does not
		// compound. Example: fullness 0.5 and 0.2 give weights 0.5 and 0.06.
		float prevWeight = 0;
		for (int i = 0; i < orderedRooms.Count; i++) {
			UserRoom room = orderedRooms[i];
			float roomIndexWeight = GetCollectionIndexWeight(i, prevWeight);
			float roomFullness = GetRoomFullness(room.id);
			float weight = roomIndexWeight * roomFullness;
			weightResults.Add(weight);

			prevWeight = roomIndexWeight;
		}
		// 2. normalize
		float weightSum = weightResults.Sum();
		// When every weight is zero, the lowest-id room is returned instead of dividing by zero.
		if (weightSum == 0)
			return orderedRooms[0].id; // all rooms empty: the first
		List<float> resultProbabilities = new List<float>();
		for (int i = 0; i < orderedRooms.Count; i++) {
			float weight = weightResults[i];
			// Continuing the example: the sum is 0.56, so the probabilities are about 0.893 and
			// 0.107.
			float probability = weight / weightSum;
			resultProbabilities.Add(probability);
		}
		// 3. Choose
		int roomEventIndex = Helpers.GetEventIndex(resultProbabilities);
		if (roomEventIndex == -1)
			return -1;
		return orderedRooms[roomEventIndex].id;
	}

	/// <summary>
	/// Ratio of the summed item counts to the item count times the room's reward count. For
	/// example, 4 items and 2 rewards give a total of 8, so holding 2 items yields 0.25.
	/// </summary>
	private float GetRoomFullness(int roomId) {
		List<ItemConfiguration> roomItems = GameConfiguration.GetRoomItems(roomId);
		int rewardsCount = GameConfiguration.GetRoomRewards(roomId).Count;
		int total = roomItems.Count * rewardsCount;
		int opened = 0;
		foreach(ItemConfiguration item in roomItems) {
			int count = _gameState.getItemCount(item.id);
			opened += count;
		}
		return (float)opened / (float)total;
	}

	private float GetCollectionIndexWeight(int roomIndex, float previousWeight) {
		if (roomIndex == 0) {
			return 1;
		}

		return previousWeight * 0.3f;
	}

	private int GetCollectionItemId(int roomId) {
		List<ItemConfiguration> items = GameConfiguration
			.GetRoomItems(roomId);

		// Only items below the cap are eligible, and each gets equal probability 1/n. An empty
		// list leaves no probabilities, and a -1 from GetEventIndex is passed on to the caller.
		List<ItemConfiguration> itemsToOpen = items
			.Where(item => _gameState.getItemCount(item.id) < _maxItemCount)
			.ToList();

		List<float> probabilities = new List<float>();
		for (int i = 0; i < itemsToOpen.Count; i++) {
			probabilities.Add(1f / itemsToOpen.Count);
		}

		int eventIndex = Helpers.GetEventIndex(probabilities);
		if (eventIndex == -1)
			return -1;
		return itemsToOpen[eventIndex].id;
	}

}
