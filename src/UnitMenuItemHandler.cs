/*
 * Fills one entry of a village's unit build menu with the unit's icon, name and cost, and wires
 * its button to buy the unit and close the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnitMenuItemHandler : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI label;

    public TextMeshProUGUI coinLabel;

    Button button;
    VillageController village;

    private bool _interactable;
    public bool interactable
    {
        get { return _interactable; }
        // button is fetched in the unit setter, so unit must be assigned before interactable.
        set
        {
            _interactable = value;
            button.interactable = _interactable;
        }
    }

    private Unit _unit;
    public Unit unit
    {
        get { return _unit; }
        set
        {
            button = GetComponent<Button>();
            // Goes up five parents, then searches upward from there for the owning village.
            village = transform.parent.parent.parent.parent.parent.GetComponentInParent<VillageController>();
            _unit = value;
            icon.sprite = _unit.icon;
            label.text = _unit.name;
            coinLabel.text = _unit.stats.cost.ToString();
            // Each assignment of unit adds two more click listeners.
            button.onClick.AddListener(() => village.BuyUnit(_unit));
            button.onClick.AddListener(() => village.BuildMenu.gameObject.SetActive(false));
        }
    }
}
