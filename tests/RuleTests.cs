/*
 * The rules the jobs rest on: path finding, map building, affordability and moves.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class RuleTests
{
    static Vector2Int V(int x, int z) => new Vector2Int(x, z);

    // A map from rows of '.' (standable) and '#' (not), the first row at z = 0; it never wakes.
    static MapController Map(params string[] rows)
    {
        GameObject go = new GameObject("Test Map");
        go.SetActive(false);
        MapController map = go.AddComponent<MapController>();
        // rows[z][x] is the cell (x, z), so the map is as wide as a row and as deep as the number
        // of rows.
        map.size = V(rows[0].Length, rows.Length);
        map.tiles = new TileHandler[map.size.x, map.size.y];
        for (int x = 0; x < map.size.x; x++)
        {
            for (int z = 0; z < map.size.y; z++)
            {
                GameObject tile = new GameObject("Tile");
                tile.transform.SetParent(go.transform, false);
                map.tiles[x, z] = tile.AddComponent<TileHandler>();
                // Each tile gets its own fresh Tile asset, which sets only standable.
                map.tiles[x, z].tileInfo = ScriptableObject.CreateInstance<Tile>();
                map.tiles[x, z].tileInfo.standable = rows[z][x] == '.';
            }
        }
        return map;
    }

    [Fact]
    public void PathfinderWalksAroundWallsFromStartToGoalAndCostsItsSteps()
    {
        Menu();
        // The middle row is walled from x = 1 to 3, so the path from (0, 1) to (4, 1) must go
        // round through row 0 or row 2.
        MapController map = Map(".....", ".###.", ".....");
        Pathfinder finder = new Pathfinder(map);

        Stack<Vector2Int> path = finder.FindPath(V(0, 1), V(4, 1));
        // ToArray reads the stack from the top, so the first element is the start and the last is
        // the goal.
        Vector2Int[] steps = path.ToArray();
        Assert.Equal(V(0, 1), steps.First());
        Assert.Equal(V(4, 1), steps.Last());
        float length = 0;
        for (int i = 1; i < steps.Length; i++)
        {
            Assert.True(map.TileStandable(steps[i]));
            // Each step goes to a standable neighbor, either straight (1) or diagonal (√2 ≈
            // 1.414).
            Assert.InRange(Vector2Int.Distance(steps[i - 1], steps[i]), 1, 1.5f);
            length += Vector2Int.Distance(steps[i - 1], steps[i]);
        }
        // totalCost sums those step lengths and empties the stack it is given.
        Assert.Equal(length, finder.totalCost(path), 4);
        Assert.Empty(path);

        // A straight run of two steps costs 2, and one diagonal step costs √2.
        Assert.Equal(2, finder.totalCost(finder.FindPath(V(0, 0), V(2, 0))), 4);
        Assert.Equal(Mathf.Sqrt(2), finder.totalCost(finder.FindPath(V(0, 1), V(1, 2))), 4);
        // A start or a goal on a wall gives null.
        Assert.Null(finder.FindPath(V(2, 1), V(0, 0)));
        Assert.Null(finder.FindPath(V(0, 0), V(2, 1)));

        // A wall down x = 3 that is open only at z = 4 still lets a path through the gap.
        Assert.NotNull(new Pathfinder(Map("...#...", "...#...", "...#...", "...#...", ".......")).FindPath(V(0, 0), V(6, 0)));
        // A start walled in on all eight sides gives null even though the goal is open.
        Assert.Null(new Pathfinder(Map("###..", "#.#..", "###..")).FindPath(V(1, 1), V(4, 0)));
    }

    [Fact]
    public void BuiltMapsSpaceTheirResourcesAndEdgeTheOceanWithBeach()
    {
        New();
        TileHandler[,] tiles = Game.map.tiles;
        // Each placed Wheat or Iron tile keeps at least that tile's distance from every other tile
        // of the same kind.
        foreach (string resource in new[] { "Wheat", "Iron" })
        {
            Tile tile = Game.map.Bioms.SelectMany(b => b.tiles).First(t => t.name == resource);
            List<TileHandler> placed = tiles.Cast<TileHandler>().Where(t => t.tileInfo == tile).ToList();
            Assert.NotEmpty(placed);
            foreach (TileHandler a in placed)
            {
                Assert.All(placed.Where(b => b != a), b => Assert.True(Vector2Int.Distance(Cell(a), Cell(b)) >= tile.distance));
            }
        }
        // Water and Beach both count as ocean.
        bool Ocean(int x, int z) => tiles[x, z].tileInfo.name == "Water" || tiles[x, z].tileInfo.name == "Beach";
        for (int x = 0; x < 12; x++)
        {
            for (int z = 0; z < 12; z++)
            {
                if (!Ocean(x, z)) continue;
                bool edge = false;
                // An ocean cell is an edge when any in-bounds cell among its eight neighbors is
                // land. Edge cells must be Beach and no other ocean cell may be.
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        if (x + i >= 0 && x + i < 12 && z + j >= 0 && z + j < 12 && !Ocean(x + i, z + j)) edge = true;
                    }
                }
                Assert.Equal(edge, tiles[x, z].tileInfo.name == "Beach");
            }
        }
    }

    [Fact]
    public void AMapTooSmallForItsBiomesThrows()
    {
        Menu();
        GameObject go = new GameObject("Small Map");
        go.SetActive(false);
        MapController map = go.AddComponent<MapController>();
        map.size = V(2, 2);
        map.Bioms = new[] { ScriptableObject.CreateInstance<Biom>() };
        map.Bioms[0].count = 5;
        // Activation happens only after size and bioms are set, so waking sees one biom asking for
        // 5 cells on a 2 × 2 = 4 cell map.
        go.SetActive(true);
        // The thrown exception ends up in the captured log.
        Assert.Contains("Exception: The size of the map is to small to fit the amount of bioms!", log);
    }

    [Fact]
    public void AResourceIsAffordableOnlyWhenResearchedAndPaidForAndOffersItsBuildOnlyInFocus()
    {
        New();
        // Anna settles and a round passes. Then the wheat at (1, 6) is focused, followed by the
        // village at (2, 5).
        Run("click 2 5", "press Settle", "press Next Turn", "press Next Turn", "click 1 6", "click 2 5");
        TileHandler wheat = Tile(1, 6);
        // Without Farming and Milling the wheat is not affordable.
        Assert.False(wheat.IsAffordable());
        Run("press Research", "press Farming", "press Yes", "press Milling", "press Yes");
        // With both researched and the coins to pay, the wheat becomes affordable and gains an
        // info sign. The resource panel stays closed while the village has focus.
        Assert.True(wheat.IsAffordable());
        Assert.NotNull(wheat.InfoSign);
        Assert.False(Game.GlobalUI.RecourceUI.activeSelf);

        // Spending 4 coins leaves too few, so after a frame the sign is removed. A destroyed
        // object compares equal to null.
        VillageOf(Anna).SubtractCost(4);
        Run("wait 0.1");
        Assert.False(wheat.IsAffordable());
        Assert.True(wheat.InfoSign == null);
    }

    [Fact]
    public void AUnitWithoutMovesLeftStaysAndCannotSettle()
    {
        New();
        Unit settler = UnitOf(Anna);
        // Two steps to (2, 7) leave moves at 2, with no highlights and no Settle button.
        Run("click 2 5", "click 2 7", "wait 1");
        Assert.Equal(2, settler.moves);
        Assert.Empty(Highlights);
        Assert.False(((Settler)settler).SettleBtn.activeSelf);
        // A click on (2, 6) then moves nothing and only focuses that tile.
        Run("click 2 6");
        Assert.Equal(V(2, 7), Cell(settler));
        Assert.IsType<TileHandler>(Anna.focus);

        // A full round resets moves to 0 and brings the Settle button back.
        Run("press Next Turn", "press Next Turn");
        Assert.Equal(0, settler.moves);
        Assert.True(((Settler)settler).SettleBtn.activeSelf);
    }
}
