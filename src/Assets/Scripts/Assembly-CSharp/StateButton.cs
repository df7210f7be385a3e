/*
 * Sets this object's Image sprite to the sprite at a clamped state index.
 */
using UnityEngine;
using UnityEngine.UI;

public class StateButton : MonoBehaviour
{
    public GameObject indicator;
    public Sprite[] states;

    private int current_state = 0;

    public void setState(int state)
    {
        // With three sprites, 5 gives 2 and -1 gives 0.
        current_state = Mathf.Max(0, Mathf.Min(state, states.Length - 1));
        GetComponent<Image>().sprite = states[current_state];
    }
}
