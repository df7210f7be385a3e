/*
 * Extension config row with user_level and time; EXTENSION_SIZE is a shared constant of 7.
 */
using UnityEngine;
using System;

[Serializable]
public class ExtensionConfiguration : BaseIdClass
{
    public const int EXTENSION_SIZE = 7;

    public int name;
    public int user_level;
    public int time;
}
