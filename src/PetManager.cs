/*
 * Keeps the saved pets and one live instance of the current pet's prefab in the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using P31.RestKit;

public class PetManager : EntityManager<PetDefinition, Pet>
{
    [JsonSerializable("entities", JsonOption.Container, typeof(Pet))]
    public override List<Pet> Entities { get { return entities; } set { entities = value; } }

    public PetBehaviour CurrentPet
    {
        get;
        set;
    }

	/// <summary>
	/// Any previous instance is destroyed first. The new one is placed at the origin with no
	/// parent, made active, and exposed through CurrentPet.
	/// </summary>
	protected override void CurrentChanged(Pet current, Pet old)
	{
        if(CurrentPet != null)
        {
            GameObject.Destroy(CurrentPet.gameObject);
        }
        if(Current != null)
        {

            GameObject newSkin = (GameObject)GameObject.Instantiate(Current.Definition.Prefab);
            newSkin.transform.parent = null;
            newSkin.transform.localPosition = Vector3.zero;
            newSkin.transform.localRotation = Quaternion.identity;
            newSkin.transform.localScale = Vector3.one;
            newSkin.SetActive(true);
            CurrentPet = newSkin.GetComponent<PetBehaviour>();

        }
    }

}
