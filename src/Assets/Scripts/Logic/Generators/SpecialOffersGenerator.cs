/*
 * Picks three special-offer item packs: one from packs with action type 5, then two from different
 * action types drawn from 6, 7 and 8, plus 9 once the user level is at least 15. Each call also
 * resets the list of bought special offers to empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpecialOffersGenerator : MonoBehaviour {

    public const int PACK_COUNT = 3;
    private const int FIRST_OFFER_TYPE = 5;
    private const int MINE_OFFER_TYPE = 9;

    public static List<ItemPackConfiguration> Generate() {
        List<ItemPackConfiguration> packConfigs = new List<ItemPackConfiguration>();

        List<ItemPackConfiguration> possiblePacks = GameConfiguration.GetItemPacksWithActionTypes(FIRST_OFFER_TYPE);
        packConfigs.Add(GetRandomPack(possiblePacks));

        List<int> offerActionTypes = new List<int>() { 6, 7, 8 };
        // At level 15 or above, type 9 joins the draw, giving four types instead of three.
        bool canShowMineOffer = GameManager.instance.gameState.getUserLevel() >= 15;
        if(canShowMineOffer) {
            offerActionTypes.Add(MINE_OFFER_TYPE);
        }

        int index = Random.Range(0, offerActionTypes.Count);
        possiblePacks = GameConfiguration.GetItemPacksWithActionTypes(offerActionTypes[index]);
        packConfigs.Add(GetRandomPack(possiblePacks));
        // Removing the drawn type makes the third pack use a different action type than the
        // second.
        offerActionTypes.RemoveAt(index);

        index = Random.Range(0, offerActionTypes.Count);
        possiblePacks = GameConfiguration.GetItemPacksWithActionTypes(offerActionTypes[index]);
        packConfigs.Add(GetRandomPack(possiblePacks));


        GameManager.instance.gameState.boughtSpecialOffers = new List<int>();
        return packConfigs;
    }

    /// <summary>
    /// An empty list gives null, so the returned list can contain nulls.
    /// </summary>
    private static ItemPackConfiguration GetRandomPack(List<ItemPackConfiguration> possiblePacks) {
        if (possiblePacks.Count == 0) {
            return null;
        }
        int itemIndex = Random.Range(0, possiblePacks.Count);
        return possiblePacks[itemIndex];
    }
}
