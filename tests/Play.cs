/*
 * Drives the example's scenes as a user would: typed commands through the example's host, then a
 * look at what the game holds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    public static StringWriter output;
    static Host host;

    // What the host and the game print.
    public static string log => output.ToString();

    // The main menu, fresh.
    public static void Menu()
    {
        Engine.quit = false;
        Input.touchSupported = false;
        output = new StringWriter();
        System.Console.SetOut(output);
        host = new Host(output);
    }

    // A new game on a fixed seed: with 7, Anna's settler stands on grass at (2, 5) beside wheat at
    // (1, 6) and beach at (2, 7); Ben's stands at (8, 2).
    public static void New(int seed = 7)
    {
        Menu();
        Run("seed " + seed, "press New Game", "wait 1");
    }

    // The game scene with a change made before it wakes, as an edited scene would load.
    public static void Variant(System.Action<GameManager> change)
    {
        Menu();
        Engine.AddScene("Variant", () =>
        {
            Scenes.GameScene();
            change(Find("GameManager").GetComponent<GameManager>());
        });
        SceneManager.LoadScene("Variant");
        Engine.Frame();
    }

    public static void Run(params string[] lines)
    {
        foreach (string line in lines) host.Run(line);
    }

    public static void Click(Vector2Int cell) => Run("click " + cell.x + " " + cell.y);

    public static GameManager Game => GameManager.instance;
    public static Player[] Players => Game.transform.Cast<Transform>().Select(t => t.GetComponent<Player>()).Where(p => p != null).ToArray();
    public static Player Anna => Players[0];
    public static Player Ben => Players[1];
    public static Unit UnitOf(Player p) => p.Interactables.OfType<Unit>().FirstOrDefault();
    public static VillageController VillageOf(Player p) => p.Interactables.OfType<VillageController>().FirstOrDefault();
    public static Vector2Int Cell(Component c) => Game.ToVector2Int(c.transform.position);
    public static TileHandler Tile(int x, int z) => Game.map.tiles[x, z];

    // Highlight cells, blue or not.
    public static Dictionary<Vector2Int, bool> Highlights => Game.map.worldCanvas.transform.Cast<Transform>()
        .Where(h => h.name == "Highlight(Clone)").ToDictionary(h => Game.ToVector2Int(h.position), h => h.GetComponent<Image>().color.b > 0.5f);

    static IEnumerable<Transform> Tree(Transform t) => new[] { t }.Concat(t.Cast<Transform>().SelectMany(Tree));

    // The first object of that name, active ones first.
    public static Transform Find(string name, Transform under = null)
    {
        var all = (under == null ? Engine.Roots.SelectMany(r => Tree(r.transform)) : Tree(under)).Where(t => t.name == name);
        return all.FirstOrDefault(t => t.gameObject.activeInHierarchy) ?? all.FirstOrDefault();
    }

    public static string Text(string name, Transform under = null) => Find(name, under).GetComponent<TextMeshProUGUI>().text;
    public static Button Button(string name, Transform under = null) => Find(name, under).GetComponent<Button>();
}
