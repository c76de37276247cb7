/*
 * Names the kinds of permission; the one defined value covers building a tile.
 */
using UnityEngine;

public enum PermissionType {
	BuildTile,
}
