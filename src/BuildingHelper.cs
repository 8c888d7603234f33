/*
 * Holds an inspector-assigned list of model GameObjects and has no behaviour of its own.
 */
using UnityEngine;

public class BuildingHelper : MonoBehaviour
{
    public GameObject[] models;
}
