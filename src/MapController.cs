/*
 * Generates a tile map and manages the markers drawn over it. Build seeds random cells with each
 * biome's first tile and grows every biome into its empty orthogonal neighbours, one ring per
 * pass, until the grid is full. It then scatters "advanced" tiles at spaced positions and swaps
 * cells on biome edges for a border tile. During generation, tiles holds the last finished pass
 * and next collects new spawns, and SpawnTile writes only to next. The other public methods look
 * up, replace or switch tiles and place move highlights and village borders on worldCanvas.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapController : MonoBehaviour
{
    [Space()]
    [Header("UI")]
    [SerializeField] private GameObject Highlight = null;
    /// <summary>
    /// Highlight colour for a free cell the current player can move to.
    /// </summary>
    [SerializeField] private Color positiv = Color.blue;
    /// <summary>
    /// Highlight colour for a cell held by another player's interactable.
    /// </summary>
    [SerializeField] private Color negativ = Color.red;

    [Space()]
    [SerializeField] private GameObject borderPrefab = null;

    public Canvas worldCanvas;
    public Transform tilesParent;
    public Vector2Int size;
    public Biom[] Bioms;

    [HideInInspector]
    public TileHandler[,] tiles;
    /// <summary>
    /// Grid cell count; the growth loop runs until currentTiles reaches it.
    /// </summary>
    private int totalTiles;
    /// <summary>
    /// Incremented by every SpawnTile call, replacements included.
    /// </summary>
    private int currentTiles = 0;
    /// <summary>
    /// Grid that SpawnTile writes into. Growth reads tiles but writes here, so tiles spawned in a
    /// pass only spread in the next pass.
    /// </summary>
    private TileHandler[,] next;

    /// <summary>
    /// Highlight objects currently shown, kept so DeleteHighlights and HighlightAtPos can reach
    /// them.
    /// </summary>
    private List<GameObject> Highlights = new List<GameObject>();

    private void Awake()
    {
        // The seeding loop in Build searches for a free cell for each seed, so the sum of biome
        // counts must fit in size.x * size.y.
        if (!EnoughSize())
            throw new System.Exception("The size of the map is to small to fit the amount of bioms!");
        if (tilesParent == null) tilesParent = transform;
        RectTransform r = worldCanvas.GetComponent<RectTransform>();
        // Sizes the canvas to the map so one canvas unit matches one cell.
        r.sizeDelta = size;
    }

    public void Build()
    {
        Clear();

        tiles = new TileHandler[size.x, size.y];
        // Clones the still empty grid, giving next the same dimensions with all cells null.
        next = tiles.Clone() as TileHandler[,];
        totalTiles = size.x * size.y;
        currentTiles = 0;

        //Spawn random tiles on the map
        for (int b = 0; b < Bioms.Length; b++)
        {
            for (int c = 0; c < Bioms[b].count; c++)
            {
                // Picks random cells until it finds an empty one. EnoughSize, checked in Awake,
                // ensures a free cell exists for each seed.
                Vector2Int p = new Vector2Int(Random.Range(0, size.x), Random.Range(0, size.y));
                while (next[p.x, p.y] != null)
                {
                    p = new Vector2Int(Random.Range(0, size.x), Random.Range(0, size.y));
                }

                // Each seed uses the biome's first tile as its base tile.
                SpawnTile(Bioms[b].tiles[0], p);
            }
        }
        // Growth needs at least one seed; with none, currentTiles never grows and the loop below
        // would not end.
        if (tilesParent.childCount == 0)
            return;

        //https://gamedev.stackexchange.com/questions/111855/merging-several-sets-of-2d-space-filling-perlin-noise

        tiles = next.Clone() as TileHandler[,];

        //Fill in tiles on the map based on the direct
        while (currentTiles < totalTiles)
        {
            // Each pass visits every cell that was filled when the pass began and fills its empty
            // up, down, left and right neighbours.
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    if (tiles[x, y] != null)
                    {
                        // The neighbour tile comes from the same biome, so each region keeps its
                        // biome as it grows.
                        Biom biom = getBiom(tiles[x, y]);

                        //Count the prop from the biom.
                        int tileMax = 0;
                        for (int i = 0; i < biom.tiles.Length; i++)
                        {
                            tileMax += biom.tiles[i].prop;
                        }

                        //Chose the tile based on a randomized number and the tile prop.
                        int r = Random.Range(0, tileMax);
                        int index = 0;
                        for (int i = 0; i < biom.tiles.Length; i++)
                        {
                            if (r < biom.tiles[i].prop)
                            {
                                index = i;
                                break;
                            }
                            r -= biom.tiles[i].prop;
                        }

                        Tile tile = biom.tiles[index];

                        // The four bound checks keep neighbours inside the grid, so edge cells
                        // fill fewer neighbours.
                        if (x < size.x - 1)
                        {
                            if (next[x + 1, y] == null)
                            {
                                SpawnTile(tile, new Vector2Int(x + 1, y));
                            }
                        }
                        if (x > 0)
                        {
                            if (next[x - 1, y] == null)
                            {
                                SpawnTile(tile, new Vector2Int(x - 1, y));
                            }
                        }
                        if (y < size.y - 1)
                        {
                            if (next[x, y + 1] == null)
                            {
                                SpawnTile(tile, new Vector2Int(x, y + 1));
                            }
                        }
                        if (y > 0)
                        {
                            if (next[x, y - 1] == null)
                            {
                                SpawnTile(tile, new Vector2Int(x, y - 1));
                            }
                        }
                    }
                }
            }
            // Publishes this pass's spawns so they spread in the next pass.
            tiles = next.Clone() as TileHandler[,];
        }

        //Replaces some tiles
        for (int b = 0; b < Bioms.Length; b++)
        {
            foreach (Tile tileInfo in Bioms[b].tiles)
            {
                // Only tiles flagged advanced are scattered after growth.
                if (!tileInfo.advanced)
                {
                    continue;
                }

                List<Vector2Int> positions = new List<Vector2Int>();
                // Target count scales with map area, e.g. countPerHoundred 2 on a 20×10 map gives
                // (2/100)*200 = 4.
                int replaceCount = (int)((tileInfo.countPerHoundred / 100.0f) * size.x * size.y);
                for (int i = 0; i < replaceCount; i++)
                {
                    Vector2Int p;
                    int tries = 0;
                    // Retries random cells until one is at least tileInfo.distance from every
                    // position already chosen, giving up after 1000 tries.
                    do
                    {
                        p = new Vector2Int(Random.Range(0, size.x), Random.Range(0, size.y));
                    }
                    while (!KeepsDistance(p, positions, tileInfo.distance) && ++tries < 1000);

                    // A slot is dropped if no spaced cell was found or the cell belongs to another
                    // biome, so fewer than replaceCount may be placed.
                    if (tries < 1000 && getBiom(p) == Bioms[b])
                        positions.Add(p);
                }

                foreach (Vector2Int vec in positions)
                {
                    // The old tile object is destroyed and the grid entry replaced by the new
                    // handler.
                    Destroy(tiles[vec.x, vec.y].gameObject);
                    tiles[vec.x, vec.y] = SpawnTile(tileInfo, vec);
                }
            }
        }

        // For each biome with a border tile, collect its cells that touch a different biome in any
        // of the eight surrounding cells.
        foreach (Biom b in Bioms)
        {
            if (b.borderTile == null)
            {
                continue;
            }

            List<Vector2Int> positions = new List<Vector2Int>();
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    if (b == getBiom(tiles[x, y]))
                    {
                        // The break leaves the j loop and found stops the i loop, so the search
                        // ends at the first foreign neighbour. The centre cell is skipped.
                        bool found = false;
                        int i = -1;
                        while (i <= 1 && !found)
                        {
                            int j = -1;
                            while (j <= 1)
                            {
                                if (i == 0 && j == 0)
                                {
                                    j++;
                                    continue;
                                }

                                Vector2Int v = new Vector2Int(x + i, y + j);
                                // Neighbours outside the grid are ignored, so the map's outer edge
                                // does not count as a border.
                                if (v.x >= 0 && v.x <= size.x - 1)
                                {
                                    if (v.y >= 0 && v.y <= size.y - 1)
                                    {
                                        if (b != getBiom(tiles[v.x, v.y]))
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                                j++;
                            }
                            i++;
                        }

                        if (found)
                            positions.Add(GameManager.instance.ToVector2Int(tiles[x, y].transform.localPosition));
                    }
                }
            }


            // Replacement happens only after the scan, so border tiles placed for this biome do
            // not change which of its cells were found.
            foreach (Vector2Int pos in positions)
            {
                Destroy(tiles[pos.x, pos.y].gameObject);
                tiles[pos.x, pos.y] = SpawnTile(b.borderTile, pos);
            }
        }
    }

    /// <summary>
    /// Returns true only when pos is at least distance (straight-line) from every entry; an empty
    /// list always passes.
    /// </summary>
    private bool KeepsDistance(Vector2Int pos, List<Vector2Int> others, int distance)
    {
        foreach (Vector2Int other in others)
        {
            if (Vector2Int.Distance(pos, other) < distance)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Resets a cell to the first tile of the biome it currently belongs to.
    /// </summary>
    public void ReplaceToBase(Vector2Int pos)
    {
        Biom biom = getBiom(pos);
        Destroy(tiles[pos.x, pos.y].gameObject);
        tiles[pos.x, pos.y] = SpawnTile(biom.tiles[0], pos);
    }

    public bool TileStandable(Vector2Int pos)
    {
        return GetTileHandler(pos).tileInfo.standable;
    }

    /// <summary>
    /// No bounds check: pos must lie inside the grid.
    /// </summary>
    public TileHandler GetTileHandler(Vector2Int pos)
    {
        return tiles[pos.x, pos.y];
    }

    /// <summary>
    /// Resolves the biome from the tile data at pos by name, via the private Tile overload.
    /// </summary>
    public Biom getBiom(Vector2Int pos)
    {
        Tile tile = tiles[pos.x, pos.y].tileInfo;
        return getBiom(tile);
    }

    public Biom getBiom(TileHandler tile)
    {
        // Tiles sit at local (x, 0, y), so the truncated local x and z give the grid cell.
        Vector2Int pos = new Vector2Int((int)tile.transform.localPosition.x, (int)tile.transform.localPosition.z);
        return getBiom(pos);
    }

    public void SpawnHighlights(Unit unit)
    {
        SpawnHighlights(unit.GetMoveablePos());
    }

    /// <summary>
    /// Skips cells outside the map or already highlighted. A cell holding the current player's
    /// interactable gets no highlight.
    /// </summary>
    public void SpawnHighlights(List<Vector2Int> positions)
    {
        foreach (Vector2Int pos in positions)
        {
            if (pos.x >= 0 && pos.x < size.x)
            {
                if (pos.y >= 0 && pos.y < size.y)
                {
                    if (!HighlightAtPos(pos))
                    {
                        Interacable inter = GameManager.instance.GetInteractable(pos);
                        Color c;
                        if (inter == null)
                            c = positiv;
                        else if (inter.player != GameManager.instance.currentPlayer)
                            c = negativ;
                        else
                            continue;

                        GameObject go = Instantiate(Highlight, worldCanvas.transform);
                        // The +0.5 offset centres the marker in the cell on the canvas.
                        go.GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x + 0.5f, pos.y + 0.5f);
                        go.GetComponent<Image>().color = c;
                        Highlights.Add(go);
                    }
                }
            }
        }
    }

    public void DeleteHighlights()
    {
        foreach (GameObject go in Highlights)
        {
            Destroy(go);
        }
        Highlights.Clear();
    }

    /// <summary>
    /// Truncates each highlight's world x and z and compares them with pos.
    /// </summary>
    private bool HighlightAtPos(Vector2Int pos)
    {
        for (int i = 0; i < Highlights.Count; i++)
        {
            Vector3 p = Highlights[i].transform.position;
            Vector2Int vec = new Vector2Int((int)p.x, (int)p.z);
            if (vec == pos)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks the square of cells within village.size of the village and places border pieces only
    /// on its outer ring. For size 1 that means the eight cells around the centre.
    /// </summary>
    public void SpawnBorders(VillageController village)
    {
        for (int x = -village.size; x <= village.size; x++)
        {
            for (int z = -village.size; z <= village.size; z++)
            {
                // The x and z offsets go into the vector's x and y, since the pieces are placed in
                // the canvas plane.
                Vector3 pos = new Vector3(village.transform.position.x + x, village.transform.position.z + z);
                Vector3 relative = new Vector3(pos.x, 0, pos.y) - village.transform.position;
                // Cells where neither offset equals ±size are inside the ring and are skipped.
                if (Mathf.Pow(relative.x, 2) != Mathf.Pow(village.size, 2) && Mathf.Pow(relative.z, 2) != Mathf.Pow(village.size, 2))
                    continue;
                else if (Mathf.Pow(relative.x, 2) == Mathf.Pow(village.size, 2) && Mathf.Pow(relative.z, 2) == Mathf.Pow(village.size, 2))
                {
                    //TOP RIGHT
                    Vector3[] rotations = new Vector3[2];
                    // Corner cells get two pieces, one on each outer side of the cell.
                    Vector3[] offset = new Vector3[2];
                    if (relative.x == village.size && relative.z == village.size)
                    {
                        rotations[0] = Vector3.zero;
                        rotations[1] = new Vector3(0, 90, 0);

                        offset[0] = new Vector3(0, 0.5f, 0);
                        offset[1] = new Vector3(0.5f, 0, 0);
                    }
                    else if (relative.x == -village.size && relative.z == -village.size)
                    {
                        //BOTTOM LEFT
                        rotations[0] = new Vector3(0, 90, 0);
                        rotations[1] = Vector3.zero;

                        offset[0] = new Vector3(-0.5f, 0, 0);
                        offset[1] = new Vector3(0, -0.5f, 0);
                    }
                    else if (relative.x == village.size && relative.z == -village.size)
                    {
                        //BOTTOM RIGHT
                        rotations[0] = new Vector3(0, 90, 0);
                        rotations[1] = Vector3.zero;

                        offset[0] = new Vector3(0.5f, 0, 0);
                        offset[1] = new Vector3(0, -0.5f, 0);
                    }
                    else if(relative.x == -village.size && relative.z == village.size)
                    {
                        //TOP LEFT
                        rotations[0] = Vector3.zero;
                        rotations[1] = new Vector3(0, 90, 0);

                        offset[0] = new Vector3(0, 0.5f, 0);
                        offset[1] = new Vector3(-0.5f, 0, 0);
                    }

                    for (int i = 0; i < 2; i++)
                    {
                        GameObject border = Instantiate(borderPrefab, worldCanvas.transform);
                        // Half-cell offsets put each piece on the cell edge, and the -0.01 in z
                        // sets it slightly off the canvas plane.
                        border.transform.localPosition = pos + new Vector3(0, 0, -0.01f) + offset[i];
                        border.transform.eulerAngles = rotations[i];
                        border.name = "Village Border " + relative.ToString();
                    }
                }
                else
                {

                    // Edge cells get one piece: top and bottom edges shift along y, left and right
                    // edges shift along x.
                    Vector3 offset = Vector3.zero;
                    if (Mathf.Pow(relative.x, 2) != Mathf.Pow(village.size, 2))
                    {
                        if (relative.z == village.size)
                        {
                            offset.y = 0.5f;
                        }
                        else if (relative.z == -village.size)
                        {
                            offset.y = -0.5f;
                        }
                    }
                    else if (Mathf.Pow(relative.z, 2) != Mathf.Pow(village.size, 2))
                    {
                        if (relative.x == village.size)
                        {
                            offset.x = 0.5f;
                        }
                        else if (relative.x == -village.size)
                        {
                            offset.x = -0.5f;
                        }
                    }

                    GameObject border = Instantiate(borderPrefab, worldCanvas.transform);
                    border.transform.localPosition = pos + new Vector3(0, 0, -0.01f) + offset;
                    // Pieces on top and bottom edges keep zero rotation, and pieces on side edges
                    // turn 90 degrees about Y.
                    if (offset == new Vector3(0, 0.5f, 0) || offset == new Vector3(0, -0.5f, 0))
                    {
                        border.transform.eulerAngles = new Vector3(0, 0, 0);
                    }
                    else if (offset == new Vector3(0.5f, 0, 0) || offset == new Vector3(-0.5f, 0, 0))
                    {
                        border.transform.eulerAngles = new Vector3(0, 90, 0);
                    }
                    border.name = "Village Border " + relative.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Changes the existing handler's tile in place through TileHandler.SwitchTile instead of
    /// spawning a new object.
    /// </summary>
    public TileHandler SwitchTile(Tile newTile, Vector2Int pos)
    {
        TileHandler tileHandler = tiles[pos.x, pos.y];
        tileHandler.SwitchTile(newTile, 0);
        return tileHandler;
    }

    public TileHandler SpawnVillage(Village village, Vector2Int pos)
    {
        TileHandler tileHandler = tiles[pos.x, pos.y];

        // Returns null without changes when the handler already references a village.
        if (tileHandler.village != null)
            return null;

        // Spawns the village interactable on the cell, then switches the cell to the village's
        // ground tile and flags it.
        GameManager.instance.SpawnInteractable(village.prefab.GetComponent<VillageController>(), tileHandler);
        TileHandler groundTile = SwitchTile(village.groundTile, pos);
        groundTile.villageOnTile = true;
        return groundTile;
    }

    /// <summary>
    /// Finds the first biome listing a tile with the same name, or null if none does.
    /// </summary>
    private Biom getBiom(Tile tile)
    {
        string tileName = tile.name;
        for (int i = 0; i < Bioms.Length; i++)
        {
            for (int j = 0; j < Bioms[i].tiles.Length; j++)
            {
                if (Bioms[i].tiles[j].name.Equals(tileName))
                {
                    //Tile found!
                    return Bioms[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Creates the tile object at local (x, 0, y) under tilesParent. If the tile allows it, the
    /// object gets a random quarter turn about Y.
    /// </summary>
    private TileHandler SpawnTile(Tile tile, Vector2Int pos)
    {
        GameObject go = new GameObject("(Tile) " + tile.name);
        go.transform.parent = tilesParent;
        go.transform.localPosition = new Vector3(pos.x, 0, pos.y);

        TileHandler t = go.AddComponent<TileHandler>();
        t.tileInfo = tile;

        if (tile.randomRotation)
        {
            go.transform.eulerAngles = new Vector3(go.transform.eulerAngles.x, Random.Range(0, 4) * 90, go.transform.eulerAngles.z);
        }
        // Writes only to next; callers that need tiles updated assign the returned handler
        // themselves.
        next[pos.x, pos.y] = t;
        currentTiles++;
        return t;
    }

    private void Clear()
    {
        // Destroys every current child of tilesParent before a new build.
        for (int i = 0; i < tilesParent.childCount; i++)
        {
            var child = tilesParent.GetChild(i);
            Destroy(child.gameObject);
        }
    }

    private bool EnoughSize()
    {
        int count = 0;
        for (int i = 0; i < Bioms.Length; i++)
        {
            count += Bioms[i].count;
        }
        // True when all biome seed counts together fit in the grid, e.g. counts 3 and 4 need at
        // least 7 cells.
        return count <= size.x * size.y;
    }
}
