/*
 * Subscription row with store ids and two coefficients, plus static helpers that apply the active
 * subscription to durations and reward counts.
 */
using UnityEngine;

public class SubscriptionConfiguration : BaseIdClass 
{
	public const int TYPE_SILVER = 1;
	public const int TYPE_GOLD = 2;

	public string name;
	public string description;
	public string google_id;
	public string apple_id;
	public int type;
	public float time_coef;
	public float sc_coef;
	public int duration;

	/// <summary>
	/// Builds a key from the id, so id 2 gives "subscription2".
	/// </summary>
	public string stringId
	{
		get
		{
			return "subscription" + id;
		}

	}

	/// <summary>
	/// Divides by time_coef: 600 with a coef of 1.5 gives 400, and the cast truncates any fraction.
	/// </summary>
	public static int SpeedUpProduction (int oldSpeed)
	{
		return (int) (oldSpeed / GetSpeedDivider ());
	}

	/// <summary>
	/// Multiplies by sc_coef and truncates, so 10 with a coef of 1.25 gives 12.
	/// </summary>
	public static int IncreaseRewardCount (int oldRewardCount)
	{
		return (int) (oldRewardCount * GetRewardMultiplier ());
	}

	/// <summary>
	/// Returns 1 when no subscription is active or when its time_coef is 0, which leaves the speed
	/// unchanged and avoids dividing by zero.
	/// </summary>
	private static float GetSpeedDivider ()
	{
		bool subActive = GameManager.instance.gameState.HasActiveSubscriptions ();

		if (subActive)
		{
			UserSubscription sub = GameManager.instance.gameState.GetActiveSubscription();

			return sub.configuration.time_coef == 0 ? 1 : sub.configuration.time_coef;
		}

		return 1;
	}

	/// <summary>
	/// Returns 1 when no subscription is active or when its sc_coef is 0, which leaves the count
	/// unchanged.
	/// </summary>
	private static float GetRewardMultiplier ()
	{
		bool subActive = GameManager.instance.gameState.HasActiveSubscriptions ();

		if (subActive)
		{
			UserSubscription sub = GameManager.instance.gameState.GetActiveSubscription();

			return sub.configuration.sc_coef == 0 ? 1 : sub.configuration.sc_coef;
		}

		return 1;
	}
}
