/*
 * Runs player control for an aircraft with tilting engine nacelles, including its physics, part
 * animation and crash handling. Update reads touch or keyboard input into the shared input fields
 * and eases nacelle tilt, flaperons, landing gear and doors toward their targets. It also records
 * a rolling history of flight state and places rotor particles and shadows. FixedUpdate turns
 * those inputs into rigidbody torques, drag and velocity changes, blending a hover-style
 * controller and an airplane-style one by horizontal speed, then caps angular velocity. Collision
 * callbacks detach broken parts, set the crashed flag that freezes input and animation, and pass a
 * built message to GameManager; RewindData restores state from the history.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

//Keeps control of the Osprey at the plane level
public class AircraftControl : MonoBehaviour
{
	/// <summary>
	/// Disabled on the first crash, and CameraButtonClicked sets its camera flag.
	/// </summary>
	public Aircraft ospreyAircraft;

	//Engines
	public Transform leftEngineHolder;
	public Transform rightEngineHolder;
	public Transform leftEngineLocalCG;
	public Transform rightEngineLocalCG;
	public Engine leftEngine;
	public Engine rightEngine;
	public RotorWindEffect leftEngineEffect;
	public RotorWindEffect rightEngineEffect;

	//Wheels
	public WheelCollider[] wheels;
	/// <summary>
	/// Indexed by position in the crash code: entry 0 is crashed with the front gear, 1 with the
	/// rear right and 2 with the rear left. Every entry's ground contact feeds groundedWheelCount.
	/// </summary>
	public WheelEffects[] wheelRotators;

	//Inputs
	[HideInInspector]
	public float engineThrust;
	/// <summary>
	/// Target nacelle tilt in 0..1. tiltFactor eases toward it, and a value of 1 rotates both
	/// engine holders by 90 degrees.
	/// </summary>
	[HideInInspector]
	public float enginesTilt;
	[HideInInspector]
	public float yawInput;
	[HideInInspector]
	public float pitchInput;
	[HideInInspector]
	public float rollInput;
	[HideInInspector]
	public bool isBraking;
	[HideInInspector]
	public bool ignitionSwitch;
	/// <summary>
	/// Goes true once deploying finishes and false once retracting finishes; landingGearDeploying
	/// holds the commanded direction.
	/// </summary>
	[HideInInspector]
	public bool landingGearDeployed;

	//States information
	[HideInInspector]
	public float horizontalAirSpeed;
	[HideInInspector]
	public Rigidbody thisRigidbody;
	[HideInInspector]
	public Transform thisTransform;
	[HideInInspector]
	public float airSpeed;
	/// <summary>
	/// Set by DisableFlightSystems and never cleared in this class. It zeroes inputs in Update and
	/// skips all of FixedUpdate's flight physics.
	/// </summary>
	[HideInInspector]
	public bool crashed;

	//UI Interface
	[HideInInspector]
	public EnginesTilt engineTilt;
	[HideInInspector]
	public EnginePower enginePower;
	[HideInInspector]
	public FlightStick flightStick;
	/// <summary>
	/// Bounds applied to engineThrust at the end of input handling each frame. They default to 0
	/// and 1 and change through UpdateEngineThrustExternalLimit.
	/// </summary>
	private float engineThrustMinLimit;

	private float engineThrustMaxLimit;

	/// <summary>
	/// Starts true in Awake, so the first ToggleIgnitoin call turns both engines off.
	/// </summary>
	private bool engineStateOn;
	
	//Physics Data
	public float heliYawMultiplier;
	public float heliMaxAttackAngle;
	public float maxCyclicTorque;
	public float dragCoefficientFactor;
	/// <summary>
	/// Roll and pitch each use two PIDs, one fed the angle error and one fed the matching angular
	/// velocity component. The two outputs are summed before clamping.
	/// </summary>
	public PID rightAngleController;
    public PID rightAngularVelocityController;
    public PID forwardAngleController;
	public PID forwardAngularVelocityController;
	/// <summary>
	/// Seconds between flight-history snapshots. Since 400 are kept, the history spans roughly 400
	/// times this value.
	/// </summary>
	public float dataRecordingInterval;
	private float lastFlightDataRecordedTime;

	//Collisions
	public Collider leftPropellerCollider;
	public Collider rightPropellerCollider;
	/// <summary>
	/// Start sets bits 9 and 11. DisableFlightSystems names those layers Terrain and RunWay in
	/// crash messages.
	/// </summary>
	private LayerMask terrainLayer;

	//Landing Gear
	public Transform frontLandingGear;
	public Transform rearLeftLandingGear;
	public Transform rearRightLandingGear;
	public Transform frontLandingDoor1;
	public Transform frontLandingDoor2;
	public Transform rearLeftLandingDoor;
	public Transform rearRightLandingDoor;
	public AudioSource landingGearSound;

	public AudioSource noSound;
	public AudioSource yesSound;

	//Flaperons
	public Transform leftFlaperon;
	public Transform rightFalperon;

	//Textures & Materials
	public Renderer leftCylinderPropeller;
	public Renderer rightCylinderPropeller;

	//GameObjects
	public GameObject airplaneFront;
	public GameObject airplaneLeftWing;
	public GameObject airplaneLeftEngine;
	public GameObject airplaneRightWing;
	public GameObject airplaneRightEngine;
	public GameObject airplaneTail;
	public GameObject airplaneFrontLG;
	public GameObject airplaneRearLeftLG;
	public GameObject airplaneRearRightLG;
	public GameObject flightDynamics;

	//Shadows
	public GameObject shadowsHolder;
	public Transform mainShadowTransform;
	public Projector mainShadowProjector;
	public Transform leftNacellaShadowHolder;
	public Projector leftNacellaProjector;
	public Transform rightNacellaShadowHolder;
	public Projector rightNacelaProjector;
	public Transform leftPropellerShadowHolder;
	public Transform rightPropellerShadowHolder;
	public SwiftShadow leftPropellerShadow;
	public SwiftShadow rightPropellerShadow;

	public Renderer[] bodyRenderers;

	//Referrences to other Scripts	
	public static AircraftControl aircraftControl;

	//List of flight data for recording and re winding to avoid crashes
	public static List<FlightData> flightData;
	/// <summary>
	/// One history snapshot: the rigidbody pose and motion plus the control and gear-animation
	/// values that RewindData restores.
	/// </summary>
	public struct FlightData
	{
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float engineThrust;
		public float engineTilt;
		public bool isBraking;
		public float landingGearFactor;
		public float landingDoorsFactor;
		public bool landingGearDeploying;
	}
	
	//Flag
	private bool landingGearDeploying;
	private float landingDoorsFactor;
	/// <summary>
	/// A value of 0 means gear fully down and 1 fully retracted, since Awake starts deployed at 0.
	/// landingDoorsFactor uses the same range, and each moves 0.5 per second.
	/// </summary>
	private float landingGearFactor;
	private Quaternion leftEngineStartRot;
	private Quaternion rightEngineStartRot;
	private Quaternion frontLandingGearStartRot;
	private Quaternion rearLeftLandingGearStartRot;
	private Quaternion rearRightLandingGearStartRot;
	private Quaternion frontLandingDoor1StartRot;
	private Quaternion frontLandingDoor2StartRot;
	private Quaternion rearLeftLandingDoorStartRot;
	private Quaternion rearRightLandingDoorStartRot;

	private float leftFlaperonFactor;
	private float rightFlaperonFactor;
	private Vector3 leftFlaperonAxis;
	private Vector3 rightFlaperonAxis;
	private float leftFlaperonAngle;
	private float rightFlaperonAngle;

	/// <summary>
	/// Shared loop counter reused by Update and FixedUpdate; OnCollisionEnter declares its own
	/// local instead.
	/// </summary>
	private int i;
	/// <summary>
	/// Count of wheels whose WheelEffects report ground contact, refreshed at the start of each
	/// Update. Zero counts as airborne for the tilt cap, cyclic authority and gear toggling.
	/// </summary>
	private int groundedWheelCount;
	private Transform debryHolder;

	//References
	private UISprite landingGearIcon;
	private UISprite brakesIcon;
	/// <summary>
	/// Set by the yaw buttons; on touch devices yawInput slides toward it at one unit per second.
	/// </summary>
	private float yawInputTarget;
	/// <summary>
	/// heliModeFactor is 1 below 40 horizontal speed and fades to 0 at 80. flightModeFactor is 0
	/// below 60 and reaches 1 at 100. Both are reset and recomputed every FixedUpdate.
	/// </summary>
	private float heliModeFactor;
	private float flightModeFactor;

	/// <summary>
	/// Cleared in Start when the PIDController preference is 0. Hover control then uses raw input
	/// torques, and the touch roll-error term is skipped.
	/// </summary>
	private bool pidController = true;
	private string crashReason = "Crashed";
	private bool realisticLandingGear;
	private bool noDamageMode;
	private bool firstExplosion;
	private bool landingGearCrashed;

	/// <summary>
	/// Stores the static instance and the authored local rotations of nacelles, gear legs and
	/// doors. Every later animation composes an Euler offset with these start poses instead of
	/// accumulating rotation.
	/// </summary>
	void Awake ()
	{
		aircraftControl = this;

		thisRigidbody = rigidbody;
		thisTransform = transform;

		leftEngineStartRot = leftEngineHolder.localRotation;
		rightEngineStartRot = rightEngineHolder.localRotation;

		frontLandingGearStartRot = frontLandingGear.localRotation;
		rearLeftLandingGearStartRot = rearLeftLandingGear.localRotation;
		rearRightLandingGearStartRot = rearRightLandingGear.localRotation;

		frontLandingDoor1StartRot = frontLandingDoor1.localRotation;
		frontLandingDoor2StartRot = frontLandingDoor2.localRotation;
		rearLeftLandingDoorStartRot = rearLeftLandingDoor.localRotation;
		rearRightLandingDoorStartRot = rearRightLandingDoor.localRotation;

		leftPropHolderStartPos = leftPropellerShadowHolder.localPosition;
		rightPropHolderStartPos = rightPropellerShadowHolder.localPosition;

		// The gear starts down, with both factors at 0 and the command already set to deploying,
		// so Update's gear block has nothing to move.
		landingGearDeployed = true;
		landingGearDeploying = true;

		landingDoorsFactor = 0;
		landingGearFactor = 0;

		engineThrustMinLimit = 0;
		engineThrustMaxLimit = 1f;
		ignitionSwitch = false;
		engineStateOn = true;
		
		// Update reads these UI controls every frame on touch devices and writes into them on
		// keyboard input.
		enginePower = GameManager.manager.enginePower;
		engineTilt = GameManager.manager.engineTilt;
		flightStick = GameManager.manager.flightStick;
	}

	private float engineThrustInputFactor;
	private float engineTiltInputFactor;
	
	void Start ()
	{
		// Detached parts are reparented under this object. Comparing a part's parent with it is
		// how the collision code tells whether that part has already broken off.
		debryHolder = new GameObject("Debry").transform;

		landingGearIcon = GameManager.manager.landingGearIcon;
		brakesIcon = GameManager.manager.brakesIcon;

		// Set true here, so Update takes the touch input branch.
		isTouchDevice = true;

		leftFlaperonFactor = 0.5f;
		rightFlaperonFactor = 0.5f;

		// Each authored flaperon rotation is split into angle and axis, so Update can scale the
		// angle by a 0..1 factor around the same axis.
		leftFlaperon.localRotation.ToAngleAxis (out leftFlaperonAngle, out leftFlaperonAxis);
		rightFalperon.localRotation.ToAngleAxis (out rightFlaperonAngle, out rightFlaperonAxis);

		UpdateLandingGearToggle();
		UpdateBrakeToggle();
		
		isCalibrated = false;
		thisGyro = Input.gyro;
		thisGyro.enabled = true;

		// The history list is static, so it survives scene loads; clearing it here drops snapshots
		// from the previous run.
		if (flightData == null)
		{
			flightData = new List<FlightData>();
		}
		else
		{
			flightData.Clear();
		}

		terrainLayer = 1 << 9 | 1 << 11;

		// Quarters the tilt rate. With the default 20 the nacelles cross the full 0..1 range in
		// 4.5 seconds, and with this preference in 18 seconds.
		if (PlayerPrefs.GetInt ("RealisticTiltSpeed") == 1)
		{
			tiltingSpeed = tiltingSpeed/4f;
		}

		if (PlayerPrefs.GetInt ("PIDController") == 0)
		{
			pidController = false;
		}

		realisticLandingGear = PlayerPrefs.GetInt ("RealisticLG") == 1 ? true : false;
		noDamageMode = PlayerPrefs.GetInt ("NoDamageMode") == 1 ? true : false;
		crashed = false;
		firstExplosion = false;
		landingGearCrashed = false;

		// Without shadows and particles, the rotor effects are destroyed, which is why Update
		// checks them for null. The shadow holder is also deactivated, which skips Update's shadow
		// block.
		if (PlayerPrefs.GetInt ("ShadowsAndParticles") == 0)
		{
			Destroy (leftEngineEffect.gameObject);
			Destroy (rightEngineEffect.gameObject);
			NGUITools.SetActive(shadowsHolder, false);
		}

		gotFirstValue = false;

		//To re-initialize if we is the first load and there is an automatic restart
		if (PluginManager.manager && PluginManager.manager.doTheRestart)
		{
			// The flag is cleared first so the reloaded scene does not restart again. timeScale is
			// reset because Invoke waits in scaled time and would not fire while paused.
			PluginManager.manager.doTheRestart = false;
			Invoke ("AutomaticRestart", 1);
			NGUITools.SetActive(GameManager.manager.loadingScreen, true);
			NGUITools.SetActive(GameManager.manager.gameHUD, false);
			NGUITools.SetActive(GameManager.manager.tutorialScreen, false);
			Time.timeScale = 1;
		}
	}
	
	void AutomaticRestart()
	{
		Application.LoadLevel (Application.loadedLevelName);
	}
	
	/// <summary>
	/// Returns r such that a * r equals b, which is the rotation from a to b expressed in a's local
	/// frame.
	/// </summary>
	public static Quaternion FromToRotation( Quaternion a, Quaternion b)
	{
	    return  Quaternion.Inverse(a) * b;
	}

	/// <summary>
	/// isTouchDevice selects the input branch in Update and enables the touch roll correction in
	/// FixedUpdate.
	/// </summary>
	bool isTouchDevice;
	bool isCalibrated;

	Quaternion calibrationRotation;
	ScreenOrientation calibratedOrinetation;
	Vector3 calibrationAcceleration;
	/// <summary>
	/// Makes Update start the Calibration coroutine once, a quarter second into the level and only
	/// while time runs at more than half speed.
	/// </summary>
	private bool calibrateAfterLoad = true;
	public float strength = 1;
	public float movementStrength = 10;

	Gyroscope thisGyro;

	#region Sensor Confusion
	/// <summary>
	/// Stays false until Calibration has stored its reference acceleration; until then, touch pitch
	/// input is zero.
	/// </summary>
	bool gotFirstValue;
	
	Quaternion initialSensorValue;
	Quaternion differenceRotation;
    Vector3 differenceEuler;
	#endregion

	/// <summary>
	/// Samples the accelerometer as the neutral pitch reference, then waits 0.25 seconds of scaled
	/// time before enabling touch pitch. The device orientation at the sample is treated as level.
	/// </summary>
	IEnumerator Calibration ()
	{
		calibrationAcceleration = Input.acceleration;
		yield return new WaitForSeconds (0.25f);
		gotFirstValue = true;
	}

	/// <summary>
	/// Records screen orientation, raw acceleration and a look rotation toward the acceleration
	/// vector, then marks calibration done. The pitch code in Update reads only
	/// calibrationAcceleration.
	/// </summary>
	void Calibrate()
	{
		calibratedOrinetation = Screen.orientation;
		calibrationAcceleration = Input.acceleration;
		calibrationRotation = Quaternion.LookRotation(Input.acceleration);
		isCalibrated = true;
	}
	
	float tiltFactor;
	float tiltingSpeed = 20;

	Vector3 leftPropHolderStartPos;
	Vector3 rightPropHolderStartPos;
	
	/// <summary>
	/// Rounds to whole degrees and wraps into -180..180. For 725.4, the rounded 725 reduces to 5,
	/// and 270 gives -90. C# % keeps the sign, so -725 becomes -5.
	/// </summary>
	int TreatEulerAngle(float floatAngle)
	{
		int intAngle = Mathf.RoundToInt(floatAngle);
		if (Mathf.Abs (intAngle) > 360) {
			intAngle %= 360;
		}
		if (intAngle > 180) {
			intAngle -= 360;
		} else if (intAngle < -180) {
			intAngle += 360;
		}
		return intAngle;
	}

	/// <summary>
	/// Float version of the same wrap, keeping fractions: 370.5 becomes 10.5, 190 becomes -170 and
	/// -400 becomes -40. The first step bounds the magnitude at 360, so the loop runs at most once.
	/// </summary>
	float TreatEulerAngle2(float floatAngle)
	{
		float fangle = floatAngle;
		
		if (Mathf.Abs (fangle) > 360) {
            fangle = Mathf.Sign(fangle) * (Mathf.Abs(fangle) % 360);
		}
		
		while (fangle > 180 || fangle < -180) {
			if (fangle > 180) {
				fangle -= 360;
			} else if (fangle < -180) {
				fangle += 360;
			}
		}
		
		return fangle;
	}
	
	void Update ()
	{
        if (calibrateAfterLoad && Time.timeSinceLevelLoad > 0.25f && Time.timeScale > 0.5f)
        {
            calibrateAfterLoad = false;
            StartCoroutine(Calibration());
        }
		
		// Counted before input handling because the keyboard tilt cap below depends on it.
		groundedWheelCount = 0;
		for (i = 0; i < wheelRotators.Length; i++)
		{
			groundedWheelCount += wheelRotators[i].inContactWithGround ? 1 : 0;
		}
		// After a crash, all inputs are forced to zero every frame, so the later nacelle, flaperon
		// and gear blocks see no commands.
		if (crashed)
		{
			engineThrust = 0;
			enginesTilt = 0;
			yawInput = 0;
			pitchInput = 0;
			rollInput = 0;
		}
		else
		{
			if (isTouchDevice)
			{
                #region Input for Phones & Tablets
                float angle = 0;

                if (gotFirstValue)
                {
                    // Both vectors are projected onto the plane normal to the x axis, so only tilt
                    // about that axis contributes to the angle.
                    Vector3 currentGravity = Vector3.ProjectOnPlane(Input.acceleration, Vector3.right);
                    Vector3 calibratedGravity = Vector3.ProjectOnPlane(calibrationAcceleration, Vector3.right);


                    angle = Vector3.Angle(calibratedGravity, currentGravity);

                    // Vector3.Angle is unsigned, so the sign comes from whether the cross product
                    // points along +x or -x.
                    if (Vector3.Dot(Vector3.Cross(calibratedGravity, currentGravity), Vector3.right) < 0)
                    {
                        angle = -angle;
                    }
                }

                // A sideways acceleration reading of 0.5 already gives full roll. Pitch is full at
                // 45 degrees from the calibrated tilt, so 22.5 degrees gives 0.5.
                rollInput = Input.acceleration.x * 2;
                pitchInput = TreatEulerAngle2(angle) / 45;
					
				rollInput = Mathf.Clamp (rollInput, -1, 1);
				pitchInput = Mathf.Clamp (pitchInput, -1, 1);
				
				// On touch devices the UI sliders are the source of tilt and thrust; the keyboard
				// branch instead writes its values back into them.
				enginesTilt = engineTilt.GetValue ();
				engineThrust = enginePower.GetValue ();
									
				yawInput = Mathf.MoveTowards(yawInput, yawInputTarget, Time.deltaTime * 1f);
                #endregion
			}
			else
			{
                #region Input for PCs
			
				// Key-down sets a held direction and the release of either key clears it, so
				// thrust ramps at one unit per second while a key is held. Starting from 0.3,
				// thrust reaches the 1.0 cap after 0.7 seconds.
				if (Input.GetKeyDown (KeyCode.Space))
				{
					engineThrustInputFactor = 1;
				}
				else if (Input.GetKeyDown (KeyCode.LeftControl))
				{
					engineThrustInputFactor = -1;
				}
				else if (Input.GetKeyUp (KeyCode.LeftControl) || Input.GetKeyUp (KeyCode.Space))
				{
					engineThrustInputFactor = 0;
				}
	
				engineThrust = Mathf.Clamp01(engineThrust + engineThrustInputFactor * Time.deltaTime);
				
				if (Input.GetKeyDown (KeyCode.UpArrow))
				{
					engineTiltInputFactor = 1;
				}
				else if (Input.GetKeyDown (KeyCode.DownArrow))
				{
					engineTiltInputFactor = -1;
				}
				else if (Input.GetKeyUp (KeyCode.DownArrow) || Input.GetKeyUp (KeyCode.UpArrow))
				{
					engineTiltInputFactor = 0;
				}
			
				enginesTilt = Mathf.Clamp01 (enginesTilt + engineTiltInputFactor * Time.deltaTime);

				// With any wheel on the ground, tilt is capped at 0.7, which is 63 degrees of
				// nacelle rotation.
				enginesTilt = Mathf.Clamp (enginesTilt, 0, groundedWheelCount == 0 ? 1 : 0.7f);
				
					
				yawInput = Input.GetAxis ("Yaw");
	            pitchInput = Input.GetAxis("Pitch");
	            rollInput = Input.GetAxis("Roll");
	
	            if (Input.GetKeyUp(KeyCode.B))
	                BrakeToggle();
	
	
	            if (Input.GetKeyUp(KeyCode.V))
	                LandingGearToggle();

				//UI Control
				flightStick.SetValue (rollInput, pitchInput);
				enginePower.SetValueInstant (engineThrust);
				engineTilt.SetValueInstant (enginesTilt);
                #endregion
			}

			// Applies the external thrust limits after either input source. With limits of
			// 0.2..0.6, a slider value of 0.9 is pinned to 0.6.
			engineThrust = Mathf.Clamp(engineThrust, engineThrustMinLimit, engineThrustMaxLimit);
		}
		
		//Nacella Rotation
		tiltFactor = Mathf.MoveTowards (tiltFactor, enginesTilt, Time.deltaTime * (tiltingSpeed/90));
		if (!crashed)
		{
			leftEngineHolder.localRotation = Quaternion.Euler (tiltFactor * 90, 0, 0) * leftEngineStartRot;
			rightEngineHolder.localRotation = Quaternion.Euler (tiltFactor * 90, 0, 0) * rightEngineStartRot;
		}
		
		//Flaperons		
		float baseFlapAngle = 0.33f + (1 - flightModeFactor) * 0.33f;
		leftFlaperonFactor = baseFlapAngle + 0.33f * rollInput;
		rightFlaperonFactor = baseFlapAngle - 0.33f * rollInput;
		
		if (!crashed)
		{
			leftFlaperon.localRotation = Quaternion.AngleAxis (leftFlaperonAngle * leftFlaperonFactor, leftFlaperonAxis);
			rightFalperon.localRotation = Quaternion.AngleAxis (rightFlaperonAngle * rightFlaperonFactor, rightFlaperonAxis);
		}		
		
		// The cylinder propeller renderers are hidden once RPM is at most a tenth of the
		// max-minus-idle span. With MaxRPM 1000 and IdleRPM 200, anything up to 80 RPM hides them.
		float rpmFactor = leftEngine.GetRPM () / (leftEngine.MaxRPM - leftEngine.IdleRPM);
		
		leftCylinderPropeller.enabled = rpmFactor <= 0.1f ? false : true;
		rightCylinderPropeller.enabled = rpmFactor <= 0.1f ? false : true;
		
		// Snapshots are inserted at index 0, so index n is n snapshots old, and the list is
		// trimmed to 400 entries.
		if (Time.time > lastFlightDataRecordedTime + dataRecordingInterval)
		{
			lastFlightDataRecordedTime = Time.time;

			FlightData newFlightData = new FlightData ();
			newFlightData.position = thisTransform.position;
			newFlightData.rotation = thisTransform.rotation;
			newFlightData.velocity = thisRigidbody.velocity;
			newFlightData.angularVelocity = thisRigidbody.angularVelocity;
			newFlightData.engineThrust = engineThrust;
			newFlightData.engineTilt = tiltFactor;
			newFlightData.isBraking = isBraking;
			newFlightData.landingDoorsFactor = landingDoorsFactor;
			newFlightData.landingGearFactor = landingGearFactor;
			newFlightData.landingGearDeploying = landingGearDeploying;			
			
			flightData.Insert(0, newFlightData);

			if (flightData.Count > 400)
			{
				flightData.RemoveAt(400);
			}
		}

		//Particles
		if (leftEngineEffect != null && rightEngineEffect != null)
		{
			RaycastHit engineHit;
			// The ray runs back along each nacelle's forward axis for up to 30 units and hits only
			// the terrain layers. A destroyed engine gets no effect.
			if (Physics.Raycast (leftEngineHolder.position, -leftEngineHolder.forward, out engineHit, 30, terrainLayer.value) && !leftEngine.destroyed)
			{
				float pointDistance = engineHit.distance;
				float sizeMultiplier = 1;
				// Size grows linearly past 5 units: 1 at 5, 2.5 at 17.5 and 4 at the 30 unit
				// limit.
				if (pointDistance > 5)
				{
					sizeMultiplier = 1 + 3 * ((pointDistance - 5)/(25));
				}

				leftEngineEffect.UpdateParticleSystem(engineHit.point + engineHit.normal * 0.25f, leftEngineHolder.forward, sizeMultiplier, engineThrust);
			}
			else
			{
				// With no hit, the effect is fed zero thrust.
				leftEngineEffect.UpdateParticleSystem(Vector3.zero, Vector3.one, 4, 0);
			}
			if (Physics.Raycast (rightEngineHolder.position, -rightEngineHolder.forward, out engineHit, 30, terrainLayer.value) && !rightEngine.destroyed)
			{
				float pointDistance = engineHit.distance;
				float sizeMultiplier = 1;
				if (pointDistance > 5)
				{
					sizeMultiplier = 1 + 3 * ((pointDistance - 5)/(25));
				}

				rightEngineEffect.UpdateParticleSystem(engineHit.point + engineHit.normal * 0.25f, rightEngineHolder.forward, sizeMultiplier, engineThrust);
			}
			else
			{
				rightEngineEffect.UpdateParticleSystem(Vector3.zero, Vector3.one, 4, 0);
			}
		}
		
		if (!landingGearCrashed && !crashed)
		{		
			// The gear moves in two stages at 0.5 per second, 2 seconds each. Deploying moves the
			// doors to 0 before the gear; retracting moves the gear to 1 before the doors. The
			// sound plays only while a stage is moving.
			float landingGearFactorToAdd = 0.5f;
			
			if (landingGearDeploying)
			{
				if (landingDoorsFactor != 0)
				{
					landingDoorsFactor -= Time.deltaTime * landingGearFactorToAdd;
					landingDoorsFactor = Mathf.Clamp01 (landingDoorsFactor);

					ToggleSound (landingGearSound, true);
				}
				else if (landingGearFactor != 0)
				{
					landingGearFactor -= Time.deltaTime * landingGearFactorToAdd;
					landingGearFactor = Mathf.Clamp01 (landingGearFactor);

					ToggleSound (landingGearSound, true);
				}
				else
				{
					landingGearDeployed = true;
					ToggleSound (landingGearSound, false);
				}
			}
			else
			{
				if (landingGearFactor != 1)
				{
					landingGearFactor += Time.deltaTime * landingGearFactorToAdd;
					landingGearFactor = Mathf.Clamp01 (landingGearFactor);

					ToggleSound (landingGearSound, true);
				}
				else if (landingDoorsFactor != 1)
				{
					landingDoorsFactor += Time.deltaTime * landingGearFactorToAdd;
					landingDoorsFactor = Mathf.Clamp01 (landingDoorsFactor);

					ToggleSound (landingGearSound, true);
				}
				else
				{
					landingGearDeployed = false;
                    ToggleSound(landingGearSound, false);
				}
			}
			
			// Gear legs rotate up to 90 degrees about x. The front doors turn 90 degrees about z
			// in opposite directions and the rear doors 110, all from their Awake poses.
			frontLandingGear.localRotation = Quaternion.Euler (90 * landingGearFactor, 0, 0) * frontLandingGearStartRot;
			rearLeftLandingGear.localRotation = Quaternion.Euler (90 * landingGearFactor, 0, 0) * rearLeftLandingGearStartRot;
			rearRightLandingGear.localRotation = Quaternion.Euler (90 * landingGearFactor, 0, 0) * rearRightLandingGearStartRot;
			frontLandingDoor1.localRotation = Quaternion.Euler (0, 0, 90 * landingDoorsFactor) * frontLandingDoor1StartRot;
			frontLandingDoor2.localRotation = Quaternion.Euler (0, 0, -90 * landingDoorsFactor) * frontLandingDoor2StartRot;
			rearLeftLandingDoor.localRotation = Quaternion.Euler (0, 0, 110 * landingDoorsFactor) * rearLeftLandingDoorStartRot;
			rearRightLandingDoor.localRotation = Quaternion.Euler (0, 0, -110 * landingDoorsFactor) * rearRightLandingDoorStartRot;
		}
		
		//Calculates shadows
		if (shadowsHolder.activeInHierarchy)
		{
			// The main shadow follows yaw only. The two angle factors measure how far the
			// aircraft's right and forward axes lean away from the level ones.
			mainShadowTransform.rotation = Quaternion.Euler (0, thisTransform.eulerAngles.y, 0);
			
			float xAngleFactor = 1 - Vector3.Angle (mainShadowTransform.rotation * Vector3.right, thisTransform.right)/180;
			float zAngleFactor = 1 - Vector3.Angle (mainShadowTransform.rotation * Vector3.forward, thisTransform.forward)/180;
			
			// Level flight gives both factors 1, so aspect 1.0 and size 10. A 90 degree bank
			// halves the x factor and gives aspect 0.625.
			mainShadowProjector.aspectRatio = 0.25f + 0.75f * xAngleFactor + 0.75f * (1 - zAngleFactor);
			mainShadowProjector.orthographicSize = 7f + 3 * zAngleFactor;
			
			leftNacellaProjector.aspectRatio = Mathf.Lerp (1.33f, 4f, tiltFactor);
			rightNacelaProjector.aspectRatio = Mathf.Lerp (1.33f, 4f, tiltFactor);
			
			leftNacellaShadowHolder.rotation = Quaternion.Euler (0, thisTransform.eulerAngles.y, 0);
			rightNacellaShadowHolder.rotation = Quaternion.Euler (0, thisTransform.eulerAngles.y, 0);
			
			// The two propeller shadows spin in opposite directions at twice the engine RPM.
			leftPropellerShadow.Material.SetFloat ("_RotationSpeed", leftEngine.GetRPM () * 2);
			rightPropellerShadow.Material.SetFloat ("_RotationSpeed", -rightEngine.GetRPM () * 2);
			
			leftPropellerShadow.Material.SetFloat ("_ShadowAlpha", leftPropellerShadow.Color.a);
			rightPropellerShadow.Material.SetFloat ("_ShadowAlpha", rightPropellerShadow.Color.a);
			
			// As tiltFactor goes from 0 to 1, the propeller shadows shrink from 13.5 to 2, flatten
			// from aspect 1 to 0.16 and slide 3 units forward.
			leftPropellerShadow.ShadowSize = Mathf.Lerp (13.5f, 2f, tiltFactor);
			rightPropellerShadow.ShadowSize = Mathf.Lerp (13.5f, 2f, tiltFactor);
			
			leftPropellerShadow.AspectRatio = Mathf.Lerp (1f, 0.16f, tiltFactor);
        	rightPropellerShadow.AspectRatio = Mathf.Lerp (1f, 0.16f, tiltFactor);
			
			leftPropellerShadowHolder.localPosition = leftPropHolderStartPos + Vector3.forward * tiltFactor * 3;
			rightPropellerShadowHolder.localPosition = rightPropHolderStartPos + Vector3.forward * tiltFactor * 3;
		}
	}

	void FixedUpdate ()
	{
		if (!crashed)
		{
            // Speeds are velocity magnitudes divided by 0.514444. horizontalAirSpeed ignores the
            // world y component and drives the mode blend and wheel grip below.
            airSpeed = thisRigidbody.velocity.magnitude / 0.514444f;
			horizontalAirSpeed = new Vector3 (thisRigidbody.velocity.x, 0f, thisRigidbody.velocity.z).magnitude/0.514444f;
			
			float delta = Time.fixedDeltaTime;
			
			Vector3 localangvels = thisTransform.InverseTransformDirection (thisRigidbody.angularVelocity);
			
			heliModeFactor = 0;
			flightModeFactor = 0;
			
			float sideSpeedFactor;
			// Wheel side grip drops with speed: 4000 up to 10, 800 from 50 and linear between, so
			// 30 gives 2400.
			if (horizontalAirSpeed > 50f)
			{
				sideSpeedFactor = 800;
			}
			else if (horizontalAirSpeed > 10f)
			{
				sideSpeedFactor = 4000 - 3200 * ((horizontalAirSpeed - 10)/(50-10));
			}
			else
			{
				sideSpeedFactor = 4000;
			}
		
			// WheelFrictionCurve is a struct, so the modified copy must be assigned back to each
			// wheel. Wheel 0's curve serves as the template for all.
			WheelFrictionCurve f = wheels[0].sidewaysFriction;
			f.stiffness = sideSpeedFactor;
			
			for (i = 0; i < wheels.Length; i++)
			{
				wheels[i].sidewaysFriction = f;
			}
		
			// Drag grows with the square of airSpeed, plus 0.06 when gear and doors are both at 0
			// and nothing when both are at 1. Angular drag is 0.5 up to 125 and 1.0 from 375, so
			// 250 gives 0.75.
			thisRigidbody.drag = dragCoefficientFactor * airSpeed * airSpeed + 0.06f * ((1 - landingGearFactor) * 0.5f + (1 - landingDoorsFactor) * 0.5f);
			thisRigidbody.angularDrag = 0.5f + 0.5f * Mathf.InverseLerp (125f, 375f, airSpeed);
			
            // Between 60 and 80 both factors are nonzero; at 70, heliModeFactor and
            // flightModeFactor are both 0.25.
            if (horizontalAirSpeed < 40)
				heliModeFactor = 1;
			else if (horizontalAirSpeed < 80)
				heliModeFactor = (80-horizontalAirSpeed)/40;
				
			if (horizontalAirSpeed > 100)
				flightModeFactor = 1;
			else if (horizontalAirSpeed > 60)
				flightModeFactor = 1 - (100 - horizontalAirSpeed)/40;
		
			Quaternion targetWorldRotation;
			if (heliModeFactor > 0)
			{
				// Pitch and negated roll become a 2D stick vector, scaled back to length 1 when a
				// diagonal exceeds it.
				Vector2 worldOrientedInput =  new Vector2(pitchInput, -rollInput);
				// Hover authority scales with thrust. Airborne it runs from 0.33 at zero thrust to
				// 1 at full thrust, so half thrust gives 0.665; on the ground it starts from 0.
				float cyclicMultiplier = Mathf.Lerp (groundedWheelCount == 0 ? 0.33f : 0, 1, engineThrust);
				
				if (worldOrientedInput.sqrMagnitude > 1)
					worldOrientedInput.Normalize();
				
				// Yaw torque is added only while the local yaw rate is below 0.5, which limits how
				// fast hover yaw can build.
				if (Mathf.Abs (localangvels.y) < 0.5f)
				{
				thisRigidbody.AddRelativeTorque (Vector3.up * yawInput * cyclicMultiplier * heliModeFactor * heliYawMultiplier, ForceMode.VelocityChange);
				}
				
				if (pidController)
				{
				// The target keeps the current heading and tilts it by up to heliMaxAttackAngle
				// about the level right and forward axes, according to the stick.
				targetWorldRotation = Quaternion.Euler (0, thisTransform.eulerAngles.y, 0);
				targetWorldRotation = Quaternion.AngleAxis (worldOrientedInput.x * heliMaxAttackAngle, targetWorldRotation * Vector3.right) * Quaternion.AngleAxis (worldOrientedInput.y * heliMaxAttackAngle, targetWorldRotation * Vector3.forward) * targetWorldRotation;
                    
                    // DeltaAngle gives the shortest signed difference, so going from 350 to 10
                    // degrees is an error of 20 rather than -340.
                    float rollAngleError = Mathf.DeltaAngle(thisTransform.rotation.eulerAngles.z, targetWorldRotation.eulerAngles.z);
                    float proportionalRollOutput = rightAngleController.GetOutput(rollAngleError, delta);
                    float derivativeRollOutput = rightAngularVelocityController.GetOutput(thisRigidbody.angularVelocity.z, delta);
                    
                    float rollOutput = proportionalRollOutput + derivativeRollOutput;
                    // Each PID sum is clamped to maxCyclicTorque times cyclicMultiplier, then
                    // scaled again by 0.1, cyclicMultiplier and heliModeFactor. Thrust therefore
                    // weighs in twice, and the effect fades out by a horizontal speed of 80.
                    rollOutput = Mathf.Clamp(rollOutput, -maxCyclicTorque * cyclicMultiplier, maxCyclicTorque * cyclicMultiplier);
                    
                    thisRigidbody.AddRelativeTorque(Vector3.forward * 0.1f * cyclicMultiplier * heliModeFactor * rollOutput, ForceMode.VelocityChange);
                    
                    float pitchAngleError = Mathf.DeltaAngle(thisTransform.rotation.eulerAngles.x, targetWorldRotation.eulerAngles.x);
                    float proportionalPitchOutput = forwardAngleController.GetOutput(pitchAngleError, delta);
                    float derivativePitchOutput = forwardAngularVelocityController.GetOutput(thisRigidbody.angularVelocity.x, delta);
                    
                    float pitchOutput = proportionalPitchOutput + derivativePitchOutput;
                    pitchOutput = Mathf.Clamp(pitchOutput, -maxCyclicTorque * cyclicMultiplier, maxCyclicTorque * cyclicMultiplier);
                    
                    thisRigidbody.AddRelativeTorque(Vector3.right * 0.1f * cyclicMultiplier * heliModeFactor * pitchOutput, ForceMode.VelocityChange);
                }
				else
				{
					// Without the PIDs, stick input becomes a velocity-change torque directly,
					// fading with thrust and speed in the same way.
					thisRigidbody.AddRelativeTorque(-Vector3.forward * cyclicMultiplier * heliModeFactor * rollInput, ForceMode.VelocityChange);
					thisRigidbody.AddRelativeTorque(Vector3.right * cyclicMultiplier * heliModeFactor * pitchInput, ForceMode.VelocityChange);
				}
			}
			
			// In airplane mode on touch devices, roll input is replaced by a term from the roll
			// angle error. Half of the stick's 90 degree target, 45 degrees of error, saturates
			// it.
			if (pidController && isTouchDevice && flightModeFactor > 0)
			{
				targetWorldRotation = Quaternion.Euler (0, thisTransform.eulerAngles.y, 0);
                Vector3 worldForward = targetWorldRotation * Vector3.forward;
                Vector3 worldRight = targetWorldRotation * Vector3.right;

                targetWorldRotation = Quaternion.AngleAxis(pitchInput * 90, worldRight) * Quaternion.AngleAxis(-rollInput * 90, worldForward) * targetWorldRotation;

                float rollAngleError = (Mathf.DeltaAngle(thisTransform.rotation.eulerAngles.z, targetWorldRotation.eulerAngles.z))/180;
				rollInput = Mathf.Clamp(-rollAngleError * 2, -1, 1);
			}
			
			// Each engine's thrust magnitude times the perpendicular distance from its CG marker
			// to the thrust line gives a pitch torque. Both terms point along the aircraft's
			// negative right axis whenever they are nonzero.
			thisRigidbody.AddTorque (-leftEngine.Thrust.magnitude * thisTransform.right * DistanceToCG(leftEngine.Thrust, leftEngineHolder.position, leftEngineLocalCG.position));
			thisRigidbody.AddTorque (-rightEngine.Thrust.magnitude * thisTransform.right * DistanceToCG(rightEngine.Thrust, rightEngineHolder.position, rightEngineLocalCG.position));


            //yaw control and bank at low speed
            if (heliModeFactor < 1 && yawInput != 0)
            {
                // Above a horizontal speed of 40, yaw input adds body yaw rate directly.
                // Time.deltaTime returns the fixed step inside FixedUpdate, so with a 0.02 step
                // this adds 0.007 times speedFactor per step.
                float speedFactor = 1 - heliModeFactor;
                Vector3 localAngularVelocity = thisTransform.InverseTransformDirection(thisRigidbody.angularVelocity);
                localAngularVelocity += Vector3.up * yawInput * speedFactor * 0.007f * Time.deltaTime * 50;
                thisRigidbody.angularVelocity = thisTransform.TransformDirection(localAngularVelocity);

                // Velocity in the body plane is redirected along the nose with its speed kept,
                // while the component along the body up axis stays. The turn therefore carves
                // instead of sliding.
                Vector3 verticalVelocity = Vector3.Project(thisRigidbody.velocity, thisTransform.up);
                Vector3 horizontalVelocity = Vector3.ProjectOnPlane(thisRigidbody.velocity, thisTransform.up);
                horizontalVelocity = horizontalVelocity.magnitude * thisTransform.forward;

                thisRigidbody.velocity = verticalVelocity + horizontalVelocity;
            }

			// Caps the current world angular velocity; the torques added above are applied by the
			// physics step that follows.
			ClampAngularVelocity (new Vector3 (0.25f, 0.3f, 0.25f));
		}
	}
	
	/// <summary>
	/// Clamps each world axis independently and keeps its sign, so (0.4, -0.5, 0.1) with these
	/// limits becomes (0.25, -0.3, 0.1).
	/// </summary>
	void ClampAngularVelocity (Vector3 arcadeMaxAngularVelocity)
	{
		Vector3 worldAngularVelocity = thisRigidbody.angularVelocity;
	
		if (Mathf.Abs(worldAngularVelocity.x) > arcadeMaxAngularVelocity.x)
		{
			worldAngularVelocity = new Vector3(Mathf.Sign(worldAngularVelocity.x) * arcadeMaxAngularVelocity.x, worldAngularVelocity.y, worldAngularVelocity.z);
		}
		if (Mathf.Abs (worldAngularVelocity.y) > arcadeMaxAngularVelocity.y)
		{
			worldAngularVelocity = new Vector3 (worldAngularVelocity.x, Mathf.Sign (worldAngularVelocity.y) * arcadeMaxAngularVelocity.y, worldAngularVelocity.z);
		}
		if (Mathf.Abs(worldAngularVelocity.z) > arcadeMaxAngularVelocity.z)
		{
			worldAngularVelocity = new Vector3(worldAngularVelocity.x, worldAngularVelocity.y, Mathf.Sign(worldAngularVelocity.z) * arcadeMaxAngularVelocity.z);
		}
		thisRigidbody.angularVelocity = worldAngularVelocity;
	}
	
	/// <summary>
	/// A hit on a propeller collider destroys that engine and crashes the aircraft unless no-damage
	/// mode is on; other colliders are ignored.
	/// </summary>
	public void RotorTriggered (Collider thisCollider, Collider otherCollider)
	{
		if (thisCollider == leftPropellerCollider && !noDamageMode)
		{
			leftEngine.DestoryEngine ();

			DisableFlightSystems (thisCollider, otherCollider);
		}
		else if (thisCollider == rightPropellerCollider && !noDamageMode)
		{
			rightEngine.DestoryEngine ();

			DisableFlightSystems (thisCollider, otherCollider);
		}
	}
	
	/// <summary>
	/// Matches the aircraft collider's tag to one breakable section. The parent check makes each
	/// section detach at most once, while only the first call records the crash.
	/// </summary>
	public void CollisionTriggered (Collider thisCollider, Collider otherCollider)
	{
		if (thisCollider.CompareTag ("Airplane_Front") && airplaneFront.transform.parent != debryHolder)
		{
			AddDynamicRigidBody (airplaneFront, 5000,  thisRigidbody.velocity);
			
			EnableExplosionEffects (airplaneFront);
			
			DisableFlightSystems (thisCollider, otherCollider);
		}
		else if (thisCollider.CompareTag ("Airplane_LeftWing") && airplaneLeftWing.transform.parent != debryHolder)
		{
			AddDynamicRigidBody (airplaneLeftWing, 2000, thisRigidbody.velocity);
			
			EnableExplosionEffects (airplaneLeftWing);
			
			DisableFlightSystems (thisCollider, otherCollider);
		}
		else if (thisCollider.CompareTag ("Airplane_LeftEngine") && airplaneLeftEngine.transform.parent != debryHolder)
		{
			AddDynamicRigidBody (airplaneLeftEngine, 1000, thisRigidbody.velocity);
			
			EnableExplosionEffects (airplaneLeftEngine);
			
			DisableFlightSystems (thisCollider, otherCollider);
		}
		else if (thisCollider.CompareTag ("Airplane_RightWing") && airplaneRightWing.transform.parent != debryHolder)
		{
			AddDynamicRigidBody (airplaneRightWing, 2000,  thisRigidbody.velocity);
			
			EnableExplosionEffects (airplaneRightWing);
			
			DisableFlightSystems (thisCollider, otherCollider);
		}
		else if (thisCollider.CompareTag ("Airplane_RightEngine") && airplaneRightEngine.transform.parent != debryHolder)
		{
			AddDynamicRigidBody (airplaneRightEngine, 1000,  thisRigidbody.velocity);
			
			EnableExplosionEffects (airplaneRightEngine);
			
			DisableFlightSystems (thisCollider, otherCollider);
		}
		else if (thisCollider.CompareTag ("Airplane_Tail") && airplaneTail.transform.parent != debryHolder)
		{
			AddDynamicRigidBody (airplaneTail, 4000, thisRigidbody.velocity);
			
			EnableExplosionEffects (airplaneTail);
			
			DisableFlightSystems (thisCollider, otherCollider);
		}
	}
	
	/// <summary>
	/// The new Rigidbody takes the given mass and the aircraft's velocity, so the piece keeps
	/// moving instead of starting at rest.
	/// </summary>
	void AddDynamicRigidBody (GameObject dynamicObj, float mass, Vector3 postCollisionVelocity)
	{
		Rigidbody dynamicObjRigidBody = dynamicObj.AddComponent<Rigidbody> ();
		
		dynamicObjRigidBody.mass = mass;
		
		dynamicObjRigidBody.velocity = postCollisionVelocity;
	}
	
	/// <summary>
	/// Reparenting under the debris holder is the marker that CollisionTriggered checks. The smoke
	/// child is looked up by name under the broken piece.
	/// </summary>
	void EnableExplosionEffects (GameObject explodingObj)
	{
		explodingObj.transform.parent = debryHolder;
		
		if (GraphicsManager.threeDMarkIceStormGPUScore < 4000 || !firstExplosion)
		{
			firstExplosion = true;
		}

		NGUITools.SetActive (explodingObj.transform.FindChild ("WFXMR_SmokeGrenade Black").gameObject, true);
	}
	
	/// <summary>
	/// Only the first call acts. It disables flight dynamics and the aircraft component, sets
	/// crashed, turns off shadows and the gear sound, and reports the message to GameManager.
	/// </summary>
	void DisableFlightSystems (Collider thisCollider, Collider otherCollider)
	{
		if (!crashed)
		{
			NGUITools.SetActive(flightDynamics, false);
			ospreyAircraft.enabled = false;
			crashed = true;
			
			thisRigidbody.centerOfMass = Vector3.zero;
	        collider.enabled = true;	       
	        

	        ToggleSound (landingGearSound, false);

			mainShadowProjector.enabled = false;
			leftNacellaProjector.enabled = false;
			rightNacelaProjector.enabled = false;
			leftPropellerShadow.enabled = false;
			rightPropellerShadow.enabled = false;
			
			string tag = thisCollider.gameObject.tag;
			string colliderName = thisCollider.gameObject.name;
			int layer = otherCollider.gameObject.layer;
			
			// The message is a part phrase plus a surface. Wheel object names are checked first,
			// then the propeller colliders, then tags, and the other collider's layer picks Water,
			// Terrain or RunWay. Any unmatched case leaves its half empty.
			crashReason = string.Empty;
			
			//Wheels			
			if (colliderName.Equals ("Wheel_Front"))
			{
				crashReason = "Your Front Landing Gear collapsed upon impact with ";
			}
			else if (colliderName.Equals ("Wheel_Rear_Left"))
			{
				crashReason = "Your Rear Landing Gear on Left collapsed upon impact with  ";
			}
			else if (colliderName.Equals ("Wheel_Rear_Right"))
			{
				crashReason = "Your Rear Landing Gear on Right collapsed upon impact with  ";
			}
			else if (thisCollider == leftPropellerCollider)
			{
				crashReason = "Your Left Engine's Propeller collided with ";
			}
			else if (thisCollider == rightPropellerCollider)
			{
				crashReason = "Your Right Engine's Propeller collided with ";
			}
			else if (tag.Equals ("Airplane_LeftEngine"))
			{
				crashReason = "Your Left Engine collided with ";
			}
			else if (tag.Equals ("Airplane_RightEngine"))
			{
				crashReason = "Your Right Engine collided with ";
			}
			else if (tag.Equals ("Airplane_LeftWing"))
			{
				crashReason = "Your Left Wing collided with ";
			}
			else if (tag.Equals ("Airplane_RightWing"))
			{
				crashReason = "Your Right Wing collided with ";
			}
			else if (tag.Equals ("Airplane_Front"))
			{
				crashReason = "The Fore Portion of the Osprey collided with ";
			}
			else if (tag.Equals ("Airplane_Tail"))
			{
				crashReason = "The Tail Portion of the Osprey collided with ";
			}
			
			if (layer == 4)
			{
				crashReason += "Water.";
			}
			else if (layer == 9)
			{
				crashReason += "Terrain.";
			}
			else if (layer == 11)
			{
				crashReason += "RunWay.";
			}

			GameManager.manager.SetupForLevelFail (crashReason);
		}
	}

	void OnCollisionEnter (Collision collision)
	{
		int i;
		// The full relative speed decides damage for body parts, while wheels use only its
		// vertical component below.
		float impactVelocity = collision.relativeVelocity.magnitude;
		
		for (i = 0; i < collision.contacts.Length; i++)
		{
			GameObject thisPart = collision.contacts[i].thisCollider.gameObject;
			GameObject otherPart = collision.contacts[i].otherCollider.gameObject;
			
			// Contacts between two pieces under the same root are ignored.
			if (thisPart.transform.root == otherPart.transform.root)
			{
				continue;
			}
			
			// Swapping puts the aircraft's own collider in thisPart when the contact lists it as
			// the other side.
			if (otherPart.transform.root == thisTransform && thisPart.transform.root != thisTransform)
			{
				//swap
				GameObject tempObj = thisPart;
				thisPart = otherPart;
				otherPart = tempObj;
			}
					
			
			if (thisPart.CompareTag ("Airplane_Wheels") && !noDamageMode)
			{
				float goodLandingHeight, badLandingHeight;
				
				// Thresholds default to 50 for all gear. The realistic preference lowers them to
				// 10 for the front gear and 15 for the rear, so a vertical impact of 12 breaks a
				// front wheel but not a rear one.
				goodLandingHeight = 50;
				badLandingHeight = 50;
				
				if (realisticLandingGear)
				{
					goodLandingHeight = 15;
					badLandingHeight = 10;
				}
				
				// Acts only while airplaneFront has a parent and the wheel object has no Rigidbody
				// of its own.
				if (airplaneFront.transform.parent != null && thisPart.rigidbody == null)
				{
					Rigidbody LGRigidBody = null;
					
					string thisPartName = thisPart.name;
					if (collision.relativeVelocity.y > badLandingHeight && thisPartName.Contains ("Front"))
					{
						// A breaking leg gets its own Rigidbody, a small explosion, a crashed
						// wheel and the debris parent. Setting landingGearCrashed then freezes
						// Update's gear animation.
						LGRigidBody = airplaneFrontLG.AddComponent<Rigidbody>();
						
						LGRigidBody.mass = 100;
						
						LGRigidBody.velocity = thisRigidbody.velocity;
						
						NGUITools.SetActive (airplaneFrontLG.transform.FindChild ("WFXMR_Explosion Small").gameObject, true);
						
						wheelRotators[0].CrashWheel ();
							
						airplaneFrontLG.transform.parent = debryHolder;
						
						landingGearCrashed = true;
						
						DisableFlightSystems (thisPart.collider, otherPart.collider);
					}
					else if (collision.relativeVelocity.y > goodLandingHeight && thisPartName.Contains ("Left"))
					{
						LGRigidBody = airplaneRearLeftLG.AddComponent<Rigidbody>();
						
						LGRigidBody.mass = 200;
						
						LGRigidBody.velocity = thisRigidbody.velocity;
						
						NGUITools.SetActive (airplaneRearLeftLG.transform.FindChild ("WFXMR_Explosion Small").gameObject, true);
						
						wheelRotators[2].CrashWheel ();
							
						airplaneRearLeftLG.transform.parent = debryHolder;

						landingGearCrashed = true;
						
						DisableFlightSystems (thisPart.collider, otherPart.collider);
					}
					else if (collision.relativeVelocity.y > goodLandingHeight && thisPartName.Contains ("Right"))
					{
						LGRigidBody = airplaneRearRightLG.AddComponent<Rigidbody>();
						
						LGRigidBody.mass = 200;
						
						LGRigidBody.velocity = thisRigidbody.velocity;
						
						NGUITools.SetActive (airplaneRearRightLG.transform.FindChild ("WFXMR_Explosion Small").gameObject, true);
						
						wheelRotators[1].CrashWheel ();
							
						airplaneRearRightLG.transform.parent = debryHolder;
						
						landingGearCrashed = true;

						DisableFlightSystems (thisPart.collider, otherPart.collider);
					}
				}
			}
			else if (impactVelocity > 20 && !noDamageMode)
			{
					// Any non-wheel contact above 20 relative speed goes to CollisionTriggered,
					// which breaks off the section matching the collider's tag.
					CollisionTriggered (thisPart.collider, otherPart.collider);
			}
		}
	}
	
	/// <summary>
	/// Starting only when not already playing lets Update call this every frame during gear motion
	/// without restarting the clip.
	/// </summary>
	public void ToggleSound (AudioSource soundSource, bool state)
	{
		if (state)
		{
			if (!soundSource.isPlaying)
			{
				soundSource.Play ();
			}
		}
		else
		{
			soundSource.Stop ();
		}
	}
	
	public void ToggleIgnitoin ()
	{
		// Both engines are switched together between Running and Off.
		engineStateOn = !engineStateOn;

		if (engineStateOn)
		{
			leftEngine.CurrentEngineState = Engine.EngineState.Running;
			rightEngine.CurrentEngineState = Engine.EngineState.Running;
		}
		else
		{
			leftEngine.CurrentEngineState = Engine.EngineState.Off;
			rightEngine.CurrentEngineState = Engine.EngineState.Off;
		}
	}
	
	/// <summary>
	/// Returns the perpendicular distance from cGPoint to the line through origin along direction.
	/// Ray normalizes the direction, so the cross product's magnitude is that distance; direction
	/// (0,0,5), origin zero and point (0,2,3) give 2.
	/// </summary>
	public static float DistanceToCG (Vector3 direction, Vector3 origin, Vector3 cGPoint)
	{
		Ray thisRay = new Ray (origin, direction);
		
		return Vector3.Cross (thisRay.direction, (cGPoint - thisRay.origin)).magnitude;
	}

	/// <summary>
	/// Flips the brake flag, refreshes the icon and plays the confirmation sound.
	/// </summary>
	public void BrakeToggle()
	{
		isBraking = !isBraking;

		UpdateBrakeToggle();
		yesSound.Play ();
	}

	private void UpdateBrakeToggle()
	{
		// Fetches the icon from GameManager if it has not been set yet; the sprite name shows the
		// flag's state.
		if (brakesIcon == null)
		{
			brakesIcon = GameManager.manager.brakesIcon;
		}
		brakesIcon.spriteName = isBraking ? "OnGreen" : "OffRed";
	}

	public void LandingGearToggle()
	{
		// Toggling is refused with the no sound whenever any wheel touches the ground, or terrain
		// or runway lies within 5 units below along the aircraft's down axis.
		if (groundedWheelCount == 0 && !Physics.Raycast (thisTransform.position, -thisTransform.up, 5, terrainLayer.value))
		{
			landingGearDeploying = !landingGearDeploying;

			UpdateLandingGearToggle();

			yesSound.Play ();
		}
		else
		{
			noSound.Play();
		}
	}

	private void UpdateLandingGearToggle()
	{
		if (landingGearIcon == null)
		{
			landingGearIcon = GameManager.manager.landingGearIcon;
		}
		landingGearIcon.spriteName = landingGearDeploying ? "OnGreen" : "OffRed";
	}
	
	public void CameraButtonClicked()
	{
		ospreyAircraft.cameraButtonClicked = true;
	}
	
	public void YawLeftPressed ()
	{
		// The yaw buttons set only the target, and Update eases yawInput toward it.
		yawInputTarget = -1;
	}
	
	public void YawRightPressed ()
	{
		yawInputTarget = 1;
	}
	
	public void YawReleased ()
	{
		yawInputTarget = 0;
	}
	
	public void UpdateNacellaTiltInstant (float nacellaTiltFactor)
	{
		// Snaps both the target and the eased tilt at once, so no gradual motion follows; the 0.7
		// ground cap still applies.
		enginesTilt = Mathf.Clamp (nacellaTiltFactor, 0, groundedWheelCount == 0 ? 1 : 0.7f);
		tiltFactor = enginesTilt;

		if (!crashed)
		{
			leftEngineHolder.localRotation = Quaternion.Euler (tiltFactor * 90, 0, 0) * leftEngineStartRot;
			rightEngineHolder.localRotation = Quaternion.Euler (tiltFactor * 90, 0, 0) * rightEngineStartRot;
		}
	}
	
	public void UpdateLandingGearInstant	(float doorsFactor, float gearFactor, bool landingGearState)
	{
		// Restores the gear and door factors and the commanded direction without animation.
		// Update's gear block then continues from these values.
		landingGearFactor = gearFactor;
		landingDoorsFactor = doorsFactor;
		landingGearDeploying = landingGearState;
		
		frontLandingGear.localRotation = Quaternion.Euler (90 * landingGearFactor, 0, 0) * frontLandingGearStartRot;
		rearLeftLandingGear.localRotation = Quaternion.Euler (90 * landingGearFactor, 0, 0) * rearLeftLandingGearStartRot;
		rearRightLandingGear.localRotation = Quaternion.Euler (90 * landingGearFactor, 0, 0) * rearRightLandingGearStartRot;
		frontLandingDoor1.localRotation = Quaternion.Euler (0, 0, 90 * landingDoorsFactor) * frontLandingDoor1StartRot;
		frontLandingDoor2.localRotation = Quaternion.Euler (0, 0, -90 * landingDoorsFactor) * frontLandingDoor2StartRot;
		rearLeftLandingDoor.localRotation = Quaternion.Euler (0, 0, 110 * landingDoorsFactor) * rearLeftLandingDoorStartRot;
		rearRightLandingDoor.localRotation = Quaternion.Euler (0, 0, -110 * landingDoorsFactor) * rearRightLandingDoorStartRot;

		UpdateLandingGearToggle();
	}
	
	public void UpdateEngineThrustExternalLimit	(float minValue, float maxValue)
	{
		// Takes effect at the next Update, where engineThrust is clamped to these bounds.
		engineThrustMinLimit = minValue;
		engineThrustMaxLimit = maxValue;
	}

	public void RewindData ()
	{
		// Needs more than 20 snapshots and no crash. It restores the snapshot at index 19, about
		// 20 recording intervals back, then removes indices 0 to 19, so a second rewind goes 20
		// snapshots further back.
		if (flightData.Count > 20 && !crashed)
		{
			thisTransform.position = flightData[19].position;
			thisTransform.rotation = flightData[19].rotation;
			thisRigidbody.velocity = flightData[19].velocity;
			thisRigidbody.angularVelocity = flightData[19].angularVelocity;
			
			tiltFactor = flightData[19].engineTilt;
			engineThrust = flightData[19].engineThrust;
			
			// The sliders are updated so that the touch input branch, which reads them every
			// frame, keeps the restored thrust and tilt.
			enginePower.SetValueInstant (flightData[19].engineThrust);
			engineTilt.SetValueInstant (flightData[19].engineTilt);
			
			leftEngineHolder.localRotation = Quaternion.Euler (tiltFactor * 90, 0, 0) * leftEngineStartRot;
			rightEngineHolder.localRotation = Quaternion.Euler (tiltFactor * 90, 0, 0) * rightEngineStartRot;

			isBraking = flightData[19].isBraking;

			landingGearFactor = flightData[19].landingGearFactor;
			landingDoorsFactor = flightData[19].landingDoorsFactor;
			landingGearDeploying = flightData[19].landingGearDeploying;
			
			frontLandingGear.localRotation = Quaternion.Euler (90 * landingGearFactor, 0, 0) * frontLandingGearStartRot;
			rearLeftLandingGear.localRotation = Quaternion.Euler (90 * landingGearFactor, 0, 0) * rearLeftLandingGearStartRot;
			rearRightLandingGear.localRotation = Quaternion.Euler (90 * landingGearFactor, 0, 0) * rearRightLandingGearStartRot;
			frontLandingDoor1.localRotation = Quaternion.Euler (0, 0, 90 * landingDoorsFactor) * frontLandingDoor1StartRot;
			frontLandingDoor2.localRotation = Quaternion.Euler (0, 0, -90 * landingDoorsFactor) * frontLandingDoor2StartRot;
			rearLeftLandingDoor.localRotation = Quaternion.Euler (0, 0, 110 * landingDoorsFactor) * rearLeftLandingDoorStartRot;
			rearRightLandingDoor.localRotation = Quaternion.Euler (0, 0, -110 * landingDoorsFactor) * rearRightLandingDoorStartRot;

			flightData.RemoveRange (0, 20);
		}
	}
}
