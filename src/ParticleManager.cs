/*
 * Moves the hit or miss particle system to the contact point and restarts it, clearing particles
 * left from the previous burst.
 */
using UnityEngine;

public class ParticleManager : MonoBehaviour {
	[SerializeField]
	private ParticleSystem _hitParticle;
	[SerializeField]
	private ParticleSystem _missParticle;

	public void PlayHitParticle (Vector3 pos) {
		_hitParticle.transform.position = pos;
		_hitParticle.Clear();
		_hitParticle.Play();
	}

	public void PlayMissParticle (Vector3 pos) {
		_missParticle.transform.position = pos;
		_missParticle.Clear ();
		_missParticle.Play ();
	}
}
