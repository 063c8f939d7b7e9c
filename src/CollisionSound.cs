using UnityEngine;

/// <summary>
/// Start and Update are empty, so collisions play no sound yet.
/// </summary>
public class CollisionSound : MonoBehaviour {

	// Use this for initialization
	void Start () {

    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
