/*
 * Awake publishes this instance in the static manager that other code reads. A level fail hides
 * the HUD and shows the fail screen with its reason. Each checkpoint hit hides that checkpoint,
 * and once none in checkpoints is active, the HUD gives way to the complete screen.
 */
using UnityEngine;

//Holds the HUD and the level's screens
public class GameManager : MonoBehaviour
{
	public static GameManager manager;

	//HUD
	public EnginePower enginePower;
	public EnginesTilt engineTilt;
	public FlightStick flightStick;
	public UISprite landingGearIcon;
	public UISprite brakesIcon;

	//Screens
	public GameObject loadingScreen;
	public GameObject gameHUD;
	public GameObject tutorialScreen;
	public GameObject levelFailScreen;
	public UILabel levelFailLabel;
	public GameObject levelCompleteScreen;

	public Transform[] checkpoints;

	void Awake ()
	{
		manager = this;
	}

	public void SetupForLevelFail (string reason)
	{
		NGUITools.SetActive (gameHUD, false);
		NGUITools.SetActive (levelFailScreen, true);
		levelFailLabel.text = reason;
	}

	public void CheckpointTriggered (Transform checkpoint)
	{
		NGUITools.SetActive (checkpoint.gameObject, false);

		for (int i = 0; i < checkpoints.Length; i++)
		{
			if (checkpoints[i].gameObject.activeSelf)
			{
				return;
			}
		}

		NGUITools.SetActive (gameHUD, false);
		NGUITools.SetActive (levelCompleteScreen, true);
	}
}
