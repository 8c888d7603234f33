/*
 * Plays its particle system whenever any collider enters this object's trigger.
 */
using UnityEngine;

public class GameOverLandParticle : MonoBehaviour
{
	public ParticleSystem particles;

	private void OnTriggerEnter(Collider other)
	{
		particles.Play();
	}
}
