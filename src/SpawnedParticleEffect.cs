/*
 * Particle effect placed as a game element: plays its sibling ParticleSystem in OnSpawned and
 * stops it in OnDespawned.
 */
using UnityEngine;

public class SpawnedParticleEffect : GameElementTraits 
{
	private ParticleSystem particles;

	public SpawnedParticleEffect()
	{

	}

	public void Awake()
	{
		particles = GetComponent<ParticleSystem>();
	}

	public void OnSpawned()
	{
		particles.Play();
	}

	public void OnDespawned()
	{
		particles.Stop();
	}
}
