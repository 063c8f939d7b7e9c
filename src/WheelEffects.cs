/*
 * Each frame copies the wheel's grounded state and applies brakeTorque while the aircraft brakes,
 * else none; CrashWheel disables the collider and clears contact.
 */
using UnityEngine;

//Ground contact and brakes of one wheel
public class WheelEffects : MonoBehaviour
{
	public WheelCollider wheel;
	public float brakeTorque;

	[HideInInspector]
	public bool inContactWithGround;

	void Update ()
	{
		inContactWithGround = wheel.isGrounded;
		wheel.brakeTorque = AircraftControl.aircraftControl.isBraking ? brakeTorque : 0;
	}

	public void CrashWheel ()
	{
		wheel.enabled = false;
		inContactWithGround = false;
	}
}
