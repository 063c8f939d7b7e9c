/*
 * Runs xUnit checks on the aircraft game by loading the level, stepping simulated time with
 * Level.Run and driving the aircraft as a player would: device tilt through Input.acceleration,
 * HUD slider values, handler names sent with SendMessage, and hand-built collisions. Every test
 * starts with Load, which must come before the other helpers because it fills control and game
 * from the AircraftControl and GameManager singletons. Those singletons and the static flightData
 * list live across tests, which is why the assembly turns off parallel test runs. Assertions read
 * state straight off the aircraft, its engines and the HUD after a given span of time.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

//One test a job of the game, through the level as the start builds it, then the rules the jobs rest on
public class JobTests
{
	/// <summary>
	/// Refilled by every Load; after a scene reload the old references no longer match the
	/// singletons, which is why FirstLoadRestartsOnce fetches them again.
	/// </summary>
	AircraftControl control;
	GameManager game;

	//A fresh load with the player's preferences, the device held flat
	void Load (params string[] prefs)
	{
		// Defaults go in first and the test's own prefs second, so a test names only the prefs it
		// changes, such as PIDController=0.
		Level.Prefs ("PIDController=1", "ShadowsAndParticles=1", "RealisticTiltSpeed=0", "RealisticLG=0", "NoDamageMode=0");
		Level.Prefs (prefs);
		// Set before Level.Load so the very first steps already read this value; tests that tilt
		// change it between runs.
		Input.acceleration = new Vector3 (0, 0, -1);
		Level.Load ();
		// One short run lets the level's start code build the aircraft and HUD before the
		// singletons are read below.
		Level.Run (0.02f);
		control = AircraftControl.aircraftControl;
		game = GameManager.manager;
	}

	void Tap (string button)
	{
		// Calls the handler of that exact name on the aircraft object with a null argument.
		control.gameObject.SendMessage (button, null);
	}

	void Hit (GameObject part, string other, float speed)
	{
		// The impact speed lies wholly on y, so relativeVelocity.magnitude equals speed, and the
		// single contact pairs the aircraft's part with the named scene object.
		ContactPoint contact = new ContactPoint { thisCollider = part.collider, otherCollider = GameObject.Find (other).collider };
		control.gameObject.SendMessage ("OnCollisionEnter", new Collision { relativeVelocity = new Vector3 (0, speed, 0), contacts = new ContactPoint[] { contact } });
	}

	void Lift (float height)
	{
		// Teleports without touching velocity; the 0.1 s run lets physics and the ground checks
		// see the new height.
		control.thisTransform.position = new Vector3 (0, height, 0);
		Level.Run (0.1f);
	}

	float NacelleAngle ()
	{
		// Measures how far the left nacelle has swung, as the angle between the fuselage's up axis
		// and the nacelle's forward axis.
		return Vector3.Angle (control.thisTransform.up, control.leftEngineHolder.forward);
	}

	float Pitch ()
	{
		// DeltaAngle maps eulerAngles.x from 0..360 into -180..180, so 350 becomes -10; in Unity a
		// positive x rotation lowers the nose, so a negative result means nose up.
		return Mathf.DeltaAngle (0, control.thisTransform.eulerAngles.x);
	}

	// Tilt flying
	[Fact]
	public void TiltFlying ()
	{
		Load ();
		// Runs past calibration first; NoPitchBeforeCalibration shows tilt is ignored for at least
		// the first 0.2 s.
		Level.Run (0.6f);
		// 45° forward of flat (0.7071 on both y and z) is expected to give full pitch, and x of
		// 0.25 half roll.
		Input.acceleration = new Vector3 (0.25f, 0.7071f, -0.7071f);
		game.enginePower.slider.value = 0.6f;
		game.engineTilt.slider.value = 0.3f;
		Level.Run (0.02f);
		Assert.Equal (1, control.pitchInput, 3);
		Assert.Equal (0.5f, control.rollInput, 3);
		Assert.Equal (0.6f, control.engineThrust, 3);
		Assert.Equal (0.3f, control.enginesTilt, 3);
	}

	[Fact]
	public void NoPitchBeforeCalibration ()
	{
		Load ();
		Input.acceleration = new Vector3 (0, 0.7071f, -0.7071f);
		Level.Run (0.2f);
		Assert.Equal (0, control.pitchInput);
	}

	[Fact]
	public void ExternalThrustLimitWinsOverSlider ()
	{
		Load ();
		game.enginePower.slider.value = 0.9f;
		// A limit of 0.4 under the slider's 0.9 caps thrust, so the smaller value wins.
		control.UpdateEngineThrustExternalLimit (0, 0.4f);
		Level.Run (0.02f);
		Assert.Equal (0.4f, control.engineThrust, 3);
	}

	// Yaw buttons
	[Fact]
	public void YawButtonsRampInput ()
	{
		Load ();
		Tap ("YawLeftPressed");
		// Input ramps at 1 per second: 0.5 s gives -0.5, then 2 s toward +1 would reach 1.5 but
		// clamps at 1, and 1 s after release brings it back to 0.
		Level.Run (0.5f);
		Assert.Equal (-0.5f, control.yawInput, 2);
		Tap ("YawRightPressed");
		Level.Run (2);
		Assert.Equal (1, control.yawInput, 3);
		Tap ("YawReleased");
		Level.Run (1);
		Assert.Equal (0, control.yawInput, 3);
	}

	// Nacelle tilt
	[Fact]
	public void NacellesTurnTowardTilt ()
	{
		Load ();
		game.engineTilt.slider.value = 1;
		// 20° after 1 s at full slider is a rate of 20° per second, while the instant update below
		// jumps straight to the full 63°.
		Level.Run (1);
		Assert.Equal (20, NacelleAngle (), 0);
		control.UpdateNacellaTiltInstant (1);
		Assert.Equal (63, NacelleAngle (), 0);
	}

	[Fact]
	public void RealisticTiltSpeedIsQuarter ()
	{
		Load ("RealisticTiltSpeed=1");
		game.engineTilt.slider.value = 1;
		// A quarter of the normal 20° per second gives 5° after 1 s.
		Level.Run (1);
		Assert.Equal (5, NacelleAngle (), 0);
	}

	// Flaperons and rotor blur
	[Fact]
	public void FlaperonsFollowRollAndRotorsBlurWithRpm ()
	{
		Load ();
		Assert.False (control.leftCylinderPropeller.enabled);
		// x of 0.25 alone rolls without pitch; 0.165 is half of 0.33, so the flaperons split to
		// 24.75° and 14.85° around 19.8° at zero airspeed.
		Input.acceleration = new Vector3 (0.25f, 0, -1);
		Level.Run (1);
		float left, right;
		Vector3 axis;
		control.leftFlaperon.localRotation.ToAngleAxis (out left, out axis);
		control.rightFalperon.localRotation.ToAngleAxis (out right, out axis);
		Assert.Equal (30 * (0.66f + 0.165f), left, 0.01f);
		Assert.Equal (30 * (0.66f - 0.165f), right, 0.01f);
		Assert.True (control.leftCylinderPropeller.enabled && control.rightCylinderPropeller.enabled);
	}

	// Engines
	[Fact]
	public void EnginesLiftAndIgnitionSpoolsDown ()
	{
		Load ("PIDController=0");
		game.enginePower.slider.value = 1;
		Level.Run (4);
		// Without the PID controller, 4 s of full power should reach 400 RPM, climb above 10 and
		// leave the nose raised past 1°.
		Assert.Equal (400, control.leftEngine.GetRPM (), 0);
		Assert.True (control.thisTransform.position.y > 10);
		Assert.True (Pitch () < -1);
		// Ignition off spools the engines to 0 within 3 s, and on again brings them back to
		// Running at 400 RPM.
		Tap ("ToggleIgnitoin");
		Level.Run (3);
		Assert.Equal (0, control.rightEngine.GetRPM (), 0);
		Tap ("ToggleIgnitoin");
		Level.Run (3);
		Assert.Equal (Engine.EngineState.Running, control.leftEngine.CurrentEngineState);
		Assert.Equal (400, control.rightEngine.GetRPM (), 0);
	}

	// Flight physics
	[Fact]
	public void AirspeedSetsWheelStiffnessDragAndFlightMode ()
	{
		Load ();
		// 0.514444 m/s is one knot, so this is 30 kt; 900 below is 30 squared, giving drag 0.06 +
		// 0.00001 × 900 = 0.069.
		control.thisRigidbody.velocity = new Vector3 (0, 0, 30 * 0.514444f);
		Level.Run (0.02f);
		Assert.Equal (30, control.airSpeed, 2);
		Assert.Equal (2400, control.wheels[2].sidewaysFriction.stiffness, 0);
		Assert.Equal (0.00001f * 900 + 0.06f, control.thisRigidbody.drag, 4);
		// At 80 kt with a level stick the flaperons sit at 30 × 0.495 = 14.85°, against 19.8° at
		// rest.
		control.thisRigidbody.velocity = new Vector3 (0, 0, 80 * 0.514444f);
		Level.Run (0.02f);
		float angle;
		Vector3 axis;
		control.leftFlaperon.localRotation.ToAngleAxis (out angle, out axis);
		Assert.Equal (30 * (0.33f + 0.5f * 0.33f), angle, 0.01f);
	}

	[Fact]
	public void PidsLeanTowardStickTarget ()
	{
		Load ();
		Level.Run (0.6f);
		game.enginePower.slider.value = 1;
		Input.acceleration = new Vector3 (0, 0.7071f, -0.7071f);
		// With the PID, 5 s of full forward tilt should settle pitch between 15° and 25° instead
		// of turning on as in the next test.
		Level.Run (5);
		Assert.InRange (Pitch (), 15, 25);
	}

	[Fact]
	public void WithoutPidStickTurnsAtCappedRate ()
	{
		Load ("PIDController=0");
		Level.Run (0.6f);
		game.enginePower.slider.value = 1;
		Input.acceleration = new Vector3 (0, 0.7071f, -0.7071f);
		Level.Run (2.5f);
		// A 0.25 rad/s rate cap, then one 0.02 s step of Rigidbody.Step's angular drag at 0.5:
		// 0.25 × 0.99 = 0.2475.
		Assert.Equal (0.25f * (1 - 0.5f * 0.02f), control.thisRigidbody.angularVelocity.x, 0.001f);
		Assert.True (Pitch () > 25);
	}

	// Flight recorder and rewind
	[Fact]
	public void RecorderKeepsNewestAndRewindRestoresTwentiethNewest ()
	{
		Load ();
		game.enginePower.slider.value = 1;
		Level.Run (3);
		// Index 0 holds the newest snapshot, so it matches the current height to one decimal.
		Assert.Equal (control.thisTransform.position.y, AircraftControl.flightData[0].position.y, 1);
		int count = AircraftControl.flightData.Count;
		Vector3 twentieth = AircraftControl.flightData[19].position;
		// Rewind drops the 20 newest snapshots and moves the aircraft to the one at index 19.
		Tap ("RewindData");
		Assert.Equal (twentieth.y, control.thisTransform.position.y, 3);
		Assert.Equal (count - 20, AircraftControl.flightData.Count);
		// An interval of 0 records on every step, and 9 s of that should stop the list at its cap
		// of 400.
		control.dataRecordingInterval = 0;
		Level.Run (9);
		Assert.Equal (400, AircraftControl.flightData.Count);
	}

	[Fact]
	public void RewindDoesNothingWithTwentySnapshotsOrCrashed ()
	{
		Load ();
		// Load's 0.02 s plus 1.9 s yields 20 snapshots, one per 0.1 s; rewind needs more than 20,
		// so the count stays put.
		Level.Run (1.9f);
		Assert.Equal (20, AircraftControl.flightData.Count);
		Tap ("RewindData");
		Assert.Equal (20, AircraftControl.flightData.Count);
		Level.Run (1);
		// A 30 m/s tail strike crashes the aircraft, and rewind is then refused, keeping the 30
		// snapshots of the 2.9 s run.
		Hit (control.airplaneTail, "Terrain", 30);
		Tap ("RewindData");
		Assert.Equal (30, AircraftControl.flightData.Count);
	}

	// Landing gear
	[Fact]
	public void GearRetractsInTwoStagesInTheAir ()
	{
		Load ();
		Lift (500);
		Tap ("LandingGearToggle");
		Assert.True (control.yesSound.isPlaying);
		Assert.Equal ("OffRed", game.landingGearIcon.spriteName);
		// Retraction runs in two stages: the gear swings 90° in the first 2 s while the doors stay
		// at 0°, then by 4.1 s the doors reach 90° and the sound stops.
		Level.Run (2);
		Assert.Equal (90, control.frontLandingGear.localRotation.eulerAngles.x, 0);
		Assert.Equal (0, control.frontLandingDoor1.localRotation.eulerAngles.z, 0);
		Assert.True (control.landingGearSound.isPlaying);
		Level.Run (2.1f);
		Assert.Equal (90, control.frontLandingDoor1.localRotation.eulerAngles.z, 0);
		Assert.False (control.landingGearSound.isPlaying || control.landingGearDeployed);
		// Retracted gear takes drag below the 0.06 base seen in the airspeed test.
		Assert.True (control.thisRigidbody.drag < 0.06f);
		control.UpdateLandingGearInstant (0, 0, true);
		Assert.Equal (0, control.frontLandingGear.localRotation.eulerAngles.x, 0);
		Assert.Equal ("OnGreen", game.landingGearIcon.spriteName);
	}

	[Fact]
	public void GearRefusedOnTheGround ()
	{
		Load ();
		// On the ground the toggle is refused: the no sound plays and the icon stays OnGreen.
		Tap ("LandingGearToggle");
		Assert.True (control.noSound.isPlaying);
		Assert.False (control.yesSound.isPlaying);
		Assert.Equal ("OnGreen", game.landingGearIcon.spriteName);
	}

	// Brakes
	[Fact]
	public void BrakeToggleBrakesTheWheels ()
	{
		Load ();
		Tap ("BrakeToggle");
		Level.Run (0.02f);
		Assert.True (control.isBraking && control.yesSound.isPlaying);
		Assert.Equal ("OnGreen", game.brakesIcon.spriteName);
		// Braking shows as 1000 brake torque on the wheels and as 0 once released.
		Assert.Equal (1000, control.wheels[0].brakeTorque);
		Tap ("BrakeToggle");
		Level.Run (0.02f);
		Assert.Equal ("OffRed", game.brakesIcon.spriteName);
		Assert.Equal (0, control.wheels[0].brakeTorque);
	}

	// Rotor wash
	[Fact]
	public void RotorWashPlacesDustByDistance ()
	{
		Load ();
		game.enginePower.slider.value = 0.5f;
		Level.Run (0.02f);
		// At half power on the ground the dust is size 1 at 50 per second, with its emitter 0.25
		// above the origin.
		Assert.Equal (1, control.leftEngineEffect.dust.startSize, 3);
		Assert.Equal (50, control.rightEngineEffect.dust.emissionRate, 1);
		Assert.Equal (0.25f, control.leftEngineEffect.transform.position.y, 3);
		// At 15.5 m the dust grows to 2.5; destroying one engine stops only its own dust.
		control.thisTransform.position = new Vector3 (0, 15.5f, 0);
		Level.Run (0.02f);
		Assert.Equal (2.5f, control.leftEngineEffect.dust.startSize, 0.01f);
		control.leftEngine.DestoryEngine ();
		Level.Run (0.02f);
		Assert.Equal (0, control.leftEngineEffect.dust.emissionRate);
		Assert.Equal (50, control.rightEngineEffect.dust.emissionRate, 1);
	}

	[Fact]
	public void NoShadowsAndParticlesRemovesDust ()
	{
		Load ("ShadowsAndParticles=0");
		// The rotor wash effects are removed, not just hidden, so their fields read null.
		Assert.True (control.leftEngineEffect == null && control.rightEngineEffect == null);
		Assert.False (control.shadowsHolder.activeInHierarchy);
	}

	// Shadows
	[Fact]
	public void ShadowsFollowHeadingTiltAndRpm ()
	{
		Load ();
		// A 90° heading carries over to the main shadow's yaw; the other values are the shadow
		// shapes expected at half nacelle tilt after 2.5 s.
		control.thisTransform.rotation = Quaternion.Euler (0, 90, 0);
		game.engineTilt.slider.value = 0.5f;
		Level.Run (2.5f);
		Assert.Equal (90, control.mainShadowTransform.eulerAngles.y, 1);
		Assert.Equal (2.665f, control.leftNacellaProjector.aspectRatio, 2);
		Assert.Equal (7.75f, control.rightPropellerShadow.ShadowSize, 2);
		Assert.Equal (0.58f, control.leftPropellerShadow.AspectRatio, 2);
		Assert.Equal (200, control.leftPropellerShadow.Material.GetFloat ("_RotationSpeed"), 1);
	}

	// Crashes
	[Fact]
	public void PartBreaksOffAndLevelFails ()
	{
		Load ();
		// A 25 m/s hit gives the wing its own Rigidbody, lights its black smoke and fails the
		// level with a reason naming both parts.
		Hit (control.airplaneLeftWing, "Terrain", 25);
		Assert.NotNull (control.airplaneLeftWing.rigidbody);
		Assert.True (control.airplaneLeftWing.transform.FindChild ("WFXMR_SmokeGrenade Black").gameObject.activeSelf);
		Assert.True (control.crashed && game.levelFailScreen.activeSelf);
		Assert.False (control.flightDynamics.activeSelf || game.gameHUD.activeSelf);
		Assert.Equal ("Your Left Wing collided with Terrain.", game.levelFailLabel.text);
	}

	[Theory]
	[InlineData ("RealisticLG=0", "Wheel_Front", 12, false)]
	[InlineData ("RealisticLG=1", "Wheel_Front", 12, true)]
	[InlineData ("RealisticLG=1", "Wheel_Rear_Left", 12, false)]
	[InlineData ("RealisticLG=1", "Wheel_Rear_Right", 16, true)]
	public void GearLimitsByMode (string pref, string wheel, float speed, bool breaks)
	{
		// The cases bound the strength limits: without realistic gear the front survives 12, with
		// it the front breaks at 12 while the rear left survives 12 and the rear right breaks at
		// 16.
		Load (pref);
		Hit (GameObject.Find (wheel), "Runway", speed);
		Assert.Equal (breaks, control.crashed);
	}

	[Fact]
	public void OnlyFirstFailureSetsReason ()
	{
		Load ();
		// 60 m/s detaches the rear right gear and takes its wheel out of ground contact; the later
		// water strike leaves the first reason, double space included, unchanged.
		Hit (GameObject.Find ("Wheel_Rear_Right"), "Runway", 60);
		Assert.NotNull (control.airplaneRearRightLG.rigidbody);
		Assert.False (control.wheelRotators[1].inContactWithGround || control.wheels[1].enabled);
		Hit (control.airplaneFront, "Water", 30);
		Assert.Equal ("Your Rear Landing Gear on Right collapsed upon impact with  RunWay.", game.levelFailLabel.text);
	}

	[Fact]
	public void NoDamageModeIgnoresContacts ()
	{
		Load ("NoDamageMode=1");
		// Even 100 m/s strikes on the body and the gear are ignored.
		Hit (control.airplaneTail, "Terrain", 100);
		Hit (GameObject.Find ("Wheel_Front"), "Terrain", 100);
		Assert.False (control.crashed || game.levelFailScreen.activeSelf);
	}

	[Fact]
	public void OtherLayerLeavesReasonOpen ()
	{
		Load ();
		// Hangar is none of the level's named surfaces, so the reason stops after "with ".
		new GameObject ("Hangar").AddComponent<Collider> ();
		Hit (control.airplaneRightEngine, "Hangar", 30);
		Assert.Equal ("Your Right Engine collided with ", game.levelFailLabel.text);
	}

	// Propeller strike
	[Fact]
	public void PropellerStrikeDestroysEngine ()
	{
		Load ();
		// The trigger fires on the left propeller's own collider, so only the left engine is
		// destroyed.
		control.leftPropellerCollider.gameObject.SendMessage ("OnTriggerEnter", GameObject.Find ("Runway").collider);
		Assert.True (control.leftEngine.destroyed);
		Assert.False (control.rightEngine.destroyed);
		Assert.Equal ("Your Left Engine's Propeller collided with RunWay.", game.levelFailLabel.text);
	}

	// Camera views
	[Fact]
	public void CameraButtonSwitchesView ()
	{
		Load ();
		Tap ("CameraButtonClicked");
		Level.Run (0.02f);
		Assert.False (control.ospreyAircraft.cameraViews[0].activeSelf);
		Assert.True (control.ospreyAircraft.cameraViews[1].activeSelf);
	}

	// Automatic restart
	[Fact]
	public void FirstLoadRestartsOnce ()
	{
		// Must exist before Load so the first load sees doTheRestart.
		new GameObject ("PluginManager").AddComponent<PluginManager> ().doTheRestart = true;
		Load ();
		Assert.True (game.loadingScreen.activeSelf);
		Assert.False (game.gameHUD.activeSelf || game.tutorialScreen.activeSelf);
		// 1.1 s is enough for the reload, which brings a new GameManager; the further 1.5 s shows
		// there is no second restart, as the aircraft stays the same instance.
		Level.Run (1.1f);
		Assert.NotSame (game, GameManager.manager);
		Assert.False (GameManager.manager.loadingScreen.activeSelf);
		AircraftControl reloaded = AircraftControl.aircraftControl;
		Level.Run (1.5f);
		Assert.Same (reloaded, AircraftControl.aircraftControl);
		Assert.Equal ("Flight", Application.loadedLevelName);
	}

	// Checkpoints
	[Fact]
	public void LastCheckpointCompletesLevel ()
	{
		Load ();
		Collider aircraft = control.collider;
		// Only the aircraft's collider counts, so terrain leaves the checkpoint active.
		game.checkpoints[0].gameObject.SendMessage ("OnTriggerEnter", GameObject.Find ("Terrain").collider);
		Assert.True (game.checkpoints[0].gameObject.activeSelf);
		game.checkpoints[0].gameObject.SendMessage ("OnTriggerEnter", aircraft);
		// Checkpoint 0 hides on entry but completes nothing; checkpoint 1 is the last and shows
		// the completion screen.
		Assert.False (game.checkpoints[0].gameObject.activeSelf || game.levelCompleteScreen.activeSelf);
		game.checkpoints[1].gameObject.SendMessage ("OnTriggerEnter", aircraft);
		Assert.True (game.levelCompleteScreen.activeSelf);
		Assert.False (game.gameHUD.activeSelf);
	}

	// Collision sound
	[Fact]
	public void ContactPlaysCollisionSound ()
	{
		Load ();
		// A 3 m/s touch plays the collision sound without crashing.
		Hit (control.airplaneFront, "Runway", 3);
		Assert.True (control.audio.isPlaying);
		Assert.False (control.crashed);
	}

	// Rotation helpers
	[Fact]
	public void RotationHelpers ()
	{
		Quaternion a = Quaternion.Euler (10, 20, 30), b = Quaternion.Euler (-40, 5, 60);
		// FromToRotation gives the relative rotation r with a * r = b, checked below by matching
		// both the forward and the up axes.
		Quaternion c = a * AircraftControl.FromToRotation (a, b);
		Assert.Equal (0, Vector3.Angle (b * Vector3.forward, c * Vector3.forward), 2);
		Assert.Equal (0, Vector3.Angle (b * Vector3.up, c * Vector3.up), 2);
		// Both calls expect 5, the distance of (3,4,10) from the z axis, √(3² + 4²), whether the
		// first vector is 7 or 0.1 long.
		Assert.Equal (5, AircraftControl.DistanceToCG (new Vector3 (0, 0, 7), Vector3.zero, new Vector3 (3, 4, 10)), 4);
		Assert.Equal (5, AircraftControl.DistanceToCG (new Vector3 (0, 0, 0.1f), Vector3.zero, new Vector3 (3, 4, 10)), 4);
	}
}
