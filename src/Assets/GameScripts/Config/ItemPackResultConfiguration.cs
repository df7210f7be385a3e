/*
 * Item pack result row with tiered counts, user-level bounds and a money coefficient that
 * ProfitString turns into a percent label.
 */
using UnityEngine;
using System;

[Serializable]
public class ItemPackResultConfiguration : ItemWithCount 
{
    public int item_pack_id;
    public int item_count1;
    public int item_count2;
    public int item_count3;
    public int min_user_level;
    public int max_user_level;
    public int bonus;
    public float coef_money;

    /// <summary>
    /// The value is cached on the first read, so later changes to coef_money do not alter the
    /// returned string.
    /// </summary>
    private string _profitString = null;

    public string ProfitString
    {
        get
        {
            if(_profitString == null)
            {
                // A coef_money of 1.25 gives RoundToInt(25) and the label "25%", while 0.9 gives
                // "-10%".
                _profitString = Mathf.RoundToInt((coef_money - 1f) * 100).ToString()+"%";
            }

            return _profitString;
        }
    }
}
