/*
 * A unit that can found a village on the tile it stands on. It shows the Settle button while a
 * move is left. If the tile holds a resource, it asks the player for permission before settling.
 */
using UnityEngine;
using UnityEngine.UI;

public class Settler : Unit
{
    public GameObject SettleBtn;

    public override void OnMovesChange()
    {
        // Re-evaluated on every change to moves; with 1 move left the button shows, with 0 it
        // hides.
        if (MovesLeft(1))
            SettleBtn.SetActive(true);
        else
            SettleBtn.SetActive(false);
    }

    public void Settle()
    {
        Vector2Int pos = GameManager.instance.ToVector2Int(transform.position);
        Biom biom = GameManager.instance.map.getBiom(pos);
        Village village = biom.village;

        if (village != null)
        {
            // The spawned village takes focus, then the settler removes itself.
            GameManager.instance.currentPlayer.focus = GameManager.instance.map.SpawnVillage(village, pos);
            Destroy(gameObject);
        }
        else
        {
            // The settler stays in place when the biom has no village assigned.
            Debug.LogWarning("Village for the biom: " + biom.name + " not assigned");
        }
    }

    public override void OnAction(Button button)
    {
        if (MovesLeft(1))
        {
            // Only the button named "Settle" triggers anything; on a resource tile, Settle is
            // deferred to the permission callback.
            if (button.gameObject.name.Equals("Settle"))
            {
                Tile tileInfo = GameManager.instance.map.GetTileHandler(GameManager.instance.ToVector2Int(transform.position)).tileInfo;

                if (tileInfo.IsRecource)
                {
                    player.OpenPermissionMenu("This action will remove " + tileInfo.name + " from this tile", () => Settle());
                }
                else
                {
                    Settle();
                }
            }
        }
    }
}
