/*
 * Lists tweenable properties: position axes in world and local space, scale and color.
 */
using UnityEngine;

/// <summary>
/// Built in Tween Types
/// </summary>
public enum LeanProp {
	position, localPosition, x, y, z, localX, localY, localZ, scale, color,
}
