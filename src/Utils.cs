/*
 * Drops a Vector3's z to make a Vector2.
 */
using UnityEngine;

public class Utils {

    public static Vector2 ToVector2(Vector3 v) {
        return new Vector2(v.x, v.y);
    }
}
