// The rules the game's jobs rest on: camera, warning arrow, toad, crate blast and the saved
// configuration, each run through the game's own code.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PartTests
{
    /// <summary>A new game with no wave and no crate coming.</summary>
    static GameManager Quiet()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        return gm;
    }

    static void MoveSquad(GameManager gm, Vector3 to)
    {
        foreach (var s in gm.Soldiers) s.transform.position = new Vector3(to.x, 1, to.z);
        gm.Cursor.transform.position = new Vector3(to.x, 0, to.z);
    }

    static float Flat(Vector3 a, Vector3 b) => new Vector2(a.x - b.x, a.z - b.z).magnitude;

    static int State(Animator a) => a.GetCurrentAnimatorStateInfo(0).shortNameHash;

    [Fact]
    public void CameraStaysInThePlayfieldZoomsWithTheSquadAndSettles()
    {
        var gm = Quiet();
        var cam = Camera.main.GetComponent<CameraController>();
        Rect field = gm.GetPlayfieldBounds();

        // The squad in the far +x/+z corner: the view stops at the right and far edges.
        MoveSquad(gm, new Vector3(58, 0, 58));
        Engine.Run(200);
        Rect view = cam.GetCameraBounds();
        Assert.InRange(view.xMax, field.xMax - 0.01f, field.xMax + 0.01f);
        Assert.InRange(view.yMin, field.yMin - 0.01f, field.yMin + 0.01f);

        // In the -x/-z corner: the left and near edges.
        MoveSquad(gm, new Vector3(-58, 0, -58));
        Engine.Run(200);
        view = cam.GetCameraBounds();
        Assert.InRange(view.xMin, field.xMin - 0.01f, field.xMin + 0.01f);
        Assert.InRange(view.yMax, field.yMax - 0.01f, field.yMax + 0.01f);

        // Zoom from 9 to 15 by soldiers out of 16: 4 give 10.5, 20 are capped at 15.
        Assert.Equal(10.5f, Camera.main.orthographicSize, 3);
        gm.SpawnUnits(16, new Vector3(-58, 0, -58), gm.templateMarines);
        Engine.Run(2);
        Assert.Equal(15f, Camera.main.orthographicSize, 3);
        // A landscape screen makes it the half-width: divided by the aspect.
        Engine.SetScreen(1920, 1080);
        Engine.Run(2);
        Assert.Equal(15f * 1080 / 1920, Camera.main.orthographicSize, 3);

        // A focus nudge is capped at 2 units and fades out within half a second.
        cam.AddFocus(Vector3.right, 5);
        float peak = 0;
        for (int i = 0; i < 5; i++, Engine.Frame()) peak = Math.Max(peak, cam.transform.localPosition.x);
        Assert.Equal(2f, peak, 3);
        Engine.Run(30);
        Assert.Equal(0f, cam.transform.localPosition.magnitude, 3);

        // A shake shows at once, then its magnitude decays to nothing.
        cam.AddShake(0.8f);
        Engine.Run(6);
        float early = Play.Get<float>(cam, "_magnitudeShaking");
        Assert.InRange(early, 0.5f, 0.79f);
        Assert.NotEqual(0f, cam.transform.localPosition.magnitude, 3);
        Engine.Run(180);
        Assert.InRange(Play.Get<float>(cam, "_magnitudeShaking"), 0f, 0.01f);
        Assert.Equal(0f, cam.transform.localPosition.magnitude, 3);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WarningArrowPointsAtAnOffScreenTargetInsideTheSafeArea()
    {
        var gm = Quiet();
        var target = new GameObject("Target");
        Vector3 squad = gm.Barycenter.transform.position;
        var safe = new Rect(30, 100, 1000, 1700);
        Engine.SetScreen(1080, 1920, safe);

        // Right, far up and down-left of the squad: the arrow on the edge toward the target.
        foreach (var offset in new[] { new Vector3(40, 0, 3), new Vector3(-2, 0, 60), new Vector3(-30, 0, -8) })
        {
            target.transform.position = squad + offset;
            Scenes.Set(gm, ("_warningTarget", target), ("_timerShowTarget", 1f));
            Engine.Frame();
            Assert.True(gm._warning.activeSelf);

            Vector3 p = Camera.main.WorldToScreenPoint(target.transform.position);
            float dx = p.x - 540, dy = p.y - 960;
            float t = Math.Min(540 / Math.Abs(dx), 960 / Math.Abs(dy));
            float half = 24 * 2;  // half the 48 px arrow, times the HUD scale
            float x = Mathf.Clamp(540 + dx * t, safe.xMin + half, safe.xMax - half);
            float y = Mathf.Clamp(960 + dy * t, safe.yMin + half, safe.yMax - half);
            Vector3 arrow = gm._warning.transform.position;
            Assert.Equal(x, arrow.x, 1);
            Assert.Equal(y, arrow.y, 1);
        }

        // A target on screen hides it.
        target.transform.position = squad + new Vector3(2, 0, 2);
        Engine.Frame();
        Assert.False(gm._warning.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ToadBitesANearSoldierAndPullsAFarOneOnItsAnimationCue()
    {
        var gm = Quiet();
        // Near: the melee hit comes first, 15 damage.
        var near = gm.Soldiers[0];
        var biter = Play.Spawn<Toad>(gm.templateToad, Vector3.zero);
        biter.transform.position = near.transform.position + new Vector3(1.5f, 0, 0);
        Engine.Frame();
        Assert.Equal(85f, biter.Target.CurrentPv);
        Assert.Equal(Animator.StringToHash("Grabber_attack"), State(biter.GetComponentInChildren<Animator>()));
        // A dead target is let go.
        near.InstantDie();
        Engine.Run(2);
        biter.InstantDie();
        Engine.Frame();

        // Far: out of melee and marine range, in grab range; the tongue gets ready.
        var toad = Play.Spawn<Toad>(gm.templateToad, Vector3.zero);
        toad.transform.position = gm.Barycenter.transform.position + new Vector3(-14, 0, 0);
        var anim = toad.GetComponentInChildren<Animator>();
        Engine.Run(2);
        int prepare = Animator.StringToHash("Grabber_tongueprepare");
        Assert.Equal(prepare, State(anim));

        // The tongue sound comes once, past 75% of prepare.
        anim.Play("Grabber_tongueprepare", -1, 0.74f);
        Engine.Frame();
        Assert.False(Play.Shown("SoundTongue(Clone)"));
        anim.Play("Grabber_tongueprepare", -1, 0.76f);
        Engine.Frame();
        GameObject.Find("SoundTongue(Clone)").name = "FirstTongue";
        Engine.Run(2);
        Assert.False(Play.Shown("SoundTongue(Clone)"));

        // Past 100% the pull is armed and shoot plays.
        anim.Play("Grabber_tongueprepare", -1, 0.99f);
        Engine.Frame();
        Assert.Equal(prepare, State(anim));
        Engine.Frame();
        Assert.Equal(Animator.StringToHash("Grabber_tongueshoot"), State(anim));
        Assert.True(Play.Get<bool>(toad, "_isReadyToGrab"));

        // Shoot past 100% plays recover.
        anim.Play("Grabber_tongueshoot", -1, 0.97f);
        Engine.Frame();
        Assert.Equal(Animator.StringToHash("Grabber_tongueshoot"), State(anim));
        Engine.Frame();
        Assert.Equal(Animator.StringToHash("Grabber_tonguerecover"), State(anim));

        // Meanwhile the pull drags the target to the toad.
        var pulled = (Soldier)toad.Target;
        float before = Flat(pulled.transform.position, toad.transform.position);
        Engine.Run(12);
        Assert.InRange(Flat(pulled.transform.position, toad.transform.position), 0f, before / 3);
        // A dead target is let go mid-pull, also on a frame without a physics step.
        while (Engine.NextFrameHasFixedStep) Engine.Frame();
        pulled.InstantDie();
        // And while the tongue gets ready, just after the toad took a new target.
        while (Play.Get<float>(toad, "_timerFindTarget") < 0.15f) Engine.Frame();
        anim.Play("Grabber_tongueprepare", -1, 0.76f);
        Engine.Frame();
        ((Soldier)toad.Target).InstantDie();
        Engine.Run(3);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ALandingCrateKillsMobsAndPushesSoldiersInItsReach()
    {
        var gm = Quiet();
        foreach (var s in gm.Soldiers) Scenes.Set(s, ("_currentDamage", 0f), ("_currentPushBullet", 0f));
        Scenes.Set(gm, ("airDropTimer", 0f));
        for (int i = 0; i < 60 && gm.Payloads.Count == 0; i++) Engine.Frame();
        Play.Quiet(gm);
        var crate = gm.Payloads.Single();
        Vector3 c = crate.transform.position;

        // Reach: crate radius 1.5 + zergling radius 0.5 + 3.
        var inside = Play.Spawn<Zergling>(gm.templateZergling, c);
        var outside = Play.Spawn<Zergling>(gm.templateZergling, c);
        foreach (var mob in new[] { inside, outside }) Scenes.Set(mob, ("_currentSpeed", 0f), ("_currentDamage", 0f));
        inside.transform.position = c + new Vector3(0, 1.5f, 4.9f);
        outside.transform.position = c + new Vector3(0, 1.5f, -5.1f);

        // The frame before landing, one marine within reach and one out of it.
        while (Play.Get<float>(crate, "_loadingTimer") > 0 || Play.Get<float>(crate, "_landingTimer") > Engine.FrameStep) Engine.Frame();
        var camera = Camera.main.GetComponent<CameraController>();
        Assert.Equal(0f, Play.Get<float>(camera, "_magnitudeShaking"));
        Soldier pushed = gm.Soldiers[0], spared = gm.Soldiers[1];
        pushed.transform.position = c + new Vector3(-3, 2, 0);
        spared.transform.position = c + new Vector3(-6, 2, 0);
        Engine.Frame();

        Assert.Equal(0f, inside.CurrentPv);
        Assert.Equal(30f, outside.CurrentPv);
        Assert.Equal(0.25f, pushed.IgnoreControle);
        Assert.True(spared.IgnoreControle <= 0);
        Assert.Equal(0.8f, Play.Get<float>(camera, "_magnitudeShaking"), 3);
        Engine.Run(10);
        Assert.DoesNotContain(inside, gm.Mobs);
        Assert.Contains(outside, gm.Mobs);
        Assert.True(Flat(pushed.transform.position, c) > 6);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ConfigurationIsPickedOnceSavedOnPauseOrQuitAndLoadedAtLaunch()
    {
        // First launch: a control mode is picked, saved and reported.
        Play.Menu();
        int picked = PlayerPrefs.GetInt("isControlJoystick", -1);
        Assert.Contains(picked, new[] { 0, 1 });
        Assert.Equal(1, PlayerPrefs.GetInt("FirstPlay"));
        Assert.Contains("GameAnalytics design isControlJoystick " + picked, Engine.Logs);

        // Pausing the app saves the mixer, version and control mode; resuming saves nothing.
        var mixer = GameObject.Find("UI").GetComponent<StartOptions>().mainMixer;
        mixer.SetFloat("musicVol", -12f);
        mixer.SetFloat("sfxVol", -6f);
        InputManager.JoystickControls = picked == 0;
        Engine.SendToAll("OnApplicationPause", true);
        Assert.Equal(-12f, PlayerPrefs.GetFloat("musicVol"));
        Assert.Equal(-6f, PlayerPrefs.GetFloat("sfxVol"));
        Assert.Equal(Application.version, PlayerPrefs.GetString("version"));
        Assert.Equal(1 - picked, PlayerPrefs.GetInt("isControlJoystick"));
        mixer.SetFloat("musicVol", -30f);
        Engine.SendToAll("OnApplicationPause", false);
        Assert.Equal(-12f, PlayerPrefs.GetFloat("musicVol"));
        Engine.SendToAll("OnApplicationQuit");
        Assert.Equal(-30f, PlayerPrefs.GetFloat("musicVol"));

        // Next launch: the saved mode stays, nothing is reported, the mixer gets the volumes.
        Play.Menu(keepPrefs: true);
        Assert.Equal(1 - picked, PlayerPrefs.GetInt("isControlJoystick"));
        Assert.DoesNotContain(Engine.Logs, l => l.StartsWith("GameAnalytics design"));
        mixer = GameObject.Find("UI").GetComponent<StartOptions>().mainMixer;
        mixer.GetFloat("musicVol", out float music);
        mixer.GetFloat("sfxVol", out float sfx);
        Assert.Equal(-30f, music);
        Assert.Equal(-6f, sfx);
        Assert.Empty(Engine.Errors);
    }
}
