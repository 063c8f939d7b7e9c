/*
 * Each fixed step moves rpm toward a target by at most spoolRate × deltaTime. The target lies
 * between IdleRPM and MaxRPM by the shared engineThrust, or is 0 when the engine is off or
 * destroyed. Thrust along the holder's forward scales with rpm's place between idle and max, so
 * rpm at or below idle gives none, and it is added to the shared rigidbody.
 */
using UnityEngine;

//One rotor engine: spools its RPM with the thrust input and pushes the aircraft along its nacelle
public class Engine : MonoBehaviour
{
	public enum EngineState
	{
		Off,
		Running
	}

	public EngineState CurrentEngineState = EngineState.Running;
	public float IdleRPM;
	public float MaxRPM;
	public float spoolRate;
	public float maxThrust;
	public Transform engineHolder;

	[HideInInspector]
	public Vector3 Thrust;
	[HideInInspector]
	public bool destroyed;

	private float rpm;

	public float GetRPM ()
	{
		return rpm;
	}

	public void DestoryEngine ()
	{
		destroyed = true;
	}

	void FixedUpdate ()
	{
		float targetRPM = 0;
		if (CurrentEngineState == EngineState.Running && !destroyed)
		{
			targetRPM = Mathf.Lerp (IdleRPM, MaxRPM, AircraftControl.aircraftControl.engineThrust);
		}
		rpm = Mathf.MoveTowards (rpm, targetRPM, spoolRate * Time.deltaTime);

		Thrust = engineHolder.forward * maxThrust * Mathf.InverseLerp (IdleRPM, MaxRPM, rpm);
		AircraftControl.aircraftControl.thisRigidbody.AddForce (Thrust);
	}
}
