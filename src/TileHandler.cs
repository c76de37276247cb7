/*
 * A map tile that builds its model and collider from tileInfo and pays coins to its owning village
 * each turn. It shows an info sign and modification options once a modification is researched and
 * affordable. It can be replaced by another tile type: BuyTile pays the cost at once, sends
 * animated coins from the village's main tile, and swaps the model after the coins arrive. The
 * swap destroys child 0 and re-runs Start for the new tileInfo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TileHandler : Interacable
{
    public Tile tileInfo;
    private GameObject _InfoSign;
    public GameObject InfoSign
    {
        get { return _InfoSign; }
    }

    private GameObject TileFrame;

    private VillageController _village = null;
    public VillageController village
    {
        get { return _village; }
    }
    public bool villageOnTile = false;

    [HideInInspector]
    public Tile toBuild;

    private void Start()
    {
        // The prefab instance becomes child 0, which _switch later destroys.
        GameObject g = Instantiate(tileInfo.tilePrefab, transform);
        MeshCollider mc = g.AddComponent<MeshCollider>();
        // The collider takes its mesh from the prefab's MeshFilter and is marked convex.
        mc.sharedMesh = tileInfo.tilePrefab.GetComponent<MeshFilter>().sharedMesh;
        mc.convex = true;

        transform.tag = "Tile";
        // Unsubscribing before subscribing keeps exactly one handler, because _switch calls Start
        // again.
        GameManager.instance.OnResearch -= UpdateUI;
        GameManager.instance.OnResearch += UpdateUI;
    }

    private void OnDestroy()
    {
        GameManager.instance.OnStartTurn -= StartTurn;
        GameManager.instance.OnResearch -= UpdateUI;
    }

    #region Spawn/Despawn UI

    public void SpawnInfoSign()
    {
        // Only one sign exists at a time; it is placed one unit above the tile with its rotation
        // reset to world zero.
        if (_InfoSign == null)
        {
            _InfoSign = Instantiate(GameManager.instance.InfoSign, transform);
            _InfoSign.GetComponentInChildren<SpriteRenderer>().sprite = tileInfo.recourceIcon;
            _InfoSign.transform.position += Vector3.up;
            _InfoSign.transform.eulerAngles = Vector3.zero;
        }
}

    public void DespawnInfoSign()
    {
        Destroy(_InfoSign);
    }

    public void SpawnTileFrame()
    {
        if (TileFrame == null)
        {
            TileFrame = Instantiate(GameManager.instance.TileFrame, transform);
        }
    }

    public void DespawnTileFrame()
    {
        Destroy(TileFrame);
    }


    #endregion Spawn/Despawn UI

    public void BuyTile()
    {
        // Needs village, which StartTurn finds and stores; the cost is subtracted before any coins
        // move.
        village.SubtractCost(toBuild.productionCost);

        int count = toBuild.productionCost;
        float deltaTime = 0.25f;
        SpawnCoins(village.mainTile, this, count, deltaTime);

        // Example: a cost of 4 and a coin duration of 0.5 give 2.0; the model switches after 2.0 -
        // 0.25 = 1.75 seconds.
        float duration = GameManager.instance.CoinPrefab.GetComponent<CoinHandler>().duration * count; 
        SwitchTile(toBuild, duration - deltaTime);
    }
    public void BuyTile(Tile toBuild)
    {
        this.toBuild = toBuild;
        BuyTile();
    }

    private IEnumerator _coins(Vector3 spawnPos, Vector3 targetPos, int count, float deltaTime, TileHandler FeedbackTarget)
    {
        // Coins launch deltaTime apart, and the feedback bump for each coin comes deltaTime after
        // it spawns.
        for (int i = 0; i < count; i++)
        {
            CoinHandler coin = Instantiate(GameManager.instance.CoinPrefab, transform).GetComponent<CoinHandler>();
            coin.transform.position = spawnPos;
            coin.targetPos = targetPos;
            coin.StartMoving();
            yield return new WaitForSeconds(deltaTime);
            FeedbackTarget.GiveFocusFeedback();
        }
    }

    public void SpawnCoins(Vector3 spawnPos, Vector3 targetPos, int count, float deltaTime = 0.2f, TileHandler FeedbackTarget = null)
    {
        // With no target given, the bump feedback plays on this tile.
        if (FeedbackTarget == null) FeedbackTarget = this;
        StartCoroutine(_coins(spawnPos, targetPos, count, deltaTime,FeedbackTarget));
    }

    public void SpawnCoins(TileHandler spawnTile, TileHandler targetTile, int count, float deltaTime = 0.2f)
    {
        StartCoroutine(_coins(spawnTile.transform.position, targetTile.transform.position, count, deltaTime,targetTile));
    }

    public void SwitchTile(Tile tile, float delay = 0)
    {
        // Switching to the same type is ignored; the sign, frame and resource UI go away at once,
        // and the model swap waits for the delay.
        if (tile == tileInfo)
            return;
        DespawnInfoSign();
        DespawnTileFrame();
        GameManager.instance.GlobalUI.HideRecourceUI();
        StartCoroutine(_switch(tile, delay));
    }
    private IEnumerator _switch(Tile tile, float delay = 0)
    {
        yield return new WaitForSeconds(delay);
        // Child 0 is the model from Start; running Start again rebuilds the model, collider and
        // research subscription for the new type.
        Destroy(transform.GetChild(0).gameObject);
        tileInfo = tile;
        name = "(Tile) " + tile.name;
        Start();
        GiveFocusFeedback();
    }

    public void GiveFocusFeedback()
    {
        float offset = 0.02f;
        // Three chained 0.1 s tweens of world Y: up to 0.02, down to -0.02, then a bounce back to
        // 0.
        LeanTween.moveY(gameObject, offset, 0.1f).setEaseOutQuint().setOnComplete(() =>
            LeanTween.moveY(gameObject, -offset, 0.1f).setEaseOutQuint().setOnComplete(() =>
                LeanTween.moveY(gameObject, 0, 0.1f).setEaseOutBounce()));
    }

    public override void OnFocus()
    {
        base.OnFocus();
        GiveFocusFeedback();
        ShowMidificationOptions();
    }

    public override void StartTurn()
    {
        // Caches the first village of the current player whose tiles include this one.
        foreach (Interacable i in GameManager.instance.currentPlayer.Interactables)
        {
            if (i is VillageController)
            {
                VillageController village = (VillageController)i;
                if (village.Contains(this))
                {
                    _village = village;
                    break;
                }
            }
        }

        // Tiles outside a village, and the tile holding the village itself, earn nothing.
        if (village == null || villageOnTile)
            return;

        SpawnCoins(this, village.mainTile, tileInfo.productionCoinsPerTurn, 0.2f);

        // The coin animation is visual only; the coins are credited immediately.
        village.AddCoins(tileInfo.productionCoinsPerTurn);
        UpdateUI();
    }

    #region UI
    private void UpdateUI()
    {
        // Only resource tiles inside a village and not under it get a sign or options;
        // affordability adds a sign, and focus refreshes the options.
        if (village == null || villageOnTile)
            return;
        if (tileInfo.IsRecource)
        {
            if (IsAffordable())
                SpawnInfoSign();
            
            if (inFocus)
                ShowMidificationOptions();
        }
    }

    public bool IsAffordable()
    {
        // a becomes true at the first modification that is researched and costs no more than the
        // village's coins. With no modifications, the result is false.
        bool a = false;
        bool t = false;
        for (int i = 0; i < tileInfo.modifications.Length; i++)
        {

            t = GameManager.instance.currentPlayer.IsResearched(Technology.ByName(tileInfo.modifications[i].requiredTechnology));
            if(!t)
                continue;
            else if (tileInfo.modifications[i].productionCost > village.productionCoins)
                continue;
            a = true;
            break;
        }
        if (t)
            return a;
        else
            return false;
    }

    /// <summary>
    /// Lists each modification the current player has researched and can pay for, but only when the
    /// village belongs to the current player.
    /// </summary>
    private void ShowMidificationOptions()
    {
        if (village != null && village.player == GameManager.instance.currentPlayer)
        {
            for (int i = 0; i < tileInfo.modifications.Length; i++)
            {
                if (tileInfo.modifications[i].productionCost > village.productionCoins)
                    continue;
                if (GameManager.instance.currentPlayer.IsResearched(Technology.ByName(tileInfo.modifications[i].requiredTechnology)))
                    GameManager.instance.GlobalUI.ShowRecourceUI(this,i);
            }
        }
    }
    #endregion UI

    public override void OnUnfocus()
    {
        // Removes the frame and resource UI; the info sign stays.
        base.OnUnfocus();
        DespawnTileFrame();
        GameManager.instance.GlobalUI.HideRecourceUI();
    }
}
