/*
 * Represents one entry of a pet scroll list. Initialize stores the pet definition and spawns its
 * prefab as a child of the parent transform, with the local transform reset.
 */
using UnityEngine;

public class MainMenuPetsScrollItem : MonoBehaviour
{
    public Transform parent;
    public Transform pivot;

    public PetDefinition PetDefinition { get; private set; }

	public void Initialize(PetDefinition petDefinition)
    {
        PetDefinition = petDefinition;

        GameObject item = Instantiate(petDefinition.Prefab) as GameObject;
        item.transform.parent = parent;
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = Quaternion.identity;
        item.transform.localScale = Vector3.one;
        // NGUITools.SetLayer applies this item's layer to the spawned model and its children, so
        // the camera that draws the item also draws the model.
        NGUITools.SetLayer(item, gameObject.layer);
    }
}
