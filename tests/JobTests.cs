/*
 * One test a job of shared/JOBS.md, played through the example's scenes with typed commands.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;
using static Play;

public class JobTests
{
    /// <summary>
    /// Cells are (x, z) on the 12 × 12 map, with z held in Vector2Int.y.
    /// </summary>
    static Vector2Int V(int x, int z) => new Vector2Int(x, z);

    [Fact]
    public void MainMenuStartsANewGameAndExits()
    {
        Menu();
        // New Game loads the game scene, which opens on turn 1 of 30 and sets
        // GameManager.instance.
        Run("press New Game");
        Assert.Equal("Turn 1 / 30", Text("Turn Info"));
        Assert.True(Game != null);

        Menu();
        // Exit on the main menu sets Engine.quit, which Menu resets to false beforehand.
        Run("press Exit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void StartFillsTheMapAndGivesEachPlayerASettlerUnderOpenedClouds()
    {
        New();
        Assert.Equal("Turn 1 / 30", Text("Turn Info"));
        // The game has two players, found as Player children of the GameManager, in this order.
        Assert.Equal(new[] { "Anna (Player)", "Ben (Player)" }, Players.Select(p => p.name));
        foreach (TileHandler t in Game.map.tiles) Assert.True(t != null && Game.map.getBiom(t) != null);
        foreach (Player p in Players)
        {
            Unit settler = UnitOf(p);
            Assert.IsType<Settler>(settler);
            Assert.True(Game.map.TileStandable(Cell(settler)));
            // Across all 12 × 12 cells, a player's cloud is inactive exactly where the cell lies
            // within viewDistance of that player's settler, by straight-line distance, and active
            // everywhere else.
            for (int x = 0; x < 12; x++)
            {
                for (int z = 0; z < 12; z++)
                {
                    bool inView = Vector2Int.Distance(V(x, z), Cell(settler)) <= settler.stats.viewDistance;
                    Assert.Equal(!inView, p.clouds[x, z].gameObject.activeSelf);
                }
            }
        }

        // Building again must replace the tiles, not add to them: after the wait the parent holds
        // 12 × 12 = 144 children, and every cell still has a tile and a biom.
        Game.map.Build();
        Run("wait 0.1");
        Assert.Equal(144, Game.map.tilesParent.childCount);
        foreach (TileHandler t in Game.map.tiles) Assert.True(t != null && Game.map.getBiom(t) != null);
    }

    [Fact]
    public void StartWarnsOfTwoTechnologiesOfOneName()
    {
        // Variant adds a second technology named Mining before the GameManager wakes, so the
        // start-up check sees the duplicate and logs its warning.
        Variant(game => game.technologies.Add(new Technology { name = "Mining", cost = 5 }));
        Assert.Contains("There are more than one technology with the name Mining assigned", log);
    }

    [Fact]
    public void ClickingOnesUnitSelectsItAndMarksWhereItCanGo()
    {
        // With seed 3, Anna's settler can reach (2, 3).
        New(3);
        Unit anna = UnitOf(Anna);
        // Selecting one's own settler focuses it and shows its Settle button.
        Click(Cell(anna));
        Assert.Same(anna, Anna.focus);
        Assert.True(((Settler)anna).SettleBtn.activeInHierarchy);
        Assert.Contains(V(2, 3), Highlights.Keys);
        // Every highlight is blue and lies within 2 of the settler, by straight-line distance.
        Assert.All(Highlights, h => Assert.True(h.Value && Vector2Int.Distance(h.Key, Cell(anna)) <= 2));
        // Anna moves to (2, 3) and passes the turn to Ben.
        Run("click 2 3", "wait 1", "press Next Turn");

        Unit ben = UnitOf(Ben);
        Click(Cell(ben));
        Assert.Same(ben, Ben.focus);
        // For Ben's settler, the cell Anna now holds is marked but not blue, while (3, 1) is blue.
        Assert.False(Highlights[V(2, 3)]);
        Assert.True(Highlights[V(3, 1)]);
        // Clicking the other player's unit focuses it for Ben, hides his settler's Settle button
        // and shows no highlights.
        Click(V(2, 3));
        Assert.Same(anna, Ben.focus);
        Assert.False(((Settler)ben).SettleBtn.activeInHierarchy);
        Assert.Empty(Highlights);
    }

    [Fact]
    public void ClickingAMarkedCellMovesTheUnitAndAnUnmarkedOneDropsIt()
    {
        New();
        Unit settler = UnitOf(Anna);
        // (5, 5) starts clouded for Anna.
        Assert.True(Anna.clouds[5, 5].gameObject.activeSelf);
        // The first click selects the settler at (2, 5) and the second moves it one cell to (3,
        // 5). The wait lets the move finish.
        Run("click 2 5", "click 3 5", "wait 1");
        Assert.Equal(V(3, 5), Cell(settler));
        // After the single step, moves reads 1.
        Assert.Equal(1, settler.moves);
        // The mesh has turned to a yaw of 180 degrees, to one decimal place.
        Assert.Equal(180, settler.mesh.transform.eulerAngles.y, 1);
        // From (3, 5), the cell (5, 5) is in view, so its cloud goes.
        Assert.False(Anna.clouds[5, 5].gameObject.activeSelf);
        // The unit stays selected and (4, 5) is marked for a further step.
        Assert.Contains(V(4, 5), Highlights.Keys);

        // (6, 5) is not marked, so the settler stays at (3, 5) and focus passes to the tile there.
        Run("click 6 5");
        Assert.Equal(V(3, 5), Cell(settler));
        Assert.IsType<TileHandler>(Anna.focus);
        Assert.Equal(V(6, 5), Cell(Anna.focus));
    }

    [Fact]
    public void SettlingFoundsAVillage()
    {
        New();
        // Settling at (2, 5) replaces the settler with a village on that cell, turns the tile into
        // Village Square and focuses it.
        Run("click 2 5", "press Settle", "wait 1");
        VillageController village = VillageOf(Anna);
        Assert.Null(UnitOf(Anna));
        Assert.Equal(V(2, 5), Cell(village));
        Assert.Equal("Village Square", Tile(2, 5).tileInfo.name);
        Assert.Same(Tile(2, 5), Anna.focus);
        // The village border is drawn as 12 pieces on the world canvas.
        Assert.Equal(12, Game.map.worldCanvas.transform.Cast<Transform>().Count(t => t.name.StartsWith("Village Border")));
        // Back on Anna's turn, clicking the village shows no movement highlights.
        Run("press Next Turn", "press Next Turn", "click 2 5");
        Assert.Empty(Highlights);
        // The General panel lists its texts in child order: one citizen, 5 production coins and 1
        // coin per turn.
        Assert.Equal(new[] { "1 Citizen", "5 Production Coins", "1 Coin per Turn" }, village.General.Cast<Transform>().Select(t => Text(t.name, village.General)));
    }

    [Fact]
    public void SettlingAsksFirstOnAResourceAndWarnsWithoutAVillage()
    {
        New();
        // The settler walks to the beach at (2, 7) and, after a round of turns, tries to settle
        // there. The Ocean biom has no village, so a message is logged and the settler stays.
        Run("click 2 5", "click 2 7", "wait 1", "press Next Turn", "press Next Turn", "click 2 7", "press Settle");
        Assert.Contains("Village for the biom: Ocean not assigned", log);
        Assert.NotNull(UnitOf(Anna));

        // From (2, 7) it moves to the wheat at (1, 6), where settling first asks whether to remove
        // the resource and founds nothing yet.
        Run("click 1 6", "wait 1", "press Next Turn", "press Next Turn", "click 1 6", "press Settle");
        Assert.Equal("This action will remove Wheat from this tile", Text("Question"));
        Assert.Null(VillageOf(Anna));
        // Yes confirms, and the village stands at (1, 6).
        Run("press Yes", "wait 1");
        Assert.Equal(V(1, 6), Cell(VillageOf(Anna)));
    }

    [Fact]
    public void AVillageSellsUnitsItCanAfford()
    {
        New();
        // The build menu lists the settler at a cost of 3. Right after settling the village cannot
        // pay, so its button is disabled.
        Run("click 2 5", "press Settle", "click 2 5", "press Build", "wait 0.5");
        Transform item = Find("Unit(Clone)");
        Assert.Equal(new[] { "Settler", "3" }, new[] { Text("Name", item), Text("Cost", item) });
        // The list item's icon is the first unit prefab's icon.
        Assert.Same(Game.unitPrefabs[0].icon, Find("Icon", item).GetComponent<UnityEngine.UI.Image>().sprite);
        Assert.False(Button("Unit(Clone)").interactable);

        // After a round of turns the village holds 5 production coins.
        Run("press Next Turn", "press Next Turn", "wait 1", "click 2 5", "press Build", "wait 0.5");
        VillageController village = VillageOf(Anna);
        Assert.Equal(5, village.productionCoins);
        // Buying places the settler on the village cell with moves at stats.movesPerTurn, takes
        // the 3 coins (5 − 3 = 2) and closes the build menu.
        Run("press Settler");
        Unit bought = UnitOf(Anna);
        Assert.Equal(V(2, 5), Cell(bought));
        Assert.Equal(bought.stats.movesPerTurn, bought.moves);
        Assert.Equal(2, village.productionCoins);
        Assert.False(village.BuildMenu.gameObject.activeSelf);
    }

    [Fact]
    public void NextTurnPassesToTheNextPlayerAndPaysTheVillages()
    {
        New();
        // Anna settles and researches Farming and Milling, and Cancel closes the research tree.
        Run("click 2 5", "press Settle", "press Research", "press Farming", "press Yes", "press Milling", "press Yes", "key Cancel");
        VillageController village = VillageOf(Anna);
        // The turn passes to Ben and only his UI is shown. The counter still reads turn 1 until
        // play comes back to Anna.
        Run("press Next Turn");
        Assert.Same(Ben, Game.currentPlayer);
        Assert.False(Anna.UI.activeSelf);
        Assert.True(Ben.UI.activeSelf);
        Assert.Equal("Turn 1 / 30", Text("Turn Info"));
        Assert.Equal(2, village.productionCoins);
        Unit ben = UnitOf(Ben);
        Click(Cell(ben));
        // Ben's settler steps to a marked cell, so its moves are no longer 0.
        Click(Highlights.Keys.First());
        Assert.NotEqual(0, ben.moves);

        // Back on Anna's turn, the turn number rises to 2 and the village is paid, going from 2 to
        // 5.
        Run("press Next Turn");
        Assert.Same(Anna, Game.currentPlayer);
        Assert.Equal("Turn 2 / 30", Text("Turn Info"));
        Assert.Equal(5, village.productionCoins);
        // Two coins appear across the tiles at (3, 4) and (1, 6).
        Assert.Equal(2, Tile(3, 4).transform.Cast<Transform>().Concat(Tile(1, 6).transform.Cast<Transform>()).Count(t => t.name == "Coin(Clone)"));
        // With Farming and Milling researched, the wheat tile at (1, 6) carries an info sign.
        Assert.NotNull(Tile(1, 6).InfoSign);
        // When Ben's turn comes again, his settler's moves are back at 0.
        Run("press Next Turn");
        Assert.Equal(0, ben.moves);
    }

    [Fact]
    public void BuildingOnAResourceTileSpendsCoinsAndSwitchesIt()
    {
        New();
        Run("click 2 5", "press Settle", "press Research", "press Farming", "press Yes", "press Milling", "press Yes", "key Cancel");
        // Clicking the wheat tile puts a frame on it.
        Run("press Next Turn", "press Next Turn", "wait 1", "click 1 6");
        Assert.NotNull(Find("Tile Frame(Clone)", Tile(1, 6).transform));
        Run("press Build Option");
        // The build option asks before spending: a mill costs 2 production coins.
        Assert.Equal("Build Mill for 2 Production Coins?", Text("Question"));
        Run("press Yes");
        // The cost is taken at once (5 − 2 = 3), but the tile only becomes a Mill after the wait.
        // The resource panel closes.
        Assert.Equal(3, VillageOf(Anna).productionCoins);
        Assert.Equal("Wheat", Tile(1, 6).tileInfo.name);
        Run("wait 1");
        Assert.Equal("Mill", Tile(1, 6).tileInfo.name);
        Assert.False(Game.GlobalUI.RecourceUI.activeSelf);
    }

    [Fact]
    public void ResearchOpensNodesInOrderAndRecordsTheTechnology()
    {
        New();
        Run("press Research");
        Transform tree = Find("ResearchUI", Anna.UI.transform);
        Assert.True(tree.gameObject.activeSelf);
        // At first Farming and Mining can be pressed, while Start and Milling cannot.
        Assert.Equal(new[] { false, true, false, true }, new[] { "Start", "Farming", "Milling", "Mining" }.Select(n => Button(n, tree).interactable));
        Run("press Farming");
        Assert.Equal("Research Farming for 1 Production Coins?", Text("Question"));
        Run("press Yes");
        // Research is recorded per player, so Ben does not get Farming.
        Assert.True(Anna.IsResearched(Technology.ByName("Farming")));
        Assert.False(Ben.IsResearched(Technology.ByName("Farming")));
        // Researching Farming opens Milling and gives the Farming node a color unlike the
        // unresearched Mining.
        Assert.True(Button("Milling", tree).interactable);
        Assert.NotEqual(Button("Mining", tree).colors.normalColor, Button("Farming", tree).colors.normalColor);
        // Cancel closes the tree without opening the pause menu.
        Run("key Cancel");
        Assert.False(tree.gameObject.activeSelf);
        Assert.False(Game.GlobalUI.pauseMenu.activeSelf);
    }

    [Fact]
    public void CancelTogglesThePauseMenuUnlessAnotherMenuIsOpen()
    {
        New();
        GameObject pause = Game.GlobalUI.pauseMenu;
        // With nothing open, Cancel shows the pause menu and Continue hides it.
        Run("key Cancel");
        Assert.True(pause.activeSelf);
        Run("press Continue");
        Assert.False(pause.activeSelf);
        // While the research question is open, Cancel never brings up the pause menu, however
        // often it is pressed.
        Run("press Research", "press Farming", "key Cancel");
        Assert.False(pause.activeSelf);
        Run("key Cancel", "key Cancel");
        Assert.False(pause.activeSelf);
        // Once No dismisses the question, Cancel opens the pause menu again, and its Exit quits.
        Run("press No", "key Cancel");
        Assert.True(pause.activeSelf);
        Run("press Exit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void TheCameraPansZoomsAndFollowsWithinItsLimits()
    {
        New();
        Transform cam = Camera.main.transform;
        CameraHandler handler = cam.GetComponent<CameraHandler>();
        Vector3 start = cam.position;
        // Holding Horizontal for 0.1 s pans right without changing height.
        Run("key Horizontal 1", "wait 0.1", "key Horizontal 0");
        Assert.True(cam.position.x > start.x);
        Assert.Equal(start.y, cam.position.y, 3);
        // A far drag clamps x to the lower bound. A far scroll in or out clamps height to minZoom
        // or maxZoom, within 0.1.
        Run("drag 5000 0");
        Assert.Equal(handler.BoundsX[0], cam.position.x, 3);
        Run("scroll 100");
        Assert.InRange(cam.position.y, handler.minZoom - 0.1f, handler.minZoom + 0.1f);
        Run("scroll -100");
        Assert.InRange(cam.position.y, handler.maxZoom - 0.1f, handler.maxZoom + 0.1f);

        // With touch input on, the opposite drag clamps x to the upper bound.
        Run("touch on", "drag -5000 0");
        Assert.Equal(handler.BoundsX[1], cam.position.x, 3);
        float y = cam.position.y;
        // Under touch, a scroll of 5 lowers the camera by 0.5 × √3 / 2 ≈ 0.433.
        Run("scroll 5");
        Assert.Equal(y - 0.5f * Mathf.Sqrt(3) / 2, cam.position.y, 2);
        // After zooming out with touch off, the test turns touch on, selects the settler and waits
        // 3 s for the camera to follow it.
        Run("touch off", "scroll -10", "touch on", "click 2 5", "wait 3");
        Assert.Same(UnitOf(Anna), Anna.focus);
        Vector3 unit = UnitOf(Anna).mesh.transform.position;
        // The camera's x matches the unit's position minus 5 units along the camera's forward
        // direction, to one decimal place.
        Assert.Equal((unit - cam.TransformDirection(new Vector3(0, 0, 5))).x, cam.position.x, 1);
    }

    [Fact]
    public void TheWorldMoves()
    {
        New();
        TileHandler water = Game.map.tiles.Cast<TileHandler>().First(t => t.tileInfo.name == "Water");
        // Snapshots to compare after 0.2 s: the water tile's mesh and the far cloud's mesh. The
        // fourth tile prefab of the first biom, an info sign and a coin sent from the origin
        // toward x = 4 are also added.
        Vector3[] before = water.GetComponentInChildren<MeshFilter>().mesh.vertices;
        Transform cloud = Anna.clouds[11, 11].transform;
        Vector3[] cloudBefore = cloud.GetComponent<MeshFilter>().mesh.vertices;
        Transform sails = Object.Instantiate(Game.map.Bioms[0].tiles[3].tilePrefab, water.transform).transform.GetChild(0);
        Transform sign = Object.Instantiate(Game.InfoSign, water.transform).transform.GetChild(0);
        CoinHandler coin = Object.Instantiate(Game.CoinPrefab, water.transform).GetComponent<CoinHandler>();
        coin.transform.position = Vector3.zero;
        coin.targetPos = new Vector3(4, 0, 0);
        coin.StartMoving();
        cloud.GetComponent<CloudController>().Open();
        Run("wait 0.2");
        // Water and cloud vertices move, the sails turn and the sign leaves its rest height.
        Assert.NotEqual(before.Select(v => v.y), water.GetComponentInChildren<MeshFilter>().mesh.vertices.Select(v => v.y));
        Assert.NotEqual(cloudBefore.Select(v => v.y), cloud.GetComponent<MeshFilter>().mesh.vertices.Select(v => v.y));
        Assert.NotEqual(0, sails.eulerAngles.x);
        Assert.NotEqual(-0.1f, sign.localPosition.y);
        // Partway along, the coin is above 0.3 and past x = 1 on its way to 4, and the opening
        // cloud has shrunk but not vanished.
        Assert.True(coin.transform.position.y > 0.3f && coin.transform.position.x > 1);
        Assert.InRange(cloud.localScale.x, 0.01f, 0.99f);
        // After 0.6 s in all, the cloud is deactivated and the coin is gone. Unity's == reports a
        // destroyed object as null.
        Run("wait 0.4");
        Assert.False(cloud.gameObject.activeSelf);
        Assert.True(coin == null);
        Find("Post Processing").GetComponent<UnityEngine.Rendering.Volume>().profile.TryGet(out DepthOfField dof);
        // Depth of field focuses at 1.4 times the camera's height.
        Assert.Equal(Camera.main.transform.position.y * 1.4f, dof.focusDistance.value, 3);
    }

    [Fact]
    public void MenusAndButtonsMoveWhenUsed()
    {
        New();
        Run("click 2 5", "press Settle", "click 2 5", "press Build", "wait 0.3");
        Transform menu = VillageOf(Anna).BuildMenu;
        Vector3 open = menu.position;
        // The opened build menu reaches full scale within the wait.
        Assert.Equal(1, menu.localScale.x, 3);
        // Closing shrinks it to scale 0 at x = 0, and reopening returns it to where it opened.
        Run("press Close", "wait 0.3");
        Assert.Equal(0, menu.localScale.x, 3);
        Assert.Equal(0, menu.position.x, 3);
        Run("press Build", "wait 0.3");
        Assert.Equal(open.x, menu.position.x, 3);

        Transform next = Find("Next Turn");
        Run("press Next Turn");
        // Pressing Next Turn briefly shrinks its button to between 0.95 and 0.999 of its size
        // before it returns to 1.
        Assert.InRange(next.localScale.x, 0.95f, 0.999f);
        Run("wait 0.3");
        Assert.Equal(1, next.localScale.x, 3);
        // SetScale tweens the button to the new scale within 0.3 s.
        next.GetComponent<TweanHandler>().SetScale(2);
        Run("wait 0.3");
        Assert.Equal(2, next.localScale.x, 3);
    }
}
