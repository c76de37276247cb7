/*
 * Acts as the base for units that glide between map tiles, spend moves and clear the player's fog
 * around themselves. MoveTo sets a target and charges moves. FixedUpdate then eases toward that
 * target, and its start and stop events clear and rebuild the reachable-tile list and the map
 * highlights. UpdateMoveablePos fills that list using the pathfinder and the remaining moves, and
 * CanMoveTo checks against it. Focus and turn start show highlights only for units of the current
 * player that still have moves to spend.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class Unit : Interacable
{
    [HideInInspector]
    private int _moves = 0;
    public Sprite icon;
    public UnitStats stats;

    /// <summary>
    /// World position the unit is heading to. FixedUpdate eases transform.position toward it.
    /// </summary>
    Vector3 targetPos;

    [HideInInspector]
    public GameObject mesh;

    private bool isMoving = false;

    /// <summary>
    /// Tiles reachable with the remaining moves. UpdateMoveablePos adds to it, and only
    /// OnStartMoving clears it.
    /// </summary>
    private List<Vector2Int> moveablePos;

    private void Start()
    {
        targetPos = transform.position;
        mesh = transform.GetComponentInChildren<MeshRenderer>().gameObject;
        moveablePos = new List<Vector2Int>();
        UpdateMoveablePos();
        OpenClouds();
    }

    public int moves {
        get { return _moves; }
        // Every assignment, including a reset to 0, fires OnMovesChange so subclasses can react.
        set { _moves = value; OnMovesChange(); }
    }

    private void OnDestroy()
    {
        // Cleans up highlights and removes the unit from its owner's list, then unsubscribes
        // StartTurn from the turn event.
        GameManager.instance.map.DeleteHighlights();
        player.RemoveInteractable(this);
        GameManager.instance.OnStartTurn -= StartTurn;
    }

    private void FixedUpdate()
    {
        if (Vector3.Distance(transform.position,targetPos) > 0.01)
        {
            // Covers 20% of the remaining gap each fixed step. Once within 0.01 units it snaps to
            // the exact target. The isMoving flag makes OnStartMoving and OnStopMoving fire once
            // per move rather than every step.
            transform.position = Vector3.Lerp(transform.position, targetPos, 0.2f);
            if (!isMoving)
                OnStartMoving();
        }
        else
        {
            transform.position = targetPos;
            if (isMoving)
                OnStopMoving();
        }
    }

    public override void StartTurn()
    {
        if (player.focus == this)
        {
            GameManager.instance.map.SpawnHighlights(this);
        }
    }

    public void MoveTo(Vector3 pos)
    {
        Vector3 old = targetPos;
        targetPos = pos;

        UpdateRotation(old);

        // The cost is the straight-line tile distance rounded up. A step of (1, 0) costs 1, and a
        // diagonal step of (1, 1) is about 1.41 and costs 2.
        float cost = Vector2Int.Distance(GameManager.instance.ToVector2Int(pos), GameManager.instance.ToVector2Int(transform.position));
        moves += Mathf.CeilToInt(cost);
    }

    public void Move(Stack<Vector2Int> path)
    {
    }

    public abstract void OnAction(Button button);

    public virtual void OnMovesChange()
    {
    }

    public void SetColor(Color color)
    {
        GetComponentInChildren<Renderer>().materials[1].color = color;
    }

    #region Methods
    public override void OnFocus()
    {
        if (GameManager.instance.currentPlayer == player)
        {
            base.OnFocus();
            if (MovesLeft(1))
            {
                GameManager.instance.map.SpawnHighlights(this);
            }
        }
    }
    public override void OnUnfocus()
    {
        base.OnUnfocus();
        GameManager.instance.map.DeleteHighlights();
    }

    protected bool MovesLeft(float requiredMoves)
    {
        // Compares remaining moves with the requirement. With movesPerTurn 3 and moves 2, a
        // requirement of 1 passes and one of 1.5 fails.
        return stats.movesPerTurn - moves >= requiredMoves;
    }

    private void OnStartMoving()
    {
        isMoving = true;
        GameManager.instance.map.DeleteHighlights();
        // Reachable tiles are dropped as soon as movement starts, and OnStopMoving rebuilds them
        // from the new position.
        moveablePos.Clear();
        OpenClouds();
    }

    private void OnStopMoving()
    {
        isMoving = false;
        UpdateMoveablePos();
        GameManager.instance.map.SpawnHighlights(this);
    }

    private void OpenClouds()
    {
        int distance = stats.viewDistance;

        Vector2Int center = GameManager.instance.ToVector2Int(targetPos);

        // Scans the square of side 2*viewDistance+1 around the target tile, but opens only tiles
        // inside the circle. With distance 2, offset (2, 0) has distance 2 and opens, while (2, 1)
        // has about 2.24 and stays clouded.
        for (int x = -distance; x <= distance; x++)
        {
            for (int z = -distance; z <= distance; z++)
            {
                Vector2Int tile = center + new Vector2Int(x, z);
                Vector2Int size = GameManager.instance.map.size;
                // Offsets that fall outside the map's size are skipped before the clouds array is
                // indexed.
                if (!(tile.x >= 0 && tile.x <= size.x - 1 && tile.y >= 0 && tile.y <= size.y - 1))
                    continue;
                // Out of bounds

                if (!player.clouds[tile.x, tile.y].gameObject.activeSelf)
                    continue; // if opened yet: skip

                float dist = Mathf.Sqrt(Mathf.Pow(tile.x - center.x, 2) + Mathf.Pow(tile.y - center.y, 2));
                if (dist <= distance)
                {
                    player.clouds[tile.x, tile.y].Open();
                }
            }
        }
    }

    public void UpdateMoveablePos()
    {
        // Checks every tile within stats.fpt on each axis, skipping the unit's own tile. A tile is
        // kept only if it is on the map, not null, standable, reachable by the pathfinder, and its
        // path cost fits in the remaining moves.
        int moveableTilesRange = stats.fpt;
        MapController map = GameManager.instance.map;

        for (int x = -moveableTilesRange; x <= moveableTilesRange; x++)
        {
            for (int z = -moveableTilesRange; z <= moveableTilesRange; z++)
            {
                int xx = (int) (transform.localPosition.x + x);
                int zz = (int) (transform.localPosition.z + z);
                if ((x == 0 && z == 0) || xx < 0 || xx >= map.size.x || zz < 0 || zz >= map.size.y)
                    continue;
                TileHandler t = map.tiles[xx,zz];
                if (t == null)
                    continue;
                if (!map.TileStandable(new Vector2Int(xx,zz)))
                    continue;
                // Path start uses the world position, while the scan window above is centred on
                // the local position.
                Vector2Int tilePos = new Vector2Int((int)transform.position.x, (int)transform.position.z);
                Vector2Int targetPos = new Vector2Int(xx, zz);
                Stack<Vector2Int> path = GameManager.instance.pathfinder.FindPath(tilePos, targetPos);
                if (path == null || !MovesLeft(GameManager.instance.pathfinder.totalCost(path)))
                    continue;
                moveablePos.Add(new Vector2Int(xx,zz));
            }
        }
    }

    public bool CanMoveTo(Vector3 pos) {
        if (MovesLeft(1)) {
            for (int i = 0; i < moveablePos.Count; ++i) {
                // Matches the world x and z exactly against the stored integer tile coordinates.
                // It always fails once fewer than 1 move remains.
                if (pos.x == moveablePos[i].x && pos.z == moveablePos[i].y) {
                    return true;
                }
            }
        }
        return false;
    }


    private void UpdateRotation(Vector3 oldPos)
    {
        // Each axis is reduced to its sign, so each of the eight neighbouring directions maps to
        // one of four yaws, and the diagonals share a yaw with an axis direction. Any other
        // result, such as no movement or a nonzero y, leaves the rotation unchanged.
        Vector3 direction = targetPos - oldPos;
        if (direction.x > 0)
            direction.x = 1;
        if (direction.x < 0)
            direction.x = -1;

        if (direction.z > 0)
            direction.z = 1;
        if (direction.z < 0)
            direction.z = -1;

        if (direction.Equals(new Vector3(-1,0,0)))
        {
            mesh.transform.rotation = Quaternion.Euler(Vector3.zero);
        }
        else if (direction.Equals(new Vector3(-1, 0, 1)))
        {
            mesh.transform.rotation = Quaternion.Euler(Vector3.zero);
        }
        else if (direction.Equals(new Vector3(1, 0, 0)))
        {
            mesh.transform.rotation = Quaternion.Euler(new Vector3(0,180,0));
        }
        else if (direction.Equals(new Vector3(1, 0, -1)))
        {
            mesh.transform.rotation = Quaternion.Euler(new Vector3(0, 180, 0));
        }
        else if (direction.Equals(new Vector3(0, 0, -1)))
        {
            mesh.transform.rotation = Quaternion.Euler(new Vector3(0, 270, 0));
        }
        else if (direction.Equals(new Vector3(-1, 0, -1)))
        {
            mesh.transform.rotation = Quaternion.Euler(new Vector3(0, 270, 0));
        }
        else if (direction.Equals(new Vector3(0, 0, 1)))
        {
            mesh.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
        }
        else if (direction.Equals(new Vector3(1, 0, 1)))
        {
            mesh.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
        }
    }

    public List<Vector2Int> GetMoveablePos()
    {
        // Returns the live list, not a copy, so callers see later updates.
        return moveablePos;
    }
    #endregion
}
