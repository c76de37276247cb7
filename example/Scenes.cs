/*
 * Builds the two scenes the game loads, "MainMenu" and "GameScene", as Unity would load them from
 * scene and prefab files: objects by the names the code looks up, prefabs under an inactive holder,
 * serialized fields set before any Awake, button wiring as persistent calls, the data assets, and
 * blank placeholder art (box meshes, empty sprites).
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public static class Scenes
{
    // The letter the text screen shows for each tile.
    public static readonly Dictionary<string, char> Symbols = new Dictionary<string, char>
    {
        { "Grass", 'g' }, { "Forest", 'f' }, { "Wheat", 'w' }, { "Mill", 'm' }, { "Village Square", 'v' },
        { "Hills", 'h' }, { "Rock", 'r' }, { "Iron", 'i' }, { "Mine", 'n' }, { "Water", 'o' }, { "Beach", 'b' },
    };

    /// <summary>
    /// This must run before any LoadScene, since Engine builds a pending scene by looking its name
    /// up in this table.
    /// </summary>
    public static void Register()
    {
        Engine.AddScene("MainMenu", MainMenu);
        Engine.AddScene("GameScene", GameScene);
    }

    static void MainMenu()
    {
        // The canvas carries the menu manager, and the two buttons call its NewGame and Exit
        // methods by name.
        GameObject canvas = New("Main Menu", null, typeof(Canvas), typeof(MainMenuManager));
        MainMenuManager menu = canvas.GetComponent<MainMenuManager>();
        Text("Title", canvas.transform, "Main Menu");
        Button("New Game", canvas.transform, menu, "NewGame");
        Button("Exit", canvas.transform, menu, "Exit");
    }

    public static void GameScene()
    {
        // Prefabs are built under this holder, which is switched off so the engine neither wakes
        // nor updates them. A clone copies only the prefab's own active flag, so copies placed
        // elsewhere do run.
        Transform prefabs = New("Prefabs", null).transform;
        prefabs.gameObject.SetActive(false);

        GameObject cam = New("Main Camera", null, typeof(Camera), typeof(CameraHandler));
        // The MainCamera tag lets Camera.main find this camera; the host projects clicked cells
        // through it.
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(6, 9, -1.5f);
        cam.transform.eulerAngles = new Vector3(60, 0, 0);
        cam.GetComponent<CameraHandler>().minZoom = 4;
        cam.GetComponent<CameraHandler>().maxZoom = 12;
        New("EventSystem", null, typeof(EventSystem));
        // The host finds this object by name and reads the DepthOfField override added to its
        // profile.
        GameObject post = New("Post Processing", null, typeof(Volume), typeof(PostProcessHandler));
        post.GetComponent<Volume>().profile = ScriptableObject.CreateInstance<VolumeProfile>();
        post.GetComponent<Volume>().profile.components.Add(ScriptableObject.CreateInstance<DepthOfField>());

        GlobalUIHandler globalUI = GlobalUI();

        MapController map = New("Map", null, typeof(MapController)).GetComponent<MapController>();
        // The map is 12 by 12 cells, so the map view and click coordinates run from 0 to 11 on
        // each axis.
        map.size = new Vector2Int(12, 12);
        map.worldCanvas = New("World Canvas", map.transform, typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
        // The canvas is turned 90 degrees about x so it lies flat over the ground. Highlight
        // clones placed under it are what the map view marks with + and x.
        map.worldCanvas.transform.eulerAngles = new Vector3(90, 0, 0);
        map.tilesParent = New("Tiles", map.transform).transform;
        // The half-cell offset puts tile centres at x + 0.5 and z + 0.5, the same points the host
        // projects when a cell is clicked.
        map.tilesParent.localPosition = new Vector3(0.5f, 0, 0.5f);
        // Highlight and borderPrefab are private serialized fields, so they go through Set, and
        // these strings must match the field names exactly.
        Set(map, "Highlight", New("Highlight", prefabs, typeof(RectTransform), typeof(Image)));
        Set(map, "borderPrefab", New("Border", prefabs, typeof(RectTransform), typeof(Image)));
        map.Bioms = Bioms(prefabs);

        GameManager game = New("GameManager", null, typeof(GameManager)).GetComponent<GameManager>();
        game.playerNames = new[] { "Anna", "Ben" };
        game.map = map;
        game.GlobalUI = globalUI;
        // This is wired here rather than in GlobalUI because the GameManager did not exist there
        // yet. The button already carries a pulse listener added in GlobalUI.
        globalUI.transform.Find("Next Turn").GetComponent<Button>().onClick.AddPersistentListener(game, "NextTurn");
        game.PlayerPrefab = PlayerPrefab(prefabs);
        // The GameManager is given one unit prefab, the settler.
        Set(game, "prefabs", new List<Unit> { SettlerPrefab(prefabs) });
        // These names match the requiredTechnology of Mill and Mine and the technologyName of the
        // research nodes.
        Set(game, "_technologies", new List<Technology>
        {
            new Technology { name = "Farming", cost = 1 },
            new Technology { name = "Milling", cost = 2 },
            new Technology { name = "Mining", cost = 2 },
        });
        // The info sign prefab gets its motion values here; its icon sits on a Pivot child.
        game.InfoSign = New("Info Sign", prefabs, typeof(InfoSignHandler));
        InfoSignHandler sign = game.InfoSign.GetComponent<InfoSignHandler>();
        sign.verticalSpeed = 1;
        sign.verticalOffset = 0.1f;
        sign.rotationSpeed = 0.5f;
        New("Icon", New("Pivot", sign.transform).transform, typeof(SpriteRenderer));
        game.TileFrame = New("Tile Frame", prefabs, typeof(SpriteRenderer));
        game.ButtonPrefab = New("Build Option", prefabs, typeof(RectTransform), typeof(Button));
        New("Icon", game.ButtonPrefab.transform, typeof(RectTransform), typeof(Image));
        // The coin is a 0.2 by 0.05 box whose bottom at -0.025 centres it vertically on its
        // origin.
        game.CoinPrefab = Model("Coin", prefabs, Box(0.2f, 0.05f, 0.2f, -0.025f), Vector3.zero, false);
        CoinHandler coin = game.CoinPrefab.AddComponent<CoinHandler>();
        coin.duration = 0.4f;
        coin.axis = Vector3.up;
        coin.rotationSpeed = 10;
    }

    static GlobalUIHandler GlobalUI()
    {
        GameObject ui = New("Global UI", null, typeof(Canvas), typeof(GlobalUIHandler));
        GlobalUIHandler handler = ui.GetComponent<GlobalUIHandler>();
        Set(handler, "turnInfo", Text("Turn Info", ui.transform, ""));
        Button next = Button("Next Turn", ui.transform, null, null);
        TweanHandler pulse = next.gameObject.AddComponent<TweanHandler>();
        next.onClick.AddPersistentListener(pulse, "ScaleInOut", 0.95f);
        handler.pauseMenu = New("Pause Menu", ui.transform);
        handler.pauseMenu.SetActive(false);
        Button("Continue", handler.pauseMenu.transform, handler, "Continue");
        Button("Settings", handler.pauseMenu.transform, handler, "Settings");
        Button("Exit", handler.pauseMenu.transform, handler, "Exit");
        handler.RecourceUI = New("Resource UI", ui.transform);
        handler.RecourceUI.SetActive(false);
        New("Buttons", handler.RecourceUI.transform);
        return handler;
    }

    static Biom[] Bioms(Transform prefabs)
    {
        // One ground mesh is shared by every plain tile: 0.2 thick, with its top at y = 0.
        Mesh ground = Box(1, 0.2f, 1, -0.2f);
        // Each tile's prefab is a model named after the tile, placed under the prefab holder;
        // coins defaults to 0.
        Tile Plain(string name, bool standable, int prop, int coins = 0) => NewTile(name, Model(name + " Tile", prefabs, ground, Vector3.zero, false), standable, prop, coins);

        Tile village = Plain("Village Square", true, 0);
        Tile mill = Plain("Mill", true, 0, 3);
        // The sails, a child of the mill tile's model, turn at 10 rpm.
        Model("Sails", mill.tilePrefab.transform, Box(0.6f, 0.6f, 0.05f, 0.3f), Vector3.zero, false).AddComponent<Rotate>().rpm = 10;
        Tile mine = Plain("Mine", true, 0, 3);
        // Mill and Mine stay out of map generation. They cost 2 and 3, need Milling and Mining,
        // and appear as the modifications of Wheat and Iron.
        foreach (Tile t in new[] { mill, mine })
        {
            t.productionCost = t == mill ? 2 : 3;
            t.requiredTechnology = t == mill ? "Milling" : "Mining";
            t.inMapGeneration = false;
        }
        // Wheat and Iron become resources with countPerHoundred 5 and 4 and distance 3 each, each
        // with a single modification: the mill or the mine.
        Tile wheat = Resource(Plain("Wheat", true, 0, 1), 5, 3, mill);
        Tile iron = Resource(Plain("Iron", true, 0, 1), 4, 3, mine);
        Tile water = Plain("Water", false, 1);
        WaterSurface surface = water.tilePrefab.AddComponent<WaterSurface>();
        surface.power = 0.05f;
        surface.scale = 0.5f;
        Tile beach = Plain("Beach", true, 0);

        // One Village asset serves both Grassland and Mountains; its ground tile is the village
        // square.
        Village villageAsset = ScriptableObject.CreateInstance<Village>();
        villageAsset.name = "Village";
        villageAsset.prefab = VillagePrefab(prefabs);
        villageAsset.groundTile = village;
        // There are three biomes with counts 3, 2 and 2. Only Ocean has a border tile (the beach)
        // and no village, and only Grassland lists the village square among its tiles.
        return new[]
        {
            NewBiom("Grassland", 3, villageAsset, null, Plain("Grass", true, 6), Plain("Forest", true, 3, 1), wheat, mill, village),
            NewBiom("Mountains", 2, villageAsset, null, Plain("Hills", true, 5, 1), Plain("Rock", false, 2), iron, mine),
            NewBiom("Ocean", 2, null, beach, water, beach),
        };
    }

    static Tile NewTile(string name, GameObject model, bool standable, int prop, int coins = 0)
    {
        Tile t = ScriptableObject.CreateInstance<Tile>();
        t.name = name;
        t.tilePrefab = model;
        t.standable = standable;
        t.prop = prop;
        t.productionCoinsPerTurn = coins;
        // A tile starts with an empty modifications array rather than null; Resource replaces it
        // for resource tiles.
        t.modifications = new Tile[0];
        return t;
    }

    static Tile Resource(Tile t, float countPerHoundred, int distance, Tile modification)
    {
        t.IsRecource = true;
        t.advanced = true;
        t.countPerHoundred = countPerHoundred;
        t.distance = distance;
        t.modifications = new[] { modification };
        // The icon is a blank Sprite named after the tile.
        t.recourceIcon = new Sprite { name = t.name + " Icon" };
        return t;
    }

    static Biom NewBiom(string name, int count, Village village, Tile border, params Tile[] tiles)
    {
        Biom b = ScriptableObject.CreateInstance<Biom>();
        b.name = name;
        b.count = count;
        b.village = village;
        b.borderTile = border;
        b.tiles = tiles;
        return b;
    }

    static Player PlayerPrefab(Transform prefabs)
    {
        Player player = New("Player", prefabs, typeof(Player)).GetComponent<Player>();
        // The player prefab carries its own UI canvas, with a research panel and a permission
        // prompt.
        player.UI = New("UI", player.transform, typeof(RectTransform), typeof(Canvas));
        Transform ui = player.UI.transform;
        GameObject research = New("ResearchUI", ui, typeof(RectTransform));
        research.AddComponent<ResearchMenu>().arrowPrefab = New("Arrow", prefabs, typeof(RectTransform), typeof(Image));
        // The research panel stays hidden until this button calls SetActive(true) on it.
        Button("Research", ui, research, "SetActive", true);
        research.SetActive(false);
        // In the research tree, Start leads to Farming and Mining, and Farming leads to Milling.
        // The Start node names no technology.
        ResearchNodeHandler start = Node("Start", "", research.transform, new Vector3(-200, 0, 0));
        ResearchNodeHandler farming = Node("Farming", "Farming", research.transform, new Vector3(0, 60, 0), start);
        Node("Milling", "Milling", research.transform, new Vector3(200, 60, 0), farming);
        Node("Mining", "Mining", research.transform, new Vector3(0, -60, 0), start);

        PermissionMenuHandler ask = New("AskPermissionUI", ui, typeof(RectTransform), typeof(PermissionMenuHandler)).GetComponent<PermissionMenuHandler>();
        GameObject prompt = New("Prompt", ask.transform, typeof(RectTransform));
        // The prompt starts hidden. Yes calls OnPermissionGiven on the handler, while No only
        // hides the prompt again.
        prompt.SetActive(false);
        ask.label = Text("Question", prompt.transform, "");
        Button("Yes", prompt.transform, ask, "OnPermissionGiven");
        Button("No", prompt.transform, prompt, "SetActive", false);

        // Clouds go under this child, which is shifted half a cell like the tiles and lifted 0.3.
        New("CloudParent", player.transform).transform.localPosition = new Vector3(0.5f, 0.3f, 0.5f);
        player.CloudPrefab = Model("Cloud", prefabs, Box(1, 0.3f, 1, 0), Vector3.zero, false);
        player.CloudPrefab.AddComponent<CloudController>().power = 0.1f;
        return player;
    }

    static ResearchNodeHandler Node(string label, string technology, Transform parent, Vector3 position, params ResearchNodeHandler[] previous)
    {
        GameObject go = New(label, parent, typeof(RectTransform), typeof(Button), typeof(ResearchNodeHandler));
        go.transform.localPosition = position;
        Text("Label", go.transform, label);
        ResearchNodeHandler node = go.GetComponent<ResearchNodeHandler>();
        // The params array is copied into a fresh list, so a node with no predecessors gets an
        // empty list.
        node.previous = new List<ResearchNodeHandler>(previous);
        node.technologyName = technology;
        return node;
    }

    static Settler SettlerPrefab(Transform prefabs)
    {
        Settler settler = New("Settler", prefabs, typeof(Settler)).GetComponent<Settler>();
        settler.cameraTarget = true;
        settler.icon = new Sprite { name = "Settler Icon" };
        settler.stats = ScriptableObject.CreateInstance<UnitStats>();
        settler.stats.fpt = 2;
        settler.stats.movesPerTurn = 2;
        settler.stats.cost = 3;
        settler.stats.viewDistance = 2;
        // The box spans -0.25 to 0.25 in y, and the 0.25 lift puts its bottom at y 0, half a cell
        // in on x and z; its collider shares the mesh.
        Model("Mesh", settler.transform, Box(0.4f, 0.5f, 0.4f, -0.25f), new Vector3(0.5f, 0.25f, 0.5f), true);
        GameObject canvas = New("Canvas", settler.transform, typeof(RectTransform), typeof(Canvas));
        Button settle = Button("Settle", canvas.transform, null, null);
        // This is wired after the button exists because the argument passed to OnAction is the
        // Settle button itself.
        settle.onClick.AddPersistentListener(settler, "OnAction", settle);
        settler.SettleBtn = settle.gameObject;
        return settler;
    }

    static GameObject VillagePrefab(Transform prefabs)
    {
        VillageController village = New("Village", prefabs, typeof(VillageController)).GetComponent<VillageController>();
        // The box spans -0.3 to 0.3 in y, and the 0.3 lift puts its bottom on the ground.
        Model("Mesh", village.transform, Box(0.8f, 0.6f, 0.8f, -0.3f), new Vector3(0, 0.3f, 0), true);
        Transform canvas = New("Canvas", village.transform, typeof(RectTransform), typeof(Canvas)).transform;
        village.General = New("General", canvas, typeof(RectTransform)).transform;
        // The three labels start empty.
        foreach (string label in new[] { "Citizens", "Production", "Per Turn" }) Text(label, village.General, "");
        village.BuildMenu = New("BuildMenu", canvas, typeof(RectTransform), typeof(BuildMenuHandler)).transform;
        village.BuildMenu.localPosition = new Vector3(300, 0, 0);
        New("Content", New("Viewport", village.BuildMenu, typeof(RectTransform)).transform, typeof(RectTransform));
        Button("Close", village.BuildMenu, village.BuildMenu.GetComponent<BuildMenuHandler>(), "FadeOut");
        // The build menu starts hidden. Close calls its FadeOut, and Build carries two listeners,
        // one activating it and one calling FadeIn.
        village.BuildMenu.gameObject.SetActive(false);
        Button build = Button("Build", canvas, village.BuildMenu.gameObject, "SetActive", true);
        build.onClick.AddPersistentListener(village.BuildMenu.GetComponent<BuildMenuHandler>(), "FadeIn");
        village.BuildBtn = build.transform;

        UnitMenuItemHandler item = New("Unit", prefabs, typeof(RectTransform), typeof(Button), typeof(UnitMenuItemHandler)).GetComponent<UnitMenuItemHandler>();
        // The unit menu item prefab starts non-interactable.
        item.GetComponent<Button>().interactable = false;
        item.icon = New("Icon", item.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        item.label = Text("Name", item.transform, "");
        item.coinLabel = Text("Cost", item.transform, "");
        village.UnitMenuItemPrefab = item.gameObject;
        return village.gameObject;
    }

    static GameObject New(string name, Transform parent, params Type[] types)
    {
        GameObject go = new GameObject(name, types);
        // With worldPositionStays false, local position, rotation and scale stay as set. A null
        // parent leaves the object at the top level.
        go.transform.SetParent(parent, false);
        return go;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        TextMeshProUGUI t = New(name, parent, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    // A button wired to target.method(argument), as a scene holds it.
    static Button Button(string name, Transform parent, UnityEngine.Object target, string method, object argument = null)
    {
        Button b = New(name, parent, typeof(RectTransform), typeof(Button)).GetComponent<Button>();
        // With a null target no listener is added, so the caller can wire the button afterwards.
        if (target != null) b.onClick.AddPersistentListener(target, method, argument);
        return b;
    }

    // Placeholder art: a box mesh of the given size whose bottom lies at y0.
    static Mesh Box(float x, float y, float z, float y0)
    {
        var v = new List<Vector3>();
        foreach (float a in new[] { -x / 2, x / 2 })
            foreach (float b in new[] { y0, y0 + y })
                foreach (float c in new[] { -z / 2, z / 2 }) v.Add(new Vector3(a, b, c));
        return new Mesh { vertices = v.ToArray() };
    }

    static GameObject Model(string name, Transform parent, Mesh mesh, Vector3 position, bool collider)
    {
        GameObject go = New(name, parent, typeof(MeshFilter), typeof(MeshRenderer));
        go.transform.localPosition = position;
        go.GetComponent<MeshFilter>().sharedMesh = mesh;
        if (collider) go.AddComponent<MeshCollider>().sharedMesh = mesh;
        return go;
    }

    // Sets a private serialized field, as Unity's loader does.
    static void Set(object target, string field, object value)
    {
        // Only private instance fields declared on the target's own class are found. A misspelt
        // name, or a field declared on a base class, gives null here, and the call throws
        // NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
