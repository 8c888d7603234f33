/*
 * Empty MonoBehaviour component declaring no fields or behavior of its own.
 */
using Fibers;
using UnityEngine;

public class ModuleMeshCreator : MonoBehaviour
{
    
}
