/*
 * Plain component data: a bone-name string and outfit-name strings.
 */
using Fibers;
using UnityEngine;

public class OutfitProp : MonoBehaviour
{
    public string BoneAttach;
    public string[] UsedInOutfits;
}
