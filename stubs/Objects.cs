// Stand-in for the game engine's objects and player loop (UnityEngine); not the real engine, only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		public static implicit operator bool (Object o)
		{
			return (object)o != null && !o.destroyed;
		}

		public static bool operator == (Object a, Object b)
		{
			return a || b ? ReferenceEquals (a, b) : true;
		}

		public static bool operator != (Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals (object other)
		{
			return this == other as Object;
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}

		/// Destroys a GameObject with its children and components at once.
		public static void Destroy (Object obj)
		{
			// Unity delays destruction to the end of the frame, calls OnDestroy, and removes a
			// component passed to Destroy. Here a GameObject goes at once without OnDestroy, and a
			// component passed in is left as it is.
			GameObject go = obj as GameObject;
			if (go)
			{
				foreach (Transform child in go.transform.children.ToArray ())
				{
					Destroy (child.gameObject);
				}
				go.components.ForEach (c => c.destroyed = true);
				go.transform.parent = null;
				GameObject.all.Remove (go);
				go.destroyed = true;
			}
		}

		/// <summary>
		/// The cast throws for a component, which Unity accepts.
		/// </summary>
		public static void DontDestroyOnLoad (Object target)
		{
			((GameObject)target).transform.root.gameObject.kept = true;
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject> ();
		internal List<Component> components = new List<Component> ();
		internal bool kept;
		bool active = true;

		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws for a tag not defined in the
		/// project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; private set; }

		public GameObject (string name)
		{
			this.name = name;
			transform = AddComponent<Transform> ();
			all.Add (this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody> (); } }
		public Collider collider { get { return GetComponent<Collider> (); } }

		public void SetActive (bool value)
		{
			// Only the flag changes here. Unity calls OnEnable or OnDisable at once, and Awake on
			// a first activation; here Awake waits for the next AwakeNew.
			active = value;
		}

		public bool CompareTag (string tag)
		{
			return this.tag == tag;
		}

		public T AddComponent<T> () where T : Component
		{
			return (T)AddComponent (typeof (T));
		}

		public Component AddComponent (Type componentType)
		{
			// Unity calls Awake on an active object as the component is added; here it waits for
			// the next AwakeNew, at a frame's start or after a load.
			Component component = (Component)Activator.CreateInstance (componentType);
			component.gameObject = this;
			components.Add (component);
			if (component is MonoBehaviour)
			{
				MonoBehaviour.all.Add ((MonoBehaviour)component);
			}
			return component;
		}

		public T GetComponent<T> () where T : Component
		{
			return (T)components.Find (c => c is T);
		}

		public static GameObject Find (string name)
		{
			return all.Find (go => go.name == name && go.activeInHierarchy);
		}

		/// Calls the method on every enabled behaviour of this active object; the host delivers contacts, triggers and HUD taps with it.
		public void SendMessage (string methodName, object value)
		{
			bool received = false;
			foreach (Component c in components.ToArray ())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b && b.isActiveAndEnabled)
				{
					received |= b.Call (methodName, value);
				}
			}
			if (!received)
			{
				Console.WriteLine ("SendMessage " + methodName + " has no receiver!");
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
		public Collider collider { get { return gameObject.collider; } }
		public AudioSource audio { get { return GetComponent<AudioSource> (); } }

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T> () where T : Component
		{
			return gameObject.GetComponent<T> ();
		}

		public bool CompareTag (string tag)
		{
			return gameObject.CompareTag (tag);
		}
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform> ();
		Transform parentTransform;

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		/// Setting the parent keeps the world pose.
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				if (parentTransform != null)
				{
					parentTransform.children.Remove (this);
				}
				parentTransform = value;
				if (value != null)
				{
					value.children.Add (this);
				}
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse (parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation
		{
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse (parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Transform root { get { return parent == null ? this : parent.root; } }

		public Transform FindChild (string name)
		{
			return children.Find (child => child.name == name);
		}

		public Vector3 TransformDirection (Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection (Vector3 direction)
		{
			return Quaternion.Inverse (rotation) * direction;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;

		public bool isActiveAndEnabled { get { return this && enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public string method;
			public float time;
		}

		internal static List<MonoBehaviour> all = new List<MonoBehaviour> ();
		static List<Routine> routines = new List<Routine> ();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo> ();
		bool awoken, started;

		public void StartCoroutine (IEnumerator routine)
		{
			Resume (new Routine { owner = this, body = routine });
		}

		public void Invoke (string methodName, float time)
		{
			routines.Add (new Routine { owner = this, method = methodName, time = Time.time + time });
		}

		static void Resume (Routine routine)
		{
			if (routine.body.MoveNext ())
			{
				WaitForSeconds wait = routine.body.Current as WaitForSeconds;
				// Any yielded value other than WaitForSeconds counts as no wait here, whereas
				// Unity waits for a fixed step on WaitForFixedUpdate and for a nested coroutine to
				// end.
				routine.time = Time.time + (wait == null ? 0 : wait.seconds);
				routines.Add (routine);
			}
		}

		internal bool Call (string methodName, object value = null)
		{
			MethodInfo method;
			string key = GetType ().FullName + "." + methodName;
			if (!methods.TryGetValue (key, out method))
			{
				method = methods[key] = GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			}
			if (method != null)
			{
				method.Invoke (this, BindingFlags.DoNotWrapExceptions, null, method.GetParameters ().Length == 0 ? null : new object[] { value }, null);
			}
			return method != null;
		}

		static void Send (string methodName)
		{
			foreach (MonoBehaviour b in all.ToArray ())
			{
				if (b.started && b.isActiveAndEnabled)
				{
					b.Call (methodName);
				}
			}
		}

		/// Awake, in creation order, for what is new on active objects.
		internal static void AwakeNew ()
		{
			all.RemoveAll (b => b.destroyed);
			foreach (MonoBehaviour b in all.ToArray ())
			{
				if (!b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
				{
					b.awoken = true;
					b.Call ("Awake");
				}
			}
		}

		/// One frame of the player loop: Awake and Start for what is new, fixed steps with physics, Update, then coroutines and invokes.
		internal static void RunFrame (float deltaTime)
		{
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.timeSinceLevelLoad += Time.deltaTime;
			AwakeNew ();
			foreach (MonoBehaviour b in all.ToArray ())
			{
				if (b.awoken && !b.started && b.isActiveAndEnabled)
				{
					b.started = true;
					b.Call ("Start");
				}
			}
			float frameDelta = Time.deltaTime;
			// Every pending fixed step runs, however long the frame; Unity caps a frame's catch-up
			// by Time.maximumDeltaTime.
			for (fixedTime += frameDelta; fixedTime > Time.fixedDeltaTime - 1e-5f; fixedTime -= Time.fixedDeltaTime)
			{
				Time.deltaTime = Time.fixedDeltaTime;
				Send ("FixedUpdate");
				Physics.Simulate (Time.fixedDeltaTime);
			}
			Time.deltaTime = frameDelta;
			Send ("Update");
			foreach (Routine routine in routines.ToArray ())
			{
				if (!routine.owner)
				{
					routines.Remove (routine);
				}
				else if (Time.time + 1e-4f >= routine.time)
				{
					routines.Remove (routine);
					if (routine.body == null)
					{
						routine.owner.Call (routine.method);
					}
					else
					{
						Resume (routine);
					}
				}
			}
		}

		static float fixedTime;
	}

	public static class Time
	{
		public static float time, deltaTime, timeSinceLevelLoad;
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1;
	}

	public static class Application
	{
		static string levelToLoad;

		public static string loadedLevelName;

		/// The host's level builder: it stands in for the scene and runs on every load.
		public static Action levelBuilder;

		public static void LoadLevel (string name)
		{
			levelToLoad = name;
		}

		/// The host's call for one frame of the player loop; a level load asked for during it happens at its end, and the built level gets Awake.
		public static void RunFrame (float deltaTime)
		{
			MonoBehaviour.RunFrame (deltaTime);
			if (levelToLoad != null)
			{
				foreach (GameObject go in GameObject.all.ToArray ())
				{
					if (go && go.transform.parent == null && !go.kept)
					{
						Object.Destroy (go);
					}
				}
				loadedLevelName = levelToLoad;
				levelToLoad = null;
				Time.timeSinceLevelLoad = 0;
				levelBuilder ();
				MonoBehaviour.AwakeNew ();
			}
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class HideInInspector : Attribute
	{
	}
}
