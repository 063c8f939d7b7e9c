/*
 * Moves the knob by the stick input times range.
 */
using UnityEngine;

//The HUD stick
public class FlightStick : MonoBehaviour
{
	public Transform knob;
	public float range;

	public void SetValue (float x, float y)
	{
		knob.localPosition = new Vector3 (x, y, 0) * range;
	}
}
