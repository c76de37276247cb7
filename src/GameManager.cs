/*
 * Runs the match as a scene-wide singleton. On Start it builds the map, creates the pathfinder
 * over it and spawns one player per configured name, each starting with a Settler on a random
 * standable tile. Turns rotate through the players array. Each NextTurn call runs the new current
 * player's StartTurn and then every interactable registered on OnStartTurn. Units are parented
 * under their owning player, and the position lookups search those children by exact world
 * position on the x/z grid.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public delegate void StartTurn();
    /// <summary>
    /// Raised at the end of NextTurn; interactables join through AddNextTurnCallback and leave
    /// again when destroyed.
    /// </summary>
    public event StartTurn OnStartTurn;

    public delegate void Research();
    public event Research OnResearch;

    /// <summary>
    /// Set by the first manager's Awake; other scripts reach the manager through it.
    /// </summary>
    public static GameManager instance;

    public string[] playerNames;
    public MapController map;
    public Player PlayerPrefab;
    public Pathfinder pathfinder;

    [HideInInspector]
    public int currentTurn;
    private Player _currentPlayer;
    private Player[] players;

    public Player currentPlayer { get { return _currentPlayer; } }
    public List<Unit> unitPrefabs { get { return prefabs; } }
    public List<Technology> technologies { get { return _technologies; } }
    public readonly int maxTurn = 30;

    [Header("Unit Prefabs")]
    [SerializeField] private List<Unit> prefabs = new List<Unit>();

    [Header("Technologies")]
    [SerializeField] private List<Technology> _technologies = new List<Technology>();

    [Header("UI/UX")]
    public GlobalUIHandler GlobalUI;
    public GameObject PlayerUI;
    public GameObject InfoSign;
    public GameObject TileFrame;
    public GameObject ButtonPrefab;
    public GameObject CoinPrefab;

    private void Awake()
    {
        // A second manager only logs a warning and leaves the first one as instance.
        if (instance != null)
        {
            Debug.LogWarning("More than one instance of " + this.GetType() + " found!");
            return;
        }
        instance = this;
    }

    private void Start()
    {
        currentTurn = 1;
        GlobalUI.SetTurnInfo(currentTurn, maxTurn);

        // The map must exist before the pathfinder is built over it and before players look up
        // standable tiles.
        map.Build();
        pathfinder = new Pathfinder(map);

        // debug
        foreach (Technology t in technologies)
        {
            string name = t.name;
            // Compares every ordered pair, so a name shared by two technologies logs the warning
            // twice, once from each side.
            foreach (Technology t2 in technologies)
            {
                if (t != t2)
                {
                    if (name == t2.name)
                    {
                        Debug.LogWarning("There are more than one technology with the name " + name + " assigned");
                    }
                }
            }
        }

        SpawnPlayers();
    }

    private void SpawnPlayers()
    {
        players = new Player[playerNames.Length];
        for (int i = 0; i < playerNames.Length; i++)
        {
            players[i] = Instantiate(PlayerPrefab, transform);
            players[i].name = playerNames[i] + " (Player)";
            // Rerolls random cells until the tile there is standable.
            Vector2Int pos;
            do
            {
                pos = new Vector2Int(Random.Range(0, map.size.x), Random.Range(0, map.size.y));
            }
            while (!map.GetTileHandler(pos).tileInfo.standable);

            // The Settler prefab is found by name; passing true leaves moves as the new unit
            // already has them.
            SpawnUnit(GetUnitPrefab("Settler"), pos, true, players[i]);
        }
        // The first name in playerNames moves first.
        _currentPlayer = players[0];
    }

    /// <summary>
    /// Returns the first prefab whose GameObject name matches exactly, or null when none does.
    /// </summary>
    public Unit GetUnitPrefab(string name)
    {
        foreach (Unit unit in unitPrefabs)
        {
            if (unit.name == name)
                return unit;
        }
        return null;
    }

    public void SpawnUnit(Unit unitPrefab, Vector2Int pos, bool spawnWithMoves, Player player = null)
    {
        if (player == null)
            player = _currentPlayer;

        // Units become children of their player's transform, which GetUnit and GetInteractable
        // scan; the position is the cell corner (x, 0, y) with no half-tile offset.
        Unit unit = Instantiate(unitPrefab.gameObject, player.transform).GetComponent<Unit>();
        unit.transform.position = new Vector3(pos.x, 0, pos.y);

        // When spawnWithMoves is false, the unit's moves are set to its full movesPerTurn.
        if (!spawnWithMoves)
            unit.moves = unit.stats.movesPerTurn;

        player.AddInteractable(unit);
    }

    public void SpawnInteractable(Interacable interactablePrefab, TileHandler tile, Player player = null)
    {
        if (player == null)
            player = _currentPlayer;

        // Truncates the tile position and adds 0.5 on both axes, so tile (3, 5) gives (3.5, 0,
        // 5.5), the tile's centre.
        Vector2 offset = ToVector2Int(tile.transform.position) + (Vector2.one * 0.5f);
        var i = Instantiate(interactablePrefab.gameObject, tile.transform).GetComponent<Interacable>();
        i.transform.position = new Vector3(offset.x, 0, offset.y);
        player.AddInteractable(i);
    }

    public void AddNextTurnCallback(Interacable i)
    {
        // Village handlers go to the front of the invocation list, so they run before every other
        // StartTurn handler; the rest run in registration order.
        if (i is VillageController)
            OnStartTurn = i.StartTurn + OnStartTurn;
        else
            OnStartTurn += i.StartTurn;
    }

    public void NextTurn()
    {
        int index = 0;
        // With a single player, index stays 0, so every call advances the turn counter.
        if (players.Length > 1)
        {
            // Cycles through players: with three players, index 2 becomes 3, wraps to 0 and so
            // starts a new turn.
            index = GetPlayerIndex(_currentPlayer) + 1;
            if (index >= players.Length)
                index = 0;

            // The outgoing player's focus is cleared, and only the new current player's "UI" child
            // stays active.
            _currentPlayer.focus = null;
            _currentPlayer = players[index];

            foreach (Player p in players)
            {
                if (p != _currentPlayer)
                    p.transform.Find("UI").gameObject.SetActive(false);
                else
                    p.transform.Find("UI").gameObject.SetActive(true);
            }
        }

        if (index == 0)
        {
            currentTurn++;
            GlobalUI.SetTurnInfo(currentTurn, maxTurn);
        }

        _currentPlayer.StartTurn();
        // Runs after the player's own StartTurn and reaches every registered interactable, not
        // only those of the current player.
        OnStartTurn();
    }

    public Interacable GetInteractable(Vector2Int pos)
    {
        for (int i = 0; i < players.Length; i++)
        {
            foreach (Transform inter in players[i].transform)
            {
                Interacable interactable = inter.GetComponent<Interacable>();
                if (interactable != null)
                {
                    // Exact float comparison against the cell corner (x, 0, y).
                    if (interactable.transform.position == new Vector3(pos.x, 0, pos.y))
                        return interactable;
                }
            }
        }
        return null;
    }

    public Unit GetUnit(Vector2Int pos)
    {
        for (int i = 0; i < players.Length; i++)
        {
            foreach (Transform inter in players[i].transform)
            {
                Unit unit = inter.GetComponent<Unit>();
                if (unit != null)
                {
                    if (unit.transform.position == new Vector3(pos.x, 0, pos.y))
                        return unit;
                }
            }
        }
        return null;
    }
    
    public void ResearchCallback()
    {
        OnResearch();
    }

    public Vector2Int ToVector2Int(Vector3 pos)
    {
        // Casts truncate toward zero, so (2.7, 0, -0.4) becomes (2, 0); the z axis becomes the y
        // of the result.
        return new Vector2Int((int)pos.x, (int)pos.z);
    }

    public Vector3 ToVector3(Vector2Int pos)
    {
        return new Vector3(pos.x, 0, pos.y);
    }

    private int GetPlayerIndex(Player player)
    {
        for (int i = 0; i < players.Length; i++)
        {
            if(player.Equals(players[i]))
            {
                return i;
            }
        }

        // Reached only when the player is not in players.
        throw new System.Exception(player + " is not in the players array!");
    }
}
