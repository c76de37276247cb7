/*
 * Data asset holding one tile type's settings, such as its prefab, whether it is standable, its
 * required technology, production cost and income, and its modifications. Every field but
 * modifications is hidden from the default inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Tile", menuName = "Custom/Tile")]
public class Tile : ScriptableObject
{
    [HideInInspector] public GameObject tilePrefab;

    [HideInInspector] public bool standable;
    [HideInInspector] public int prop;
    [HideInInspector] public bool randomRotation = true;

    [HideInInspector] public bool IsRecource = false;
    [HideInInspector] public string requiredTechnology;

    [HideInInspector] public bool advanced = false;

    [HideInInspector] public int productionCost = 1;
    [HideInInspector] public int productionCoinsPerTurn = 0;

    [HideInInspector] public float countPerHoundred = 0;
    [HideInInspector] public int distance = 0;

    [Space(25)] public Tile[] modifications;
    [HideInInspector] public Sprite recourceIcon;

    [HideInInspector] public bool inMapGeneration = true;
}
