// Stand-in for the NGUI HUD plug-in and the SwiftShadow plug-in; not the real plug-ins, only the members the project calls.
using UnityEngine;

public class UISprite : MonoBehaviour
{
	public string spriteName;
}

public class UISlider : MonoBehaviour
{
	public float value;
}

public class UILabel : MonoBehaviour
{
	public string text;
}

public static class NGUITools
{
	public static void SetActive (GameObject go, bool state)
	{
		if (go)
		{
			go.SetActive (state);
		}
	}
}

public class SwiftShadow : MonoBehaviour
{
	public Material Material = new Material ();
	public Color Color;
	public float ShadowSize;
	public float AspectRatio;
}
