using UnityEngine;

/// <summary>
/// Has no behaviour. It marks an object whose hit costs the player a form.
/// </summary>
public class Enemy : MonoBehaviour {
}
