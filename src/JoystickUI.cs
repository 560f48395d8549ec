using UnityEngine;

/// <summary>
/// Has no behaviour. It only marks an object.
/// </summary>
public class JoystickUI : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
