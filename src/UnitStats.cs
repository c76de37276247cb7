/*
 * Data asset of a unit type's moves per turn, defense, attack, cost and view distance.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "UnitStats", menuName = "Custom/UnitStats")]
public class UnitStats : ScriptableObject
{
    [Space(25)]
    public int fpt;
    public int movesPerTurn = 1;
    public float defense;
    public float attack;

    public int cost = 1;

    public int viewDistance = 2;
}
