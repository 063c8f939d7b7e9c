using UnityEngine;

//Lives across level loads, so that the automatic restart of the first load happens once
public class PluginManager : MonoBehaviour
{
	public static PluginManager manager;

	public bool doTheRestart;

	void Awake ()
	{
		manager = this;
		DontDestroyOnLoad (gameObject);
	}
}
