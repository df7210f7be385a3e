/*
 * Runs the mine window, where buying a mine tool fills carts with rewards and the player unloads
 * them by picking carts. Cart i shows reward i of the game state's mine reward list, and
 * _disabledCarts holds the cart indices that cannot be picked. Diamond rewards get no cart and are
 * collected along with the last cart. The tool panel is drawn only when the reward list is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class MineWindow : Window
{
	private MineBuilding _mineBuilding;

	private List<GameObject> _carts = new List<GameObject>();

	private List<ItemConfiguration> _mineTools;

	/// <summary>
	/// Indices of carts that PickCart ignores; all three start disabled.
	/// </summary>
	private List<int> _disabledCarts = new List<int>();

	private void Awake()
	{
		_carts.Add(transform.Find("Cart1").gameObject);
		_carts.Add(transform.Find("Cart2").gameObject);
		_carts.Add(transform.Find("Cart3").gameObject);

		_disabledCarts.Add(0);
		_disabledCarts.Add(1);
		_disabledCarts.Add(2);

		_mineTools = new List<ItemConfiguration> {
			GameConfiguration.GetItem(ItemConfiguration.ITEM_MINE_PICK),
			GameConfiguration.GetItem(ItemConfiguration.ITEM_MINE_SQUIB),
			GameConfiguration.GetItem(ItemConfiguration.ITEM_MINE_DYNAMITE),
		};
	}

	public override void Init(object payload, System.Action callback)
	{
		base.Init(payload, callback);

		_mineBuilding = (MineBuilding) payload;

		// Hides and disables every cart, then re-enables one cart per pending reward, so reopening
		// the window shows rewards left from earlier. Reward i maps to cart i, so the list is
		// expected to hold at most three entries.
		_disabledCarts.Clear();

		foreach (GameObject cart in _carts)
		{
			cart.SetActive(false);
		}

		_disabledCarts.Add(0);
		_disabledCarts.Add(1);
		_disabledCarts.Add(2);

		for (int i = 0; i < GameManager.instance.gameState.mineRewardHolder.list.Count; i++)
		{
			_carts[i].SetActive(true);
			_carts[i].GetComponent<Animator>().Play("Cart" + (i + 1) + "_idle");
			_disabledCarts.Remove(i);
		}

		if (GameManager.instance.gameState.mineRewardHolder.list.Count == 0)
		{
			DrawBottomPanel();
		}
	}

	private void DrawBottomPanel()
	{
		GameManager.instance.GUI.ShowBottomPanel(
			_mineBuilding,
			_mineTools,
			(object itemConfiguration) => { TryToUseItem(itemConfiguration as ItemConfiguration); }
		);
	}

	/// <summary>
	/// Does nothing while rewards are waiting. Otherwise it buys one of the chosen tool through
	/// TryToBuy, and the callback uses the tool and shows a full cart for each non-diamond reward.
	/// </summary>
	private void TryToUseItem(ItemConfiguration itemConfiguration)
	{
		if (GameManager.instance.gameState.mineRewardHolder.list.Count == 0)
		{
			ItemConfiguration item = itemConfiguration;

			List<ItemWithCount> items = new List<ItemWithCount>
			{
				new ItemWithCount{item_id = item.id, item_count = 1}
			};

			GameManager.instance.gameState.TryToBuy<ItemWithCount>(
				items,
				"Mine",
				"0",
				() => {
					_disabledCarts.Clear();
					_disabledCarts.Add(0);
					_disabledCarts.Add(1);
					_disabledCarts.Add(2);

					GameManager.instance.gameState.UseMineTool(item);

					// A cart whose reward is diamonds stays hidden and disabled; those diamonds
					// remain in the list for PickCart to collect.
					for (int i = 0; i < GameManager.instance.gameState.mineRewardHolder.list.Count; i++)
					{
						if (GameManager.instance.gameState.mineRewardHolder.list[i].item_id == ItemConfiguration.ITEM_DIAMONDS)
						{
							continue;
						}

						_carts[i].SetActive(true);
						_carts[i].GetComponent<Animator>().Play("Cart" + (i + 1) + "_ArriveFull");
						_disabledCarts.Remove(i);
					}

					GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_MINE)[0]].GetComponent<MineBuilding>().UpdateState();
					GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<BottomPanel>().Init(
						_mineBuilding,
						_mineTools,
						(object selectedTool) => { TryToUseItem(selectedTool as ItemConfiguration); }
					);
					GameManager.instance.GUI.HideAllPanels();
				},
				true
			);
		}
	}

	/// <summary>
	/// Unless closing immediately, the window stays open while CanBeClosed is false; when it
	/// closes, all panels are hidden too.
	/// </summary>
	public override void closeWindow(bool immediately = false)
	{
		if (!immediately && !CanBeClosed)
		{
			return;
		}

		base.closeWindow(immediately);

		GameManager.instance.GUI.HideAllPanels();
	}

	/// <summary>
	/// If only this cart is still enabled (two disabled), it collects every remaining reward,
	/// diamonds included. Otherwise it collects the first non-diamond reward in the list.
	/// </summary>
	public void PickCart(int cartId)
	{
		if (_disabledCarts.Contains(cartId))
		{
			return;
		}

		List<UserMineReward> rewards = new List<UserMineReward>();

		if (_disabledCarts.Count == 2)
		{
			rewards = GameManager.instance.gameState.mineRewardHolder.list;
		}
		else
		{
			foreach(UserMineReward reward in GameManager.instance.gameState.mineRewardHolder.list)
			{
				if (reward.item_id != ItemConfiguration.ITEM_DIAMONDS)
				{
					rewards.Add(reward);

					break;
				}
			}
		}

		GameManager.instance.gameState.TryToCollect<UserMineReward>(
			rewards,
			"Mine",
			0,
			() => {
				FlyingIcon.AnimateIcons(rewards, _carts[cartId].transform);
				if (rewards.Count > 1)
				{
					// Drains the holder one entry at a time, counting each toward its achievement
					// before deleting it.
					while (GameManager.instance.gameState.mineRewardHolder.list.Count > 0)
					{
						UpdateAchievement(GameManager.instance.gameState.mineRewardHolder.list[0]);
						GameManager.instance.gameState.mineRewardHolder.delete(GameManager.instance.gameState.mineRewardHolder.list[0]);
					}
				}
				else
				{
					UpdateAchievement(rewards[0]);
					GameManager.instance.gameState.mineRewardHolder.delete(rewards[0]);
				}
				_carts[cartId].GetComponent<Animator>().Play("Cart" + (cartId + 1) + "_Unload");
				// The unloaded cart is disabled so it cannot be collected again, and the tool
				// panel returns once the list is empty.
				_disabledCarts.Add(cartId);
				GameManager.instance.location.PlacedBuildings[GameManager.instance.gameState.GetBuildingsByType(BuildingConfiguration.BUILDING_TYPE_MINE)[0]].GetComponent<MineBuilding>().UpdateState();
				if (GameManager.instance.gameState.mineRewardHolder.list.Count == 0)
				{
					DrawBottomPanel();
				}
			},
			true
		);
	}

	/// <summary>
	/// Diamonds count toward the mine-diamonds achievement and any other item toward the miner
	/// achievement, each by its item count.
	/// </summary>
	private void UpdateAchievement(UserMineReward reward)
	{
		if (reward.item_id == ItemConfiguration.ITEM_DIAMONDS)
		{
			GameManager.instance.gameState.achievementCounter.IncrementAchievement(
				AchievementConfiguration.ACHIEVEMENT_TYPE_MINE_DIAMONDS,
				reward.item_count
			);
		}
		else
		{
			GameManager.instance.gameState.achievementCounter.IncrementAchievement(
				AchievementConfiguration.ACHIEVEMENT_TYPE_MINER,
				reward.item_count
			);
		}
	}
}
