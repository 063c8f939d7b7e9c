/*
 * Commands read AircraftControl.aircraftControl and GameManager.manager, which are set once the
 * first load has given the built level Awake. The tilt, power and nacelles commands set device and
 * HUD inputs, tap sends a message to the aircraft, and run advances time and prints a status line.
 * The hit and trigger commands hand made-up contacts to named objects. A line that is not
 * understood prints Can't read, and the loop goes on.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Threading;

//The start: PlayerPrefs from the arguments, the first load, then one command a line from standard input
public static class Program
{
	public static void Main (string[] args)
	{
		// The invariant culture makes float.Parse read 0.5 with a point and keeps the status
		// numbers in that form on any machine.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		Level.Prefs (args);
		// The device tilt stays (0, 0, -1) until a tilt command sets another.
		Input.acceleration = new Vector3 (0, 0, -1);
		// Created before Load so that the load frame gives it Awake. Its DontDestroyOnLoad then
		// marks it kept before the level's other root objects are destroyed.
		new GameObject ("PluginManager").AddComponent<PluginManager> ().doTheRestart = true;
		Level.Load ();

		string line;
		while ((line = Console.ReadLine ()) != null)
		{
			// Runs of spaces count as one, and a blank line gives no words, so it is skipped.
			string[] words = line.Split (new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			try
			{
				if (words.Length > 0)
				{
					Command (words);
				}
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				// Only parse and index errors land here, for example "run" with no number or
				// "power x"; any other exception ends the program.
				Console.WriteLine ("Can't read: " + line);
			}
		}
	}

	static GameObject Find (string name)
	{
		GameObject go = GameObject.Find (name);
		// The implicit bool is false for null and for destroyed objects, and GameObject.Find
		// returns only objects active in the hierarchy.
		if (!go)
		{
			Console.WriteLine ("The level holds no active object " + name);
		}
		return go;
	}

	static void Command (string[] words)
	{
		AircraftControl control = AircraftControl.aircraftControl;
		GameObject part, other;
		switch (words[0])
		{
		case "tilt":
			Input.acceleration = new Vector3 (float.Parse (words[1]), float.Parse (words[2]), float.Parse (words[3]));
			break;
		case "power":
			GameManager.manager.enginePower.slider.value = float.Parse (words[1]);
			break;
		case "nacelles":
			GameManager.manager.engineTilt.slider.value = float.Parse (words[1]);
			break;
		case "tap":
			// The second word names the method to call on the aircraft's behaviours; if no
			// behaviour has it, only a notice is printed.
			control.gameObject.SendMessage (words[1], null);
			break;
		case "run":
			Level.Run (float.Parse (words[1]));
			Console.WriteLine (Status ());
			break;
		case "hit":
			// Parsed before the lookups, so a bad speed prints Can't read before any not-found
			// message. The speed becomes the upward relative velocity of the contact.
			float speed = float.Parse (words[3]);
			// The && stops at the first missing name, so at most one not-found line prints.
			if ((part = Find (words[1])) && (other = Find (words[2])))
			{
				ContactPoint contact = new ContactPoint { thisCollider = part.collider, otherCollider = other.collider };
				// Sent to the root of the struck object, so naming a part such as airplaneFront
				// reaches the behaviours on the Aircraft object.
				part.transform.root.gameObject.SendMessage ("OnCollisionEnter", new Collision { relativeVelocity = new Vector3 (0, speed, 0), contacts = new ContactPoint[] { contact } });
			}
			break;
		case "trigger":
			if ((part = Find (words[1])) && (other = Find (words[2])))
			{
				part.SendMessage ("OnTriggerEnter", other.collider);
			}
			break;
		default:
			// An unknown command word is treated like bad input and prints Can't read.
			throw new FormatException ();
		}
	}

	//What the player sees
	static string Status ()
	{
		AircraftControl control = AircraftControl.aircraftControl;
		GameManager game = GameManager.manager;
		string view = "", screens = "";
		int checkpointsLeft = 0;
		foreach (GameObject camera in control.ospreyAircraft.cameraViews)
		{
			// Ends with the last active view in array order, or empty if none is active.
			view = camera.activeSelf ? camera.name : view;
		}
		foreach (Transform checkpoint in game.checkpoints)
		{
			checkpointsLeft += checkpoint.gameObject.activeSelf ? 1 : 0;
		}
		screens += game.loadingScreen.activeSelf ? " | loading" : "";
		screens += game.levelFailScreen.activeSelf ? " | level failed: " + game.levelFailLabel.text : "";
		screens += game.levelCompleteScreen.activeSelf ? " | level complete" : "";
		// The nacelles value is the angle between the aircraft's up and the left holder's forward:
		// 0 with the nacelles up as built, and 90 once they point forward. Dust prints none when
		// the left effect is gone.
		return string.Format ("t={0:F2} alt={1:F1} speed={2:F1}kn thrust={3:F2} nacelles={4:F0} pitch={5:F2} roll={6:F2} yaw={7:F2} rpm={8:F0}/{9:F0} gear={10} brakes={11} gearAngle={12:F0} dust={13} view={14} checkpoints={15}{16}",
			Time.timeSinceLevelLoad, control.thisTransform.position.y, control.airSpeed, control.engineThrust, Vector3.Angle (control.thisTransform.up, control.leftEngineHolder.forward),
			control.pitchInput, control.rollInput, control.yawInput, control.leftEngine.GetRPM (), control.rightEngine.GetRPM (),
			game.landingGearIcon.spriteName, game.brakesIcon.spriteName, control.frontLandingGear.localRotation.eulerAngles.x,
			control.leftEngineEffect ? control.leftEngineEffect.dust.startSize.ToString ("F2") : "none", view, checkpointsLeft, screens);
	}
}
