// The start command: plays the engine's part for the game. It builds the two scenes, starts the
// menu, then reads one command a line from standard input and prints what changed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const string Usage = "commands: wait N | down X Y | drag X Y | up X Y | click start|pause|resume|restart|quit"
        + " | toggle joystick on|off | key K [N] | mouse X Y [right] | scroll D | screen W H";
    static readonly string[] Panels = { "MenuPanel", "PausePanel", "PauseButton", "ResumeButton", "CanvasHUD", "GameOver", "RestartButton", "Joystick", "Warning" };
    static readonly Dictionary<string, string> Buttons = new Dictionary<string, string>
    {
        ["start"] = "StartButton", ["pause"] = "PauseButton", ["resume"] = "ResumeButton", ["restart"] = "RestartButton", ["quit"] = "QuitButton",
    };

    public static int Main(string[] args)
    {
        bool fps = false;
        foreach (var arg in args)
        {
            switch (arg)
            {
                case "--video": Scenes.VideoMode = true; break;
                case "--screenshot": Scenes.ScreenshotMode = true; break;
                case "--freefly": Scenes.FreeFly = true; break;
                case "--fps": fps = true; break;
                default:
                    Console.Error.WriteLine("options: --video --screenshot --freefly --fps");
                    return 2;
            }
        }
        Engine.Reset();
        IMGUIDebug.Debug = fps;
        Scenes.Register();
        Engine.Start(0);
        var last = Status();
        Console.WriteLine(Line(last));
        string input;
        while (!Engine.QuitRequested && (input = Console.ReadLine()) != null)
        {
            var words = input.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            string error = Run(words);
            if (error != null)
            {
                Console.WriteLine(error);
                continue;
            }
            var now = Status();
            var changed = words[0] == "wait" ? now : now.Where(kv => !last.Contains(kv)).ToList();
            Console.WriteLine(changed.Count == 0 ? "no change" : Line(changed));
            last = now;
        }
        Engine.SendToAll("OnApplicationQuit");
        Console.WriteLine("quit");
        return 0;
    }

    static string Line(IEnumerable<KeyValuePair<string, string>> items) => string.Join("  ", items.Select(kv => kv.Key + "=" + kv.Value));

    /// <summary>Carries out one command; returns what it takes when it is wrong.</summary>
    static string Run(string[] w)
    {
        float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        try
        {
            switch (w[0])
            {
                case "wait" when w.Length == 2:
                    Engine.Run(int.Parse(w[1]));
                    return null;
                case "down" when w.Length == 3:
                    Engine.PointerDown(new Vector2(F(1), F(2)));
                    return null;
                case "drag" when w.Length == 3:
                    Engine.PointerDrag(new Vector2(F(1), F(2)));
                    return null;
                case "up" when w.Length == 3:
                    Engine.PointerUp(new Vector2(F(1), F(2)));
                    return null;
                case "click" when w.Length == 2 && Buttons.ContainsKey(w[1]):
                    var button = GameObject.Find(Buttons[w[1]]);
                    if (button == null) return "the " + w[1] + " button is not shown";
                    button.GetComponent<Button>().onClick.Invoke();
                    return null;
                case "toggle" when w.Length == 3 && w[1] == "joystick" && (w[2] == "on" || w[2] == "off"):
                    var toggle = GameObject.Find("ControlsToggle");
                    if (toggle == null) return "the controls toggle is not shown: click pause first";
                    toggle.GetComponent<Toggle>().isOn = w[2] == "on";
                    return null;
                case "key" when w.Length == 2 || w.Length == 3:
                    var key = ParseKey(w[1]);
                    if (key == KeyCode.None) return "keys: b z q s d up down left right";
                    AwaitFixedStep();
                    Engine.KeyDown(key);
                    Engine.Run(w.Length == 3 ? int.Parse(w[2]) : 1);
                    Engine.KeyUp(key);
                    return null;
                case "mouse" when w.Length == 3 || (w.Length == 4 && w[3] == "right"):
                    Engine.Mouse(new Vector3(F(1), F(2), 0), w.Length == 4);
                    return null;
                case "scroll" when w.Length == 2:
                    AwaitFixedStep();
                    Engine.Scroll(F(1));
                    Engine.Frame();
                    return null;
                case "screen" when w.Length == 3:
                    Engine.SetScreen(int.Parse(w[1]), int.Parse(w[2]));
                    return null;
            }
        }
        catch (FormatException)
        {
        }
        return Usage;
    }

    /// <summary>The camera reads keys and the wheel in FixedUpdate: a press lands on a frame that has one.</summary>
    static void AwaitFixedStep()
    {
        while (!Engine.NextFrameHasFixedStep && Time.timeScale > 0) Engine.Frame();
    }

    static KeyCode ParseKey(string name)
    {
        switch (name.ToLowerInvariant())
        {
            case "up": return KeyCode.UpArrow;
            case "down": return KeyCode.DownArrow;
            case "left": return KeyCode.LeftArrow;
            case "right": return KeyCode.RightArrow;
        }
        return Enum.TryParse(name, true, out KeyCode key) ? key : KeyCode.None;
    }

    static string V(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:F1},{1:F1},{2:F1})", v.x, v.y, v.z);

    /// <summary>Where each thing shows on the screen, in pixels, for a finger to reach it.</summary>
    static string OnScreen(IEnumerable<(string what, Transform where)> things) => string.Concat(things.Select(t =>
    {
        var p = Camera.main.WorldToScreenPoint(t.where.position);
        return string.Format(CultureInfo.InvariantCulture, " {0}@({1:F0},{2:F0})", t.what, p.x, p.y);
    }));

    static List<KeyValuePair<string, string>> Status()
    {
        var s = new List<KeyValuePair<string, string>>();
        void Add(string key, object value) => s.Add(new KeyValuePair<string, string>(key, Convert.ToString(value, CultureInfo.InvariantCulture)));
        Add("time", Time.time.ToString("F2", CultureInfo.InvariantCulture));
        var gm = GameManager.Instance;
        if (gm)
        {
            Add("score", gm._littleScore.GetComponent<Text>().text);
            Add("best", PlayerPrefs.GetInt("BestScore"));
            Add("soldiers", string.Join(",", gm.Soldiers.Select(u => u.GetType().Name + ":" + u.CurrentPv.ToString("F0", CultureInfo.InvariantCulture))));
            Add("mobs", string.Join(",", gm.Mobs.GroupBy(m => m.GetType().Name).Select(g => g.Key + ":" + g.Count())));
            Add("bullets", gm.Bullets.Count);
            Add("crates", gm.Payloads.Count + OnScreen(gm.Payloads.Select(p => (p.Targetable ? "landed" : "falling", p.transform))));
            Add("pickups", gm.Collectibles.Count + OnScreen(gm.Collectibles.Select(c => (c.GetType().Name.Replace("Collectible", ""), c.transform))));
            Add("waves", gm._nbWaveSpawed);
            Add("cursor", V(gm.Cursor.transform.position));
            var cam = Camera.main.transform;
            Add("camera", V(cam.position) + " turned " + V(cam.eulerAngles) + " size " + Camera.main.orthographicSize.ToString("F1", CultureInfo.InvariantCulture));
            Add("gameover", gm.IsGameOver ? "yes" : "no");
        }
        else
        {
            var best = GameObject.Find("BestScore");
            Add("menu", best ? best.GetComponent<Text>().text : "no best score");
        }
        Add("shown", string.Join(",", Panels.Where(p => GameObject.Find(p) != null)));
        foreach (var label in Engine.GuiLabels)
            Add("gui", label.text + " at " + V(new Vector3(label.rect.x, label.rect.y, 0)));
        return s;
    }
}
