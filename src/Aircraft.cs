using UnityEngine;

//The aircraft's camera views, one active at a time
public class Aircraft : MonoBehaviour
{
	public GameObject[] cameraViews;

	public bool cameraButtonClicked;

	void Update ()
	{
		if (cameraButtonClicked)
		{
			cameraButtonClicked = false;

			for (int i = 0; i < cameraViews.Length; i++)
			{
				if (cameraViews[i].activeSelf)
				{
					cameraViews[i].SetActive (false);
					cameraViews[(i + 1) % cameraViews.Length].SetActive (true);
					break;
				}
			}
		}
	}
}
