/*
 * Builds the Flight level in code and steps it for the host. Prefs fills PlayerPrefs from
 * key=value text. Load registers Build as the level builder and runs the zero-length frame at
 * whose end the load happens. Run advances simulated time. Build lays three ground boxes, a
 * GameManager whose object roots the HUD and screens, two checkpoints and an aircraft. By
 * reflection, the aircraft's AircraftControl gets a PID for each PID field and a child object for
 * each public GameObject or component field, and the lines after that loop use those references to
 * place, reparent and tune the parts.
 */
using UnityEngine;
using System;
using System.Reflection;

//Stands in for the scene "Flight": builds the ground, the HUD, the checkpoints and the aircraft with every reference filled
public static class Level
{
	public static void Prefs (params string[] args)
	{
		foreach (string arg in args)
		{
			// The key is the text before the first '=' and the integer comes after it, so "a=1"
			// stores 1 under "a". Text after a second '=' is dropped, a missing '=' throws
			// IndexOutOfRangeException, and a non-integer value throws FormatException.
			string[] pair = arg.Split ('=');
			PlayerPrefs.SetInt (pair[0], int.Parse (pair[1]));
		}
	}

	//Asks for the level and runs the frame at whose end it loads
	public static void Load ()
	{
		// The builder stays set, so Build also runs on any later LoadLevel. A zero delta leaves
		// time where it is, and after this frame the built behaviours have had Awake; Start comes
		// in the first frame that Run steps.
		Application.levelBuilder = Build;
		Application.LoadLevel ("Flight");
		Application.RunFrame (0);
	}

	//Frames of 1/50 s
	public static void Run (float seconds)
	{
		// Fifty frames per simulated second, rounded half to even: 1 s gives 50 frames and 0.01 s
		// gives none. Each 0.02 s frame matches Time.fixedDeltaTime, so each frame runs one
		// FixedUpdate.
		for (int i = 0; i < Mathf.RoundToInt (seconds * 50); i++)
		{
			Application.RunFrame (0.02f);
		}
	}

	/// <summary>
	/// The parent is set before localPosition because the parent setter keeps the world pose; in
	/// the other order, the given offset would end up as a world position.
	/// </summary>
	static GameObject Child (Transform parent, string name, Vector3 localPosition, bool active = true)
	{
		GameObject go = new GameObject (name);
		go.transform.parent = parent;
		go.transform.localPosition = localPosition;
		go.SetActive (active);
		return go;
	}

	static T Child<T> (Transform parent, string name) where T : Component
	{
		return Child (parent, name, Vector3.zero).AddComponent<T> ();
	}

	static void Ground (string name, int layer, Vector3 position, Vector3 size)
	{
		GameObject go = Child (null, name, position);
		go.layer = layer;
		go.AddComponent<BoxCollider> ().size = size;
	}

	public static void Build ()
	{
		// Top faces: terrain at y -0.1, runway and water at y 0. The runway spans z -1500 to 1500
		// inside the 4000-wide terrain square, and the water spans z 2000 to 5000, beyond the
		// terrain's edge at z 2000.
		Ground ("Terrain", 9, new Vector3 (0, -0.6f, 0), new Vector3 (4000, 1, 4000));
		Ground ("Runway", 11, new Vector3 (0, -0.5f, 0), new Vector3 (60, 1, 3000));
		Ground ("Water", 4, new Vector3 (0, -0.5f, 3500), new Vector3 (4000, 1, 3000));

		GameManager game = new GameObject ("GameManager").AddComponent<GameManager> ();
		Transform hud = game.transform;
		// The GameManager's own object holds the HUD and the screens. HUD and tutorial start
		// active; the loading, fail and complete screens start inactive.
		game.gameHUD = Child (hud, "HUD", Vector3.zero);
		game.enginePower = Child<EnginePower> (game.gameHUD.transform, "EnginePower");
		game.enginePower.slider = game.enginePower.gameObject.AddComponent<UISlider> ();
		game.engineTilt = Child<EnginesTilt> (game.gameHUD.transform, "EnginesTilt");
		game.engineTilt.slider = game.engineTilt.gameObject.AddComponent<UISlider> ();
		game.flightStick = Child<FlightStick> (game.gameHUD.transform, "FlightStick");
		game.flightStick.knob = Child (game.flightStick.transform, "Knob", Vector3.zero).transform;
		// FlightStick.SetValue multiplies by this range, so a full stick input moves the knob 50
		// units.
		game.flightStick.range = 50;
		game.landingGearIcon = Child<UISprite> (game.gameHUD.transform, "LandingGearIcon");
		game.brakesIcon = Child<UISprite> (game.gameHUD.transform, "BrakesIcon");
		game.loadingScreen = Child (hud, "LoadingScreen", Vector3.zero, false);
		game.tutorialScreen = Child (hud, "TutorialScreen", Vector3.zero);
		game.levelFailScreen = Child (hud, "LevelFailScreen", Vector3.zero, false);
		game.levelFailLabel = Child<UILabel> (game.levelFailScreen.transform, "Label");
		game.levelCompleteScreen = Child (hud, "LevelCompleteScreen", Vector3.zero, false);
		// Checkpoint i sits at z 300 + 300 i, 50 above the ground, giving z 300 and 600.
		// GameManager counts each one as left while it is active.
		game.checkpoints = new Transform[2];
		for (int i = 0; i < game.checkpoints.Length; i++)
		{
			game.checkpoints[i] = Child<CheckpointTrigger> (null, "Checkpoint" + (i + 1)).transform;
			game.checkpoints[i].position = new Vector3 (0, 50, 300 + 300 * i);
		}

		GameObject aircraft = Child (null, "Aircraft", new Vector3 (0, 1.5f, 0));
		aircraft.layer = 8;
		aircraft.AddComponent<Rigidbody> ().mass = 1000;
		aircraft.AddComponent<Collider> ();
		aircraft.AddComponent<AudioSource> ();
		aircraft.AddComponent<CollisionSound> ();
		AircraftControl control = aircraft.AddComponent<AircraftControl> ();

		//A child object for each reference; what follows shadowsHolder lies under it
		Transform parent = aircraft.transform;
		// Only public instance fields are walked. Array fields such as wheels and bodyRenderers
		// fail both tests below and are filled by hand after the loop.
		foreach (FieldInfo field in typeof (AircraftControl).GetFields (BindingFlags.Public | BindingFlags.Instance))
		{
			Type type = field.FieldType;
			if (type == typeof (PID))
			{
				// A PID whose field name contains Velocity gets pFactor -0.7 and any other gets
				// 0.01; iFactor and dFactor stay 0.
				field.SetValue (control, new PID { pFactor = field.Name.Contains ("Velocity") ? -0.7f : 0.01f });
			}
			else if (type == typeof (GameObject) || typeof (Component).IsAssignableFrom (type))
			{
				GameObject go = Child (parent, field.Name, Vector3.zero);
				// A Transform field gets the new object's own transform, because a second
				// Transform added to the object would not be its transform. A GameObject field
				// gets the object itself, and any other component type is added to it.
				field.SetValue (control, type == typeof (GameObject) ? go : type == typeof (Transform) ? go.transform : (object)go.AddComponent (type));
				parent = field.Name == "shadowsHolder" ? go.transform : parent;
			}
		}

		control.heliYawMultiplier = 0.01f;
		control.heliMaxAttackAngle = 20;
		control.maxCyclicTorque = 1;
		control.dragCoefficientFactor = 0.00001f;
		control.dataRecordingInterval = 0.1f;
		// Empty rather than null, since the loop leaves array fields unset.
		control.bodyRenderers = new Renderer[0];

		//Nacelles point up at tilt 0 and forward at tilt 1; thrust lines pass just ahead of the CG markers
		control.leftEngineHolder.localPosition = new Vector3 (-4, 2, 0);
		control.rightEngineHolder.localPosition = new Vector3 (4, 2, 0);
		// Euler(-90, 0, 0) turns forward (0, 0, 1) into up (0, 1, 0), so Engine's thrust along the
		// holder's forward points up until the nacelles tilt.
		control.leftEngineHolder.localRotation = Quaternion.Euler (-90, 0, 0);
		control.rightEngineHolder.localRotation = Quaternion.Euler (-90, 0, 0);
		control.leftEngineLocalCG.localPosition = new Vector3 (-4, 0, -0.005f);
		control.rightEngineLocalCG.localPosition = new Vector3 (4, 0, -0.005f);
		// Reparenting keeps each collider's world pose, so it stays where it was built but from
		// now on turns with its nacelle. RotorTrigger then passes the collider's trigger hits to
		// AircraftControl.RotorTriggered.
		control.leftPropellerCollider.transform.parent = control.leftEngineHolder;
		control.rightPropellerCollider.transform.parent = control.rightEngineHolder;
		control.leftPropellerCollider.gameObject.AddComponent<RotorTrigger> ();
		control.rightPropellerCollider.gameObject.AddComponent<RotorTrigger> ();
		foreach (Engine engine in new Engine[] { control.leftEngine, control.rightEngine })
		{
			// At 300 RPM per second, an engine needs 1/3 s from rest to its idle of 100 and 1 s
			// more to reach 400. Its thrust grows from 0 at idle to 7000 at 400.
			engine.transform.parent = control.flightDynamics.transform;
			engine.IdleRPM = 100;
			engine.MaxRPM = 400;
			engine.spoolRate = 300;
			engine.maxThrust = 7000;
		}
		control.leftEngine.engineHolder = control.leftEngineHolder;
		control.rightEngine.engineHolder = control.rightEngineHolder;
		foreach (RotorWindEffect effect in new RotorWindEffect[] { control.leftEngineEffect, control.rightEngineEffect })
		{
			// The dust system is added on the effect's own object; UpdateParticleSystem scales
			// these base values of 1 and 100.
			effect.dust = effect.gameObject.AddComponent<ParticleSystem> ();
			effect.startSize = 1;
			effect.emissionRate = 100;
		}
		control.leftFlaperon.localRotation = Quaternion.Euler (30, 0, 0);
		control.rightFalperon.localRotation = Quaternion.Euler (30, 0, 0);

		//Breakable parts, each with its smoke
		foreach (GameObject part in new GameObject[] { control.airplaneFront, control.airplaneLeftWing, control.airplaneLeftEngine, control.airplaneRightWing, control.airplaneRightEngine, control.airplaneTail, control.airplaneFrontLG, control.airplaneRearLeftLG, control.airplaneRearRightLG })
		{
			part.AddComponent<Collider> ();
			// Part names come from their fields, so Substring(8) drops the leading "airplane":
			// airplaneLeftWing is tagged Airplane_LeftWing. Gear parts, whose names end in LG,
			// stay Untagged and get an inactive explosion child instead of smoke.
			part.tag = part.name.EndsWith ("LG") ? "Untagged" : "Airplane_" + part.name.Substring (8);
			Child (part.transform, part.name.EndsWith ("LG") ? "WFXMR_Explosion Small" : "WFXMR_SmokeGrenade Black", Vector3.zero, false);
		}

		//Gear legs and their wheels: 0 front, 1 rear right, 2 rear left
		GameObject[] gearParts = { control.airplaneFrontLG, control.airplaneRearRightLG, control.airplaneRearLeftLG };
		Transform[] legs = { control.frontLandingGear, control.rearRightLandingGear, control.rearLeftLandingGear };
		string[] wheelNames = { "Wheel_Front", "Wheel_Rear_Right", "Wheel_Rear_Left" };
		Vector3[] legPositions = { new Vector3 (0, 0, 4), new Vector3 (2, 0, -2), new Vector3 (-2, 0, -2) };
		control.wheels = new WheelCollider[3];
		control.wheelRotators = new WheelEffects[3];
		for (int i = 0; i < 3; i++)
		{
			// The front gear sits 4 ahead; the rear gear sits 2 behind and 2 to each side.
			gearParts[i].transform.localPosition = legPositions[i];
			legs[i].parent = gearParts[i].transform;
			// Reset after reparenting, since the parent setter kept the leg's old world position.
			legs[i].localPosition = Vector3.zero;
			// With the aircraft at y 1.5 and no offset or rotation in between, a wheel centre ends
			// up at y 0.5, and its bottom, 0.4 lower, sits 0.1 above the runway top.
			GameObject wheel = Child (legs[i], wheelNames[i], new Vector3 (0, -1, 0));
			wheel.tag = "Airplane_Wheels";
			control.wheels[i] = wheel.AddComponent<WheelCollider> ();
			control.wheels[i].radius = 0.4f;
			control.wheels[i].suspensionDistance = 0.2f;
			control.wheelRotators[i] = wheel.AddComponent<WheelEffects> ();
			control.wheelRotators[i].wheel = control.wheels[i];
			control.wheelRotators[i].brakeTorque = 1000;
		}

		// Cockpit starts as the only active view. Aircraft.Update moves to the next view in this
		// order, and Program's status reports the active one.
		control.ospreyAircraft.cameraViews = new GameObject[] { Child (aircraft.transform, "Cockpit", Vector3.zero), Child (aircraft.transform, "Chase", Vector3.zero, false), Child (aircraft.transform, "Tower", Vector3.zero, false) };
	}
}
