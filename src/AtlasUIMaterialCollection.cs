/*
 * Points every material in materialsUsingUIAtlas at one atlas texture, loaded from Resources as a
 * high- or low-resolution variant; the change is made on the material objects, so every renderer
 * sharing them shows it.
 */
using UnityEngine;

public class AtlasUIMaterialCollection : MonoBehaviour
{
    public Material[]           materialsUsingUIAtlas;

    static string Texture_highres = "UIAtlas_high";
    static string Texture_lowres = "UIAtlas_low";

    public void LoadUIAtlasTexture(bool lowres)
    {
        Texture texture = Resources.Load<Texture2D>(lowres ? Texture_lowres : Texture_highres);
        SetTexture(texture);
    }

    public void SetTexture(Texture texture)
    {
        // Set the atlas texture on the materials
        for (int materialId = 0; materialId < materialsUsingUIAtlas.Length; materialId++)
        {
            materialsUsingUIAtlas[materialId].mainTexture = texture;
        }
    }
}
