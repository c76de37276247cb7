/*
 * Tracks what one player owns and what the player has researched, and what the player has opened
 * up in the fog of war. Units and villages register through AddInteractable, which makes this
 * player their owner; StartTurn resets the units' moves. The focus property sits between selection
 * and the interactables' OnFocus/OnUnfocus hooks. Awake builds a fog grid with one cloud per map
 * tile, which units later open. The grid needs GameManager.instance.map to exist already when
 * Awake runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Holds every registered unit and village. Units remove themselves from it in their OnDestroy.
    /// </summary>
    private List<Interacable> _interactables = new List<Interacable>();
    public List<Interacable> Interactables
    {
        get { return _interactables; }
    }

    private List<Technology> researchedTech = new List<Technology>();

    private Interacable _focus;
    public Interacable focus
    {
        get { return _focus; }
        // When the value changes, the old focus gets OnUnfocus before the new one gets OnFocus, so
        // highlights are cleared before new ones spawn. Assigning the current value does nothing,
        // and assigning null just unfocuses.
        set
        {
            if (_focus != value)
            {
                if (_focus != null)
                    _focus.OnUnfocus();

                _focus = value;
                if (_focus != null)
                    _focus.OnFocus();
            }
        }
    }

    public GameObject UI;
    public GameObject CloudPrefab;
    private Transform CloudParent;

    /// <summary>
    /// Indexed [x, z] in map tile coordinates, matching the map's size.x by size.y.
    /// </summary>
    public CloudController[,] clouds { get; private set; }

    private void Awake()
    {
        Vector2Int size = GameManager.instance.map.size;

        // Clouds are parented under the child named "CloudParent", so each cloud's local position
        // equals its tile coordinate, e.g. tile (3, 5) sits at local (3, 0, 5).
        CloudParent = gameObject.transform.Find("CloudParent");

        clouds = new CloudController[size.x, size.y];
        for (int x = 0; x < size.x; x++)
        {
            for (int z = 0; z < size.y; z++)
            {
                CloudController cloud = Instantiate(CloudPrefab, CloudParent).GetComponent<CloudController>();
                cloud.transform.localPosition = new Vector3(x, 0, z);
                clouds[x, z] = cloud;
            }
        }
    }

    public void StartTurn()
    {
        ResetMoves();
    }

    public void ResetMoves()
    {
        // Only interactables that carry a Unit component are reset. Setting moves to 0 also fires
        // the unit's OnMovesChange before its reachable tiles are recomputed.
        for (int i = 0; i < _interactables.Count; i++)
        {
            Unit unit = _interactables[i].GetComponent<Unit>();
            if (unit != null)
            {
                unit.moves = 0;
                unit.UpdateMoveablePos();
            }
        }
    }

    public bool IsReasearchMenuActive()
    {
        foreach (Transform child in UI.transform)
        {
            // AskPermissionUI counts as open only when its first child is active; the container
            // itself is not checked.
            if (child.name == "ResearchUI" && child.gameObject.activeSelf)
                return true;
            else if (child.name == "AskPermissionUI" && child.GetChild(0).gameObject.activeSelf)
                return true;
        }
        return false;
    }

    public void AddInteractable(Interacable i)
    {
        i.player = this;
        _interactables.Add(i);
    }

    public void RemoveInteractable(Interacable i)
    {
        _interactables.Remove(i);
    }

    public override string ToString() => base.ToString() + " [name: " + name + "]";

    public void Research(Technology technology)
    {
        // Researching the same technology twice does nothing, so ResearchCallback runs only on the
        // first research.
        if (!IsResearched(technology))
        {
            researchedTech.Add(technology);
            GameManager.instance.ResearchCallback();
        }
    }

    public void OpenPermissionMenu(string text, UnityAction call)
    {
        // Uses the first PermissionMenuHandler found under UI. The call is registered after the
        // menu is opened and filled.
        PermissionMenuHandler p = UI.GetComponentInChildren<PermissionMenuHandler>();
        p.Open();
        p.SetContent(text);
        p.OnGranted(call);
    }

    public bool IsResearched(Technology technology)
    {
        return researchedTech.Contains(technology);
    }
}
