// Runs the game as the start command does: the example's scenes on the engine stand-in, with a
// fresh PlayerPrefs file for each test.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static string PrefsFile;

    /// <summary>The menu scene, its first frames run; PlayerPrefs as given, else empty.</summary>
    public static void Menu(bool keepPrefs = false)
    {
        if (!keepPrefs)
        {
            PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + System.Guid.NewGuid() + ".txt");
        }
        Engine.Reset(PrefsFile);
        Engine.LogWriter = null;
        IMGUIDebug.Debug = false;
        Scenes.Register();
        Engine.Start(0);
        Engine.Run(2);
    }

    /// <summary>The game scene reached through the start button, randomness seeded.</summary>
    public static GameManager Game(int seed = 1, bool video = false, bool screenshot = false, bool freeFly = false)
    {
        Menu();
        return Start(seed, video, screenshot, freeFly);
    }

    /// <summary>From the menu, the start button, then frames until the new game has begun.</summary>
    public static GameManager Start(int seed = 1, bool video = false, bool screenshot = false, bool freeFly = false)
    {
        Scenes.VideoMode = video;
        Scenes.ScreenshotMode = screenshot;
        Scenes.FreeFly = freeFly;
        Random.InitState(seed);
        try
        {
            Click("StartButton");
            for (int i = 0; i < 120 && !(GameManager.Instance && GameManager.Instance.Soldiers.Count > 0); i++) Engine.Frame();
        }
        finally
        {
            Scenes.VideoMode = Scenes.ScreenshotMode = Scenes.FreeFly = false;
        }
        Assert.Empty(Engine.Errors);
        return GameManager.Instance;
    }

    /// <summary>No waves and no crates from now on.</summary>
    public static void Quiet(GameManager gm) => Scenes.Set(gm, ("_timerSpawnMob", 1e6f), ("airDropTimer", 1e6f));

    public static void Click(string button) => GameObject.Find(button).GetComponent<Button>().onClick.Invoke();

    public static bool Shown(string name) => GameObject.Find(name) != null;

    /// <summary>A field by name, private or inherited.</summary>
    public static T Get<T>(object target, string field) => (T)Scenes.Field(target, field).GetValue(target);

    /// <summary>A method by name, private or inherited.</summary>
    public static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(target, args);

    public static T Spawn<T>(GameObject template, Vector3 position) where T : Unit
    {
        var gm = GameManager.Instance;
        gm.SpawnUnits(1, position, template);
        return (T)(template.GetComponent<Soldier>() ? (Unit)gm.Soldiers.Last() : gm.Mobs.Last());
    }
}
