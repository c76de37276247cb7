/*
 * The host's part of the example: it takes typed commands, turns them into input and button
 * presses, runs the stand-in's frames and prints what the screen would show as text. It holds no
 * game logic.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Host host = new Host(Console.Out);
        Console.WriteLine("Main menu. Commands: show, press NAME, click X Z, drag DX DY, scroll D, key NAME [VALUE], touch on|off, wait S, seed N, quit.");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // When input comes from a file or pipe, each command is echoed after "> ", so the
            // transcript shows what was typed above its output.
            if (Console.IsInputRedirected) Console.WriteLine("> " + line);
            if (!host.Run(line)) break;
        }
    }
}

public class Host
{
    readonly TextWriter output;
    /// <summary>
    /// This is computed once, from the screen size when Host is first used. Every drag and pinch
    /// starts from this point.
    /// </summary>
    static readonly Vector3 center = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

    // Registers the scenes and starts in the main menu.
    public Host(TextWriter output)
    {
        this.output = output;
        Scenes.Register();
        // LoadScene only records the scene as pending. The Engine.Frame call below builds the menu
        // and runs Awake and Start, so the menu exists before the first command.
        SceneManager.LoadScene("MainMenu");
        Engine.Frame();
    }

    // Runs one command; false once the game has quit.
    public bool Run(string line)
    {
        // Runs of spaces yield no empty words, so a blank or all-space line is ignored and the
        // game keeps running.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        try
        {
            switch (w[0])
            {
                // One frame runs before printing, so the output reflects anything the previous
                // command scheduled.
                case "show": Frames(1); Show(); break;
                // The remaining words are rejoined with single spaces, so a two-word name such as
                // New Game can be typed as it reads.
                case "press": Press(string.Join(" ", w.Skip(1))); break;
                case "click": Click(int.Parse(w[1]), int.Parse(w[2])); break;
                case "drag": Drag(new Vector2(Number(w[1]), Number(w[2]))); break;
                case "scroll": Scroll(int.Parse(w[1])); break;
                case "key":
                    // With a value, the axis keeps it on later frames until set again. Without
                    // one, the name counts as pressed for the next frame only, because Input
                    // clears buttons at the end of each frame.
                    if (w.Length > 2) Input.SetAxis(w[1], Number(w[2]));
                    else Input.PressButton(w[1]);
                    Frames(1);
                    break;
                case "touch": Input.touchSupported = w[1] == "on"; Frames(1); break;
                // Seconds become frames at the fixed 0.02 s step. For example, wait 1 runs 50
                // frames, wait 0.5 runs 25, and wait 0.001 rounds to 0 but still runs one frame.
                case "wait": Frames((int)Math.Max(1, Math.Round(Number(w[1]) / Time.deltaTime))); break;
                case "seed": UnityEngine.Random.InitState(int.Parse(w[1])); Frames(1); break;
                case "quit": return false;
                default: output.WriteLine("unknown command " + w[0]); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            output.WriteLine("usage: show | press NAME | click X Z | drag DX DY | scroll D | key NAME [VALUE] | touch on|off | wait S | seed N | quit");
        }
        // This is checked after every command, including failed ones, because a pressed button or
        // key may have ended the game during its frames.
        if (Engine.quit) output.WriteLine("The game has quit.");
        return !Engine.quit;
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Frames(int n)
    {
        // The loop stops as soon as a frame sets Engine.quit, so the rest of a long wait is
        // skipped.
        for (int i = 0; i < n && !Engine.quit; i++) Engine.Frame();
    }

    void Press(string name)
    {
        // Visible objects are searched in hierarchy order. The first button whose object name,
        // clone name or any visible text beneath it equals the name wins. A hidden button cannot
        // be pressed.
        Button button = Visible().Select(t => t.GetComponent<Button>()).FirstOrDefault(b => b != null &&
            (b.name == name || b.name == name + "(Clone)" || Texts(b.transform).Contains(name)));
        if (button == null) output.WriteLine("no button \"" + name + "\" on screen");
        else if (!button.interactable) output.WriteLine("\"" + name + "\" is not interactable");
        else button.onClick.Invoke();
        Frames(1);
    }

    // A quick left click (or tap) where the centre of cell (x, z) shows on screen.
    void Click(int x, int z)
    {
        // The cell centre is (x + 0.5, 0, z + 0.5) on the ground. With no main camera, a point
        // with z -1 is made so the off-screen branch reports the cell.
        Vector3 p = Camera.main == null ? new Vector3(0, 0, -1) : Camera.main.WorldToScreenPoint(new Vector3(x + 0.5f, 0, z + 0.5f));
        // A z of zero or less means the point is behind the camera.
        if (p.z <= 0 || p.x < 0 || p.x > Screen.width || p.y < 0 || p.y > Screen.height)
        {
            output.WriteLine("cell (" + x + ", " + z + ") is not on screen");
            Frames(1);
            return;
        }
        // This takes two frames, pointer down and then released at the same spot. With the mouse,
        // this gives a button-down frame and then a button-up frame.
        Pointer(p, TouchPhase.Began);
        Pointer(p, TouchPhase.Ended);
    }

    // Presses at the centre of the screen, moves by d over 15 frames and lets go.
    void Drag(Vector2 d)
    {
        Pointer(center, TouchPhase.Began);
        // There are fifteen Moved frames, each a fifteenth further along. For example, drag 30 0
        // moves 2 pixels a frame and ends 30 pixels right; the whole drag takes 17 frames.
        for (int i = 1; i <= 15; i++) Pointer(center + new Vector3(d.x, d.y, 0) * (i / 15f), TouchPhase.Moved);
        Pointer(center + new Vector3(d.x, d.y, 0), TouchPhase.Ended);
    }

    void Pointer(Vector3 p, TouchPhase phase)
    {
        if (Input.touchSupported)
        {
            Input.SetTouches(new Touch { position = p, phase = phase });
        }
        else
        {
            Input.mousePosition = p;
            // In mouse mode the button is held for Began and Moved and released only for Ended.
            // The phase has no other effect here.
            Input.SetMouseButton(phase != TouchPhase.Ended);
        }
        Frames(1);
    }

    // The wheel turned d notches, one a frame; with touch, a pinch whose fingers spread d pixels.
    void Scroll(int d)
    {
        int step = Math.Sign(d);
        if (Input.touchSupported)
        {
            // This runs |d| + 1 frames. With d = 3, each finger sits 50, 51, 52 and 53 pixels from
            // the centre; with d = -3 it sits 50, 49, 48 and 47. With d = 0 there is one frame at
            // 50.
            for (int i = 0; i <= Math.Abs(d); i++)
            {
                Vector3 spread = new Vector3(50 + i * step, 0, 0);
                Input.SetTouches(new Touch { position = center - spread, phase = TouchPhase.Moved, fingerId = 0 },
                    new Touch { position = center + spread, phase = TouchPhase.Moved, fingerId = 1 });
                Frames(1);
            }
        }
        else
        {
            // Only the sign is used. For example, scroll -4 holds the axis at -1 for four frames,
            // then resets it to 0; scroll 0 runs no frames here.
            Input.SetAxis("Mouse ScrollWheel", step);
            Frames(Math.Abs(d));
            Input.SetAxis("Mouse ScrollWheel", 0);
        }
        Frames(1);
    }

    // Active objects whose scale is not collapsed to zero, in hierarchy order.
    static IEnumerable<Transform> Visible(Transform t = null)
    {
        if (t == null) return Engine.Roots.ToArray().SelectMany(r => Visible(r.transform));
        // An inactive object, or one with x scale under 1e-4, hides itself and its whole subtree,
        // so children of a hidden parent are never returned.
        if (!t.gameObject.activeSelf || Math.Abs(t.localScale.x) < 1e-4) return Enumerable.Empty<Transform>();
        return new[] { t }.Concat(t.Cast<Transform>().SelectMany(Visible));
    }

    static List<string> Texts(Transform t) => Visible(t).Select(x => x.GetComponent<TextMeshProUGUI>()).Where(x => x != null).Select(x => x.text).ToList();

    void Show()
    {
        GameManager game = GameManager.instance;
        if (game != null && game.map.tiles != null) ShowMap(game);
        var lines = new Dictionary<string, List<string>>();
        foreach (Transform t in Visible())
        {
            Button b = t.GetComponent<Button>();
            string item;
            // A button entry shows its object name, its visible texts in quotes, and a note if it
            // cannot be pressed.
            if (b != null) item = "[" + t.name + string.Concat(Texts(t).Select(x => " \"" + x + "\"")) + "]" + (b.interactable ? "" : " (not interactable)");
            else if (t.GetComponent<TextMeshProUGUI>() != null && t.GetComponentInParent<Button>() == null) item = "\"" + t.GetComponent<TextMeshProUGUI>().text + "\"";
            else continue;
            string owner = Owner(t);
            if (!lines.ContainsKey(owner)) lines[owner] = new List<string>();
            lines[owner].Add(item);
        }
        foreach (var pair in lines) output.WriteLine(pair.Key + ": " + string.Join("  ", pair.Value));
    }

    static string Owner(Transform t)
    {
        // The climb starts at t itself, so an object that is a root or carries Player or
        // Interacable owns its own items.
        for (Transform a = t; a != null; a = a.parent)
        {
            if (a.parent == null || a.GetComponent<Player>() != null || a.GetComponent<Interacable>() != null) return a.name;
        }
        return t.name;
    }

    void ShowMap(GameManager game)
    {
        MapController map = game.map;
        Player current = game.currentPlayer;
        Player[] players = game.transform.Cast<Transform>().Select(t => t.GetComponent<Player>()).Where(p => p != null).ToArray();
        var occupant = new Dictionary<Vector2Int, char>();
        for (int k = 0; k < players.Length; k++)
        {
            foreach (Interacable i in players[k].Interactables)
            {
                // A player's units get a digit and their other interactables a letter, offset by
                // the player's index: player 0 shows 1 and A, player 1 shows 2 and B. A later item
                // on the same cell overwrites an earlier one.
                occupant[game.ToVector2Int(i.transform.position)] = (char)((i is Unit ? '1' : 'A') + k);
            }
        }
        var marks = new Dictionary<Vector2Int, char>();
        foreach (Transform h in map.worldCanvas.transform)
        {
            // A highlight whose blue channel is over 0.5 shows +; any other colour shows x.
            if (h.name == "Highlight(Clone)") marks[game.ToVector2Int(h.position)] = h.GetComponent<Image>().color.b > 0.5f ? '+' : 'x';
        }
        Vector2Int? focus = current.focus == null ? null : game.ToVector2Int(current.focus.transform.position);
        output.WriteLine(current.name + " sees:");
        // Each column header is 4 characters wide, matching the 4 characters each cell writes
        // below it.
        output.WriteLine("     " + string.Concat(Enumerable.Range(0, map.size.x).Select(x => x.ToString().PadLeft(3) + " ")));
        // Rows run from the highest z down, so larger z is printed at the top.
        for (int z = map.size.y - 1; z >= 0; z--)
        {
            string row = z.ToString().PadLeft(3) + " |";
            for (int x = 0; x < map.size.x; x++)
            {
                Vector2Int cell = new Vector2Int(x, z);
                TileHandler tile = map.tiles[x, z];
                bool fog = current.clouds[x, z].gameObject.activeSelf;
                // When several marks apply, a highlight beats a tile frame, which beats the focus
                // cell, which beats an info sign.
                char mark = marks.TryGetValue(cell, out char m) ? m : tile.transform.Find("Tile Frame(Clone)") != null ? '@'
                    : focus == cell ? '*' : tile.InfoSign != null ? '$' : ' ';
                // A cell under the current player's cloud prints ## and hides tile, occupant and
                // mark. Otherwise it prints the tile letter, the occupant or a dot, and the mark.
                row += fog ? " ## " : " " + Scenes.Symbols[tile.tileInfo.name] + (occupant.TryGetValue(cell, out char o) ? o : '.') + mark;
            }
            output.WriteLine(row);
        }
        output.WriteLine("tiles: " + string.Join(", ", Scenes.Symbols.Select(p => p.Value + " " + p.Key)) + "; ## cloud");
        output.WriteLine("second letter: 1, 2 unit and A, B village of player 1, 2; third: + reachable, x reachable but held, * focus, @ framed, $ sign");
        // The focus distance is read from the DepthOfField in the profile of the root named Post
        // Processing, which GameScene builds.
        Engine.Roots.First(r => r.name == "Post Processing").GetComponent<Volume>().profile.TryGet(out DepthOfField dof);
        output.WriteLine("camera at " + Camera.main.transform.position + ", depth of field focus " + dof.focusDistance.value.ToString("F2", CultureInfo.InvariantCulture));
    }
}
