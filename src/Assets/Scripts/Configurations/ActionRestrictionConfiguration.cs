/*
 * Configuration row tying an action id to a condition type and value.
 */
using UnityEngine;

[System.Serializable]
public class ActionRestrictionConfiguration: BaseIdClass {
	public int action_id;
	public int condition_type;
	public int condition_value;
}
