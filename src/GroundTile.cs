/*
 * Marks a tile's kind. Program's status letters follow this enum's order.
 */
using UnityEngine;

public class GroundTile : MonoBehaviour {

    public enum GroundTileType {
        Left,
        Middle,
        Right,
        Blank
    }

    public GroundTileType type;
}
