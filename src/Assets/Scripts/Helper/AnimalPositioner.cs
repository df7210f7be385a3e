/*
 * Holds an Inspector-set list of inner objects and calls updatePositions once at Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalPositioner : MonoBehaviour
{
    public List<GameObject> innerObjects;

    void Start()
    {
        updatePositions();
    }

    public void updatePositions()
    {

    }

}
