/*
 * Each call adds error × deltaTime to the running integral and takes the slope from the previous
 * error, which starts at 0. A zero deltaTime makes that slope infinite or NaN.
 */
using UnityEngine;

//Proportional, integral and derivative terms of an error
[System.Serializable]
public class PID
{
	public float pFactor;
	public float iFactor;
	public float dFactor;

	private float integral;
	private float lastError;

	public float GetOutput (float error, float deltaTime)
	{
		integral += error * deltaTime;
		float derivative = (error - lastError) / deltaTime;
		lastError = error;

		return pFactor * error + iFactor * integral + dFactor * derivative;
	}
}
