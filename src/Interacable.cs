/*
 * Base for objects that take part in turns. On Awake it hides every direct child holding a Canvas
 * and subscribes its StartTurn to the GameManager's turn event, which OnDestroy removes again.
 * Focus shows or hides that UI.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public abstract class Interacable : MonoBehaviour
{
    public bool hideUI = true;
    public bool cameraTarget = false;

    private List<GameObject> ui = new List<GameObject>();
    protected bool inFocus = false;
    [HideInInspector] public Player player;

    void Awake()
    {
        foreach (Transform t in transform)
        {
            if (t.GetComponent<Canvas>() != null)
                ui.Add(t.gameObject);
        }
        ShowUI(false);
        GameManager.instance.AddNextTurnCallback(this);
    }

    protected void ShowUI(bool b)
    {
        if (ui.Count > 0)
        {
            foreach (GameObject go in ui)
            {
                go.SetActive(b);
            }
        }
    }

    public virtual void StartTurn()
    {

    }

    public virtual void OnFocus()
    {
        inFocus = true;
        ShowUI(true);
    }

    public virtual void OnUnfocus()
    {
        inFocus = false;
        if (ui.Count > 0)
            ShowUI(false);
        // Losing focus also clears every move highlight on the map.
        GameManager.instance.map.DeleteHighlights();
    }

    void OnDestroy()
    {
        GameManager.instance.OnStartTurn -= StartTurn;
    }
}
