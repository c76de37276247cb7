/*
 * Drives one button of the research tree. Awake draws an arrow to each prerequisite, prepares the
 * researched colour set, looks up its technology by name and wires clicks to a confirmation prompt
 * whose accept runs Research; the button starts disabled. OnNewResearch, run at Start and on every
 * research event from the game manager, enables it once each prerequisite is researched by the
 * current player or is a start node. Research recolours the button, records the technology for the
 * current player and fires the shared callback so all nodes re-check.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class ResearchNodeHandler : MonoBehaviour
{
    [SerializeField] private Color researchedColor = new Color(68 / 255f, 198 / 255f, 176 / 255f);

    private bool start;
    public List<ResearchNodeHandler> previous;
    public string technologyName;
    private Technology technology;

    List<GameObject> arrows = new List<GameObject>();

    private TextMeshProUGUI label;
    private Button button;

    private ColorBlock researchedColors;

    private void Awake() {
        button = GetComponent<Button>();

        // A node without prerequisites is a start node; it counts as satisfied for its successors.
        if (previous.Count == 0) start = true;

        for (int i = 0; i < previous.Count; i++) {
            GameObject arrow = Instantiate(GetComponentInParent<ResearchMenu>().arrowPrefab, transform);

            // Centres the arrow halfway toward the prerequisite, sized to half the gap and turned
            // to point along it; a prerequisite straight to the left gives 0 degrees.
            float dist = Vector3.Distance(transform.position, previous[i].transform.position);

            RectTransform rt = arrow.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(dist * .5f, rt.sizeDelta.y);

            arrow.transform.localPosition = (previous[i].transform.position - transform.position) * .5f;

            Vector3 difference = transform.position - previous[i].transform.position;
            float rotZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
            arrow.transform.rotation = Quaternion.AngleAxis(rotZ, Vector3.forward);

            arrows.Add(arrow);
        }

        ColorBlock colors = button.colors;
        colors.normalColor = researchedColor;
        colors.selectedColor = researchedColor;
        colors.pressedColor = researchedColor;
        colors.highlightedColor = researchedColor;
        researchedColors = colors;

        label = GetComponentInChildren<TextMeshProUGUI>();

        technology = Technology.ByName(technologyName);
        button.onClick.AddListener(delegate () { GameManager.instance.currentPlayer.OpenPermissionMenu("Research " + technology.name + " for " + technology.cost + " Production Coins?", delegate { Research(); }); });
        button.interactable = false;

        GameManager.instance.OnResearch += OnNewResearch;
    }

    private void Start() {
        OnNewResearch();
    }

    public void Research() {
        SetColorBlock(researchedColors);
        GameManager.instance.currentPlayer.Research(technology);
        GameManager.instance.ResearchCallback();
    }

    public void OnNewResearch() {
        if (start) return;

        bool researchable = true;

        foreach(ResearchNodeHandler node in previous) {
            if(GameManager.instance.currentPlayer.IsResearched(node.technology)) continue;
            if (node.start) continue;
            else {
                researchable = false;
                break;
            }
        }

        // Only enables; nothing here disables the button again.
        if(researchable) button.interactable = true;
    }

    private void SetColorBlock(ColorBlock colors) {
        button.colors = colors;
    }

    private void OnValidate() {
        label = GetComponentInChildren<TextMeshProUGUI>();

        // In the editor, an empty label takes the object's name.
        if (label.text == string.Empty) {
            label.text = transform.name;
        }
    }

    private void OnDestroy() {
        for (int i = 0; i < arrows.Count; i++) Destroy(arrows[i]);
    }
}
