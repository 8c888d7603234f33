using UnityEngine;

//Holds a collection of material references for quick swapping
public class MaterialCollection : MonoBehaviour
{
	public string ID;

	public Renderer[]           renderers;          //All game renderers used by this collection
	public MaterialCollection[] additionalMaterials;//Additional overlay materials in the collection
	
	private Material[] materials;

	//Returns the materials of the collection's renderers
	public Material[] Materials
	{
		get 
		{
			// Built once and cached, so renderers added or changed later are not reflected.
			if(materials == null)
			{
				materials = new Material[ renderers.Length ];
				
				//Take one material from each renderer
				for(int i=0; i<materials.Length; i++)
					materials[i] = renderers[i].material;
			}

			return materials;
		}
	}
}
