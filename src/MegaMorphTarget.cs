using UnityEngine;

[System.Serializable]
public class MegaMorphTarget {
  public string     name = "Empty";
  public float      percent;
  public bool       showparams = true;
  public Vector3[]  points;                     // in vertex form
  public MOPoint[]  loadpoints;                 // only in point form for loading and saving as points.

}
