/*
 * Data asset pairing a village prefab with its ground tile.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Village", menuName = "Custom/Village")]
public class Village : ScriptableObject
{
    public GameObject prefab;
    public Tile groundTile;
}
