/*
 * Holds only a public Animal reference, assigned in the Inspector.
 */
using UnityEngine;

public class AnimalCollideCatcher : MonoBehaviour
{
    public Animal animal;
}
