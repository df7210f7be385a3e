/*
 * Name-value string pair stored as an id-keyed configuration row.
 */
using UnityEngine;

[System.Serializable]
public class CustomVariables : BaseIdClass {
	public string name;
	public string value;
}
