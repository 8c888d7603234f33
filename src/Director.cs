/*
 * Component holding a static Director instance, a static ViewManager and two fade materials.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Director : MonoBehaviour {

    public static Director Instance;


    public Material fadeMaterial;
    public Material fadeMaterialAdditive;

    public static ViewManager ViewManager;
}
