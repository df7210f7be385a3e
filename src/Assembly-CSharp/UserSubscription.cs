/*
 * Subscription record whose configuration property looks up its settings by subscriptionId and
 * returns the default value for an unknown id.
 */
using System;
using UnityEngine;

[System.Serializable]
public class UserSubscription : BaseIdClass
{
	public int subscriptionId;
	public int startDate;
	public bool isAcitve;

	public SubscriptionConfiguration configuration {
		get {
			SubscriptionConfiguration subscriptionConfig;
			GameConfiguration.subscriptionConfiguration.dict.TryGetValue (subscriptionId, out subscriptionConfig);
			return subscriptionConfig;
		}
	}
}
