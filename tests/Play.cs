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
    public static void Menu(bool keepPrefs = false, bool fps = false)
    {
        if (!keepPrefs)
        {
            PrefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + System.Guid.NewGuid() + ".txt");
        }
        Engine.Reset(PrefsFile);
        Engine.LogWriter = null;
        IMGUIDebug.Debug = fps;
        Scenes.Register();
        Engine.Start(0);
        Engine.Run(2);
    }

    /// <summary>The game scene reached through the start button, randomness seeded.</summary>
    public static GameManager Game(int seed = 1, bool video = false, bool screenshot = false, bool freeFly = false)
    {
        Scenes.VideoMode = video;
        Scenes.ScreenshotMode = screenshot;
        Scenes.FreeFly = freeFly;
        try
        {
            Menu();
            Click("StartButton");
            Engine.Run(31);
        }
        finally
        {
            Scenes.VideoMode = Scenes.ScreenshotMode = Scenes.FreeFly = false;
        }
        Random.InitState(seed);
        Assert.Empty(Engine.Errors);
        return GameManager.Instance;
    }

    public static void Click(string button) => GameObject.Find(button).GetComponent<Button>().onClick.Invoke();

    public static bool Shown(string name) => GameObject.Find(name) != null;

    public static T Spawn<T>(GameObject template, Vector3 position) where T : Unit
    {
        var gm = GameManager.Instance;
        gm.SpawnUnits(1, position, template);
        return (T)(Unit)(typeof(Soldier).IsAssignableFrom(typeof(T)) ? (Unit)gm.Soldiers.Last() : gm.Mobs.Last());
    }
}
