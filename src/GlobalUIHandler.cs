/*
 * Drives the game-wide UI: the turn counter, a pause menu toggled by the Cancel button, and a
 * resource panel with one button per tile modification. A button click asks the current player's
 * permission menu for confirmation. Only a granted request buys the tile through its TileHandler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class GlobalUIHandler : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI turnInfo = null;
    public GameObject pauseMenu = null;
    public GameObject RecourceUI = null;

    private List<Tile> ButtonsInRecourceUI = new List<Tile>();
    
    private Settler settlerSource;
    private TileHandler tileSource;
    private PermissionType permissionType;

    /// <summary>
    /// True while the resource panel is shown or the current player's research menu is open; Update
    /// checks it so Cancel does not open the pause menu over those menus.
    /// </summary>
    public bool IsMenuActive
    {
        get 
        {
            if (RecourceUI.activeSelf)
                return true;
            else if (GameManager.instance.currentPlayer.IsReasearchMenuActive())
                return true;
            else
                return false;
        }
    }

    private void Update()
    {
        if(Input.GetButtonDown("Cancel") && IsMenuActive== false)
        {
            pauseMenu.SetActive(!pauseMenu.activeSelf);
        }
    }

    public void Continue()
    {
        pauseMenu.SetActive(!pauseMenu.activeSelf);
    }

    public void Settings()
    {
    }

    public void Exit()
    {
        Application.Quit();
    }

    public void PermissionToBuild(Tile tile, TileHandler tileHandler)
    {
        GameManager.instance.currentPlayer.OpenPermissionMenu("Build " + tile.name + " for " + tile.productionCost + " Production Coins?", delegate { 
            tileHandler.BuyTile(tile);

        });
    }

    public void ShowRecourceUI(TileHandler tileHandler, int modification)
    {
        Tile tile = tileHandler.tileInfo;

        // A modification that already has a button is skipped, so repeated calls with the same
        // index add no duplicates until HideRecourceUI clears the list.
        if (ButtonsInRecourceUI.Contains(tile.modifications[modification]))
            return;

        tileSource = tileHandler;

        // The chosen modification is stored on the tile handler before any purchase is confirmed.
        tileHandler.toBuild = tile.modifications[modification];

        ButtonsInRecourceUI.Add(tile.modifications[modification]);
        GameObject button = Instantiate(GameManager.instance.ButtonPrefab, RecourceUI.transform.GetChild(0));
        // The click only opens the permission prompt; the purchase happens in that prompt's
        // callback.
        button.GetComponentInChildren<Button>().onClick.AddListener(() => { PermissionToBuild(tile.modifications[modification],tileHandler); });
        // The icon is the current tile's recourceIcon, not the modification's.
        button.transform.Find("Icon").GetComponent<Image>().sprite = tile.recourceIcon;

        RecourceUI.SetActive(true);
    }

    public void HideRecourceUI()
    {
        // Destroys every button under the panel's first child and clears the list, so the next
        // ShowRecourceUI call starts fresh.
        foreach (Transform b in RecourceUI.transform.GetChild(0).transform)
        {
            Destroy(b.gameObject);
        }
        ButtonsInRecourceUI.Clear();
        RecourceUI.SetActive(false);
    }

    public void SetTurnInfo(int current, int max)
    {
        turnInfo.text = "Turn " + current + " / " + max;
    }
}
