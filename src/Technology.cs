/*
 * Holds a technology's name and cost. ByName scans GameManager's technologies case-insensitively
 * and returns the first match, or null.
 */
using System;
using UnityEngine;

[Serializable]
public class Technology

{
    public string name;
    public int cost;

    public static Technology ByName(string name)
    {
        foreach(Technology b in GameManager.instance.technologies)
        {
            if (b.name.ToLower().Equals(name.ToLower())) return b;
        }
        return null;
    }
}
