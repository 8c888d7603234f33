/*
 * GetInstance always returns null, and CreateAsset returns default(T), which is null for reference
 * types; SerializeProperty is a member-less attribute.
 */
using System;
using UnityEngine;

public class Instantiator : MonoBehaviour
{

    public GameObject GetInstance()
    {
        return null;
    }

    public class SerializeProperty : System.Attribute
    {
    }
}

public class ScriptableObjectUtility {
	public static T CreateAsset<T>() {
        return default(T);
    }
}
