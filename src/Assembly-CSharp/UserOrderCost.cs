/*
 * Order cost line that adds an order id and a user id to an item count.
 */
using System;

[System.Serializable]
public class UserOrderCost : ItemWithCount
{
	public int user_order_id;
	public int user_id;
}
