/*
 * Pooled background object; Awake caches every MonoBehaviour, ParticleSystem and Animation beneath
 * it, inactive ones included, so SetPause can stop or resume them all together.
 */
using UnityEngine;
using Fibers;

public class BackgroundEffect : MonoBehaviour
{
    /// <summary>
    /// Above zero, the spawner returns the object to its pool after this many unpaused seconds.
    /// </summary>
    public float LifeTime;
    private MonoBehaviour[] behaviours;
    private ParticleSystem[] particleSystems;
    private Animation[] animations;

    public int SlotIndex { get; set; }

    void Awake()
    {
        behaviours = GetComponentsInChildren<MonoBehaviour>(true);
        particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        animations = GetComponentsInChildren<Animation>(true);
    }

    public void SetPause( bool pause )
    {
        // The cached list includes this component and any other scripts on the object, so their
        // Update calls stop too.
        for( int i = 0; i < behaviours.Length; i++ )
            behaviours[i].enabled = !pause;

        for( int i = 0; i < particleSystems.Length; i++ )
        {
            if( pause )
                particleSystems[i].Pause();
            else
                particleSystems[i].Play();
        }

        for( int i = 0; i < animations.Length; i++)
            animations[i].enabled = !pause;    
    }
} 
