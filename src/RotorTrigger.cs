using UnityEngine;

public class RotorTrigger : MonoBehaviour {

	//Hands a propeller strike to the aircraft.
	void OnTriggerEnter(Collider otherCollider) {
		AircraftControl.aircraftControl.RotorTriggered(collider, otherCollider);
	}
}
