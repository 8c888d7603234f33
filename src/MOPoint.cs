/*
 * Serializable point record holding an id, a position and a weight.
 */
using UnityEngine;

[System.Serializable]
public class MOPoint {
  public int        id;
  public Vector3    p;
  public float      w;
}
