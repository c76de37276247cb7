/*
 * Data asset grouping a biome's tiles, border tile, village and count.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Biom", menuName = "Custom/Biom")]
public class Biom : ScriptableObject
{
    public Tile[] tiles;
    public Tile borderTile;
    public Village village;
    public int count = 0;
}
