/*
 * Swaps each listed material's main texture between its day and night textures; the change is made
 * on the material objects, so every renderer sharing them follows.
 */
using UnityEngine;

public class DayNightMaterialDatabase : MonoBehaviour
{
    public MaterialToModify[] materials;

    public void SetTime(bool isDay)
    {
        for (int i = 0; i < materials.Length; i++)
        {
            materials[i].material.mainTexture = (isDay) ? materials[i].dayTexture : materials[i].nightTexture;
        }
    }

    [System.Serializable]
    public class MaterialToModify
    {
        public Material material;
        public Texture dayTexture;
        public Texture nightTexture;
    }
}
