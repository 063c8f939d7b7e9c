using UnityEngine;

public class GraphicsManager : MonoBehaviour
{
	//The device's GPU benchmark score
	public static int threeDMarkIceStormGPUScore;
}
