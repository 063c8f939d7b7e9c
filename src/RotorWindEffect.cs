/*
 * Places and aims the effect's object, then scales the dust's base size and rate: startSize 1 and
 * emissionRate 100 with 0.5 and 0.5 give 0.5 and 50.
 */
using UnityEngine;

//A rotor's downwash dust on the ground
public class RotorWindEffect : MonoBehaviour
{
	public ParticleSystem dust;
	public float startSize;
	public float emissionRate;

	public void UpdateParticleSystem (Vector3 position, Vector3 direction, float sizeMultiplier, float intensity)
	{
		transform.position = position;
		transform.rotation = Quaternion.LookRotation (direction);

		dust.startSize = startSize * sizeMultiplier;
		dust.emissionRate = emissionRate * intensity;
	}
}
