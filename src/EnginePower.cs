using UnityEngine;

//The HUD slider for thrust
public class EnginePower : MonoBehaviour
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
