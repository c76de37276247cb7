/*
 * Manages a village on the map. It holds the square of tiles it claims around its position, its
 * production coins, and its UI panel for citizens, coins and buying units. Assigning size rebuilds
 * the claimed tile list, and each turn start adds per-turn production. Every change to coins calls
 * UpdateUI, which rewrites the labels, rebuilds the unit purchase menu with affordable items
 * enabled, and removes info signs from tiles that are no longer affordable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class VillageController : Interacable
{
    public int initialSize = 1;

    private TileHandler _mainTile;
    private int _size;

    [Space]
    [Header("UI")]
    public Transform General = null;
    public Transform BuildBtn = null;
    public Transform BuildMenu = null;

    public GameObject UnitMenuItemPrefab = null;
    private Transform ScrollParent = null;

    private TextMeshProUGUI citizensLabel = null;
    private TextMeshProUGUI productionLabel = null;
    private TextMeshProUGUI perTurnLabel = null;

    private List<TileHandler> _tiles = new List<TileHandler>();

    private int _citizens = 1;
    private int _productionCoins = 1;
    private int _perTurnProduction = 1;

    public TileHandler mainTile
    {
        get { return _mainTile; }
    }
    public List<TileHandler> tiles
    {
        get { return _tiles; }
    }

    public int size
    {
        get { return _size; }
        set
        {
            _size = value;
            OnSizeChange();
        }
    }

    public int citizens
    {
        get { return _citizens; }
    }

    public int productionCoins
    {
        get { return _productionCoins; }
    }

    public int perTurnProduction
    {
        get { return _perTurnProduction; }
    }

    private void Start()
    {
        // The labels and the scroll parent are found by child position, so the UI hierarchy must
        // keep citizens, production and per-turn labels as children 0, 1 and 2 of General.
        citizensLabel = General.GetChild(0).GetComponent<TextMeshProUGUI>();
        productionLabel = General.GetChild(1).GetComponent<TextMeshProUGUI>();
        perTurnLabel = General.GetChild(2).GetComponent<TextMeshProUGUI>();
        ScrollParent = BuildMenu.GetChild(0).GetChild(0);

        // Assigning size here runs OnSizeChange, which fills the tile list before the main tile is
        // looked up and feedback is played.
        size = initialSize;
        _mainTile = GameManager.instance.map.GetTileHandler(GameManager.instance.ToVector2Int(transform.position));

        GiveFocusFeedback();
        UpdateUI();
    }

    public void GiveFocusFeedback()
    {
        StartCoroutine(_GiveFocusFeedback());
    }

    /// <summary>
    /// Plays feedback on the main tile first, then on each claimed tile 0.01 seconds apart, so the
    /// effect ripples outward through the list order.
    /// </summary>
    private IEnumerator _GiveFocusFeedback()
    {
        _mainTile.GiveFocusFeedback();
        yield return new WaitForSeconds(0.01f);
        foreach (TileHandler tile in _tiles)
        {
            yield return new WaitForSeconds(0.01f);
            tile.GiveFocusFeedback();
        }
    }

    private void OnSizeChange()
    {
        // Borders are spawned before the tile list is cleared and rebuilt.
        GameManager.instance.map.SpawnBorders(this);

        _tiles.Clear();
        Vector2Int center = GameManager.instance.ToVector2Int(transform.position);

        #region GetTiles
        // Scans the whole map and keeps tiles within size of the centre on both axes. Size 1
        // claims a 3 by 3 square of up to 9 tiles, and size 2 claims up to 25. Every map entry
        // must be non-null here, because its transform is read directly.
        TileHandler[,] tileList = GameManager.instance.map.tiles;

        int xUpperBound = tileList.GetUpperBound(0);
        int zUpperBound = tileList.GetUpperBound(1);

        for (int x = tileList.GetLowerBound(0); x <= xUpperBound; x++)
        {
            for (int z = tileList.GetLowerBound(1); z <= zUpperBound; z++)
            {
                TileHandler t = tileList[x,z];
                Vector2Int p = GameManager.instance.ToVector2Int(t.transform.position);

                if (!(p.x <= center.x + size && p.x >= center.x - size && p.y <= center.y + size && p.y >= center.y - size))
                    continue;

                _tiles.Add(t);
            }
        }
        #endregion GetTiles
    }

    public void BuyUnit(Unit unit)
    {
        // The unit spawns on the village's own tile, and then its cost is taken from the coins.
        GameManager.instance.SpawnUnit(unit, GameManager.instance.ToVector2Int(transform.position), false);
        SubtractCost(unit.stats.cost);
    }

    public override void StartTurn()
    {
        // Adds this turn's production to the coins and then refreshes the UI.
        _productionCoins += _perTurnProduction;
        UpdateUI();
    }

    public void AddCoins(int count)
    {
        _productionCoins += count;
        OnProductionCoinsChange();
    }

    public void SubtractCost(int cost)
    {
        _productionCoins -= cost;
        OnProductionCoinsChange();
    }

    private void OnProductionCoinsChange()
    {
        UpdateUI();
    }

    public bool Contains(TileHandler tile)
    {
        return tiles.Contains(tile);
    }

    private void UpdateUI()
    {
        // Plural forms are used only for counts above 1, so 0 and 1 both read in the singular.
        citizensLabel.text = _citizens + " Citizen";
        if (_citizens > 1) citizensLabel.text += "s";
        productionLabel.text = _productionCoins + " Production Coin";
        if (_productionCoins > 1) productionLabel.text += "s";
        if (_perTurnProduction > 1)
            perTurnLabel.text = _perTurnProduction + " Coins per Turn";
        else
            perTurnLabel.text = _perTurnProduction + " Coin per Turn";

        #region UnitMenu
        // Deletes the old menu items and creates one new item for each unit prefab. An item is
        // made interactable only when its cost is at most the current coins, e.g. a cost of 3 with
        // 3 coins is enabled.
        foreach (Transform child in ScrollParent) { Destroy(child.gameObject); };
        foreach (Unit unit in GameManager.instance.unitPrefabs)
        {
            UnitMenuItemHandler h = Instantiate(UnitMenuItemPrefab, ScrollParent).GetComponent<UnitMenuItemHandler>();
            h.unit = unit;
            if (unit.stats.cost <= productionCoins)
                h.interactable = true;
        }
        #endregion UnitMenu

        #region Recources
        // Tiles without an info sign are skipped. A sign is removed once its tile reports it is no
        // longer affordable.
        foreach (TileHandler t in tiles)
        {
            if (t.InfoSign == null)
                continue;
            else if (t.IsAffordable() == false)
                t.DespawnInfoSign();
        }
        #endregion Recources
    }

    public override void OnFocus()
    {
        base.OnFocus();
        // Focusing shows the build button with the build menu closed.
        BuildBtn.gameObject.SetActive(true);
        BuildMenu.gameObject.SetActive(false);
    }
}
