/*
 * Holds a lazily loaded, cached list of outfits and their prop names. GetDatabase loads the
 * Databases/OutfitPropDatabase prefab from Resources on the first call and keeps its component.
 * GetOutfitProps returns the props of the first outfit with a matching name, or null.
 */
using System;
using Fibers;
using UnityEngine;

public class OutfitPropDatabase : MonoBehaviour
{
    [Serializable]
    public class Outfit
    {
        public string name;
        public string[] props;
    }

    public Outfit[] outfits;

    private static OutfitPropDatabase instance;

    public string[] GetOutfitProps(string name)
    {
        for (int i = 0; i < outfits.Length; i++)
        {
            if (outfits[i].name == name)
            {
                return outfits[i].props;
            }
        }
        return null;
    }

    public static OutfitPropDatabase GetDatabase()
    {
        if (instance == null)
        {
            var go = Resources.Load("Databases/OutfitPropDatabase", typeof(GameObject)) as GameObject;
            instance = go.GetComponent<OutfitPropDatabase>();
        }
        return instance;
    }
}
