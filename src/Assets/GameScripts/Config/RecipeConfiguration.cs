/*
 * Recipe row with a name, an image, a user_level and a time.
 */
using UnityEngine;
using System;

[Serializable]
public class RecipeConfiguration : BaseIdClass
{
    public string name;
    public string image;
    public int user_level;
    public int time;
}
