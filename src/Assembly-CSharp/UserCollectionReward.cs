/*
 * Holds a collection reward id and resolves its settings from the global collection reward
 * dictionary.
 */
using System;
using UnityEngine;

[System.Serializable]
public class UserCollectionReward : BaseIdClass
{
	public int rewardId;

	public UserCollectionReward (int rewardId)
	{
		this.rewardId = rewardId;
	}

	public CollectionRewardConfiguration Configuration {
		get {
			CollectionRewardConfiguration collectionRewardConfiguration;
			// An id missing from the dictionary leaves the out value at its default, so the
			// property returns that default instead of throwing.
			GameConfiguration.collectionRewardConfiguration.dict.TryGetValue (rewardId, out collectionRewardConfiguration);
			return collectionRewardConfiguration;
		}
	}
}
