/*
 * Picks one random hero reward from a fixed weighted table. Two static tables hold reward
 * templates with weights: players at level 7 or below draw from the nine-entry table, and higher
 * levels draw from the eleven-entry one, which adds ticket rewards. GenerateReward copies the
 * chosen table and can drop its letter entry. It then maps each remaining position to its weight,
 * hands that map to Helpers.GetRandomByWeight and returns the template at the drawn position. It
 * reads the user level from GameManager.instance, so the game state must exist before the first
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroRewardGenerator : MonoBehaviour {

	/// <summary>
	/// Pairs a reward template with its relative weight in the draw.
	/// </summary>
	private class RewardProbability {
		public UserHeroRewards reward;
		public float probability;
	}
	/// <summary>
	/// Used above level 7; the weights here add up to 1.0 (0.5 letter + 0.09 tools + 0.15 coins +
	/// 0.15 diamonds + 0.11 tickets).
	/// </summary>
	private static List<RewardProbability> probabilitiesAfter7Level = new List<RewardProbability>(){
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_LETTER}, probability = 0.5f}, // letter
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_AXE, item_count = 1}, probability = 0.03f}, // wood
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_SAW, item_count = 1}, probability = 0.03f}, // coal
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_PICK, item_count = 1}, probability = 0.03f}, // garbage
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_MONEY, item_count = 100}, probability = 0.08f}, // coins 100
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_MONEY, item_count = 200}, probability = 0.07f}, // coins 200
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = 1}, probability = 0.08f}, // silver 1
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = 2}, probability = 0.05f}, // silver 2
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = 3}, probability = 0.02f}, // silver 3
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_TICKET, item_count = 1}, probability = 0.07f},
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_TICKET, item_count = 2}, probability = 0.04f},
	};
	/// <summary>
	/// Used up to and including level 7; it has the same entries without the tickets, so its
	/// weights add up to 0.89.
	/// </summary>
	private static List<RewardProbability> probabilitiesBefore7Level = new List<RewardProbability>(){
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_LETTER}, probability = 0.5f}, // letter
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_AXE, item_count = 1}, probability = 0.03f}, // wood
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_SAW, item_count = 1}, probability = 0.03f}, // coal
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_PICK, item_count = 1}, probability = 0.03f}, // garbage
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_MONEY, item_count = 100}, probability = 0.08f}, // coins 100
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_MONEY, item_count = 200}, probability = 0.07f}, // coins 200
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = 1}, probability = 0.08f}, // silver 1
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = 2}, probability = 0.05f}, // silver 2
		new RewardProbability() { reward = new UserHeroRewards(){ hero_reward_type = UserHeroRewards.REWARD_TYPE_ITEM, item_id = ItemConfiguration.ITEM_DIAMONDS, item_count = 3}, probability = 0.02f}, // silver 3
	};

	/// <summary>
	/// Returns the template object held in the static table, not a fresh copy, so a caller that
	/// changes its fields changes every later draw of that entry.
	/// </summary>
	public static UserHeroRewards GenerateReward(bool withoutLetters = false, bool generateLetter = false) {
		Dictionary<int, float> probabilities = new Dictionary<int, float>();
		int i = 0;

		var userLevel = GameManager.instance.gameState.getUserLevel(meVisitingFriend: false);
		// Copying the list lets the letter entry be removed without touching the static table,
		// though the entries inside are still shared objects. At level 7 exactly, the lower table
		// is used.
		var probabilitiesList = new List<RewardProbability>(userLevel <= 7 ? probabilitiesBefore7Level : probabilitiesAfter7Level);

		// Only the first letter entry is removed; each table has exactly one, at position 0.
		if (withoutLetters) {
			int rpIndex = -1;

			for (int k = 0; k < probabilitiesList.Count; k++) {
				RewardProbability rp = probabilitiesList[k];
				if (rp.reward.hero_reward_type == UserHeroRewards.REWARD_TYPE_LETTER) {
					rpIndex = k;
					break;
				}
			}
			
			if (rpIndex != -1) {
				probabilitiesList.RemoveAt(rpIndex);
			}
		}

		// Keys are list positions 0..Count-1, so the index the helper returns can be used directly
		// on probabilitiesList. Example: with withoutLetters at level 5, the eight remaining
		// weights get keys 0..7 and sum to 0.39, and key 0 is the axe entry; they are passed on
		// here without rescaling.
		foreach (RewardProbability rp in probabilitiesList) {
			probabilities.Add(i, rp.probability);
			i++;
		}

		int rpNumber = Helpers.GetRandomByWeight(probabilities);
		return probabilitiesList[rpNumber].reward;
	}

}
