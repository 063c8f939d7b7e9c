// Stand-in for the game engine's input, preferences, sound and render types (UnityEngine); not the real engine: nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Space,
		LeftControl,
		UpArrow,
		DownArrow,
		B,
		V
	}

	public enum ScreenOrientation
	{
		LandscapeLeft
	}

	public class Gyroscope
	{
		public bool enabled;
	}

	/// The device's state, set by the host; the device has no keyboard.
	public static class Input
	{
		public static Vector3 acceleration;
		public static Gyroscope gyro = new Gyroscope ();

		public static bool GetKeyDown (KeyCode key)
		{
			return false;
		}

		public static bool GetKeyUp (KeyCode key)
		{
			return false;
		}

		public static float GetAxis (string axisName)
		{
			return 0;
		}
	}

	public static class Screen
	{
		public static ScreenOrientation orientation;
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory for the process, whereas Unity's PlayerPrefs keep them
		/// between runs.
		/// </summary>
		static Dictionary<string, int> values = new Dictionary<string, int> ();

		public static int GetInt (string key)
		{
			int value;
			values.TryGetValue (key, out value);
			return value;
		}

		public static void SetInt (string key, int value)
		{
			values[key] = value;
		}
	}

	public class AudioSource : Behaviour
	{
		public bool isPlaying { get; private set; }

		public void Play ()
		{
			isPlaying = true;
		}

		public void Stop ()
		{
			isPlaying = false;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public class Material
	{
		Dictionary<string, float> floats = new Dictionary<string, float> ();

		public void SetFloat (string propertyName, float value)
		{
			floats[propertyName] = value;
		}

		public float GetFloat (string propertyName)
		{
			float value;
			floats.TryGetValue (propertyName, out value);
			return value;
		}
	}

	public class Projector : Behaviour
	{
		public float aspectRatio;
		public float orthographicSize;
	}

	public class ParticleSystem : Component
	{
		public float startSize;
		public float emissionRate;
	}
}
