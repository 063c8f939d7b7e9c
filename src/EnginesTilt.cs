using UnityEngine;

//The HUD slider for nacelle tilt
public class EnginesTilt : MonoBehaviour
{
	public UISlider slider;

	public float GetValue ()
	{
		return slider.value;
	}

	public void SetValueInstant (float value)
	{
		slider.value = value;
	}
}
