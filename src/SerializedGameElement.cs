/*
 * Holds one element's saved transform, float data and type id; pool, size and center are marked
 * NonSerialized, so they exist only at runtime.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SerializedGameElement
{
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale;
    public List<float> floats;
    public string typeId;

    [System.NonSerialized]
    public GameElementPool pool;
    [System.NonSerialized]
    public Vector3 size;
    [System.NonSerialized]
    public Vector3 center;

    public SerializedGameElement()
    {

    }
}
