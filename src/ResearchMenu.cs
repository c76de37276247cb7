/*
 * Closes the menu on Cancel and supplies the arrow prefab for nodes.
 */
using UnityEngine;

public class ResearchMenu : MonoBehaviour
{
    public GameObject arrowPrefab;

    private void Update() {
        if (Input.GetButtonDown("Cancel")) gameObject.SetActive(false);
    }
}
