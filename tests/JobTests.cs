// One test for each of the game's jobs, run as the start command runs them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds a scene through Play, drives it frame by frame with Engine.Run, Engine.Frame
/// and the Engine input calls, then checks objects, UI text, PlayerPrefs and logs. Static switches
/// such as InputManager.JoystickControls and IMGUIDebug.Debug are set inside the tests that need
/// them.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Drops the height so positions compare on the ground plane only. A marine placed at (9, 1, 6)
    /// flattens to (9, 0, 6), so distances ignore how high a unit or the cursor sits.
    /// </summary>
    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

    [Fact]
    public void MenuStartLoadsTheGameScene()
    {
        // The first Menu call gives a scene to write the preference in. The second reloads with
        // keepPrefs, so the label is built from the stored 42.
        Play.Menu();
        PlayerPrefs.SetInt("BestScore", 42);
        Play.Menu(keepPrefs: true);
        Assert.Equal("Best 42", GameObject.Find("BestScore").GetComponent<Text>().text);

        var fade = GameObject.Find("FadeImage").GetComponent<CanvasGroup>();
        Play.Click("StartButton");
        // After 20 frames the fade is past half, but the game scene has not yet replaced the menu.
        // Assert.False on GameManager.Instance relies on UnityEngine.Object's bool conversion,
        // which is false while there is no live instance.
        Engine.Run(20);
        Assert.True(fade.alpha > 0.5f);
        Assert.False(GameManager.Instance);
        Engine.Run(20);
        Assert.True(GameManager.Instance);
        Assert.False(Play.Shown("MenuPanel"));
        var music = GameObject.Find("UI").GetComponent<AudioSource>();
        Assert.Equal("GameMusic", music.clip.name);
        Assert.True(music.isPlaying && music.loop);
        Engine.Run(35);
        Assert.Equal(0f, fade.alpha);

        // With next scene 0 the menu's own group fades out and the menu hides in the same scene.
        Play.Menu();
        var menu = GameObject.Find("UI").GetComponent<CanvasGroup>();
        menu.GetComponent<StartOptions>().menuSettingsData.nextSceneIndex = 0;
        Play.Click("StartButton");
        Engine.Run(15);
        // Midway through the fade the menu still shows. It hides only once alpha reaches 0, and
        // the 30 further frames check that no scene load follows.
        Assert.InRange(menu.alpha, 0.3f, 0.7f);
        Assert.True(Play.Shown("MenuPanel"));
        Engine.Run(20);
        Assert.Equal(0f, menu.alpha);
        Assert.False(Play.Shown("MenuPanel"));
        Engine.Run(30);
        Assert.False(GameManager.Instance);
    }

    [Fact]
    public void NewGameStartsFourMarinesAtTheOrigin()
    {
        Play.Menu();
        // The best score is written between loading the menu and starting, so the game's small
        // best label reads 120.
        PlayerPrefs.SetInt("BestScore", 120);
        var gm = Play.Start();
        Assert.Equal(4, gm.Soldiers.Count(s => s is Marine && Flat(s.transform.position).magnitude < 1f));
        Assert.Equal("0", gm._littleScore.GetComponent<Text>().text);
        Assert.Equal("Best 120", gm._littleBestScore.GetComponent<Text>().text);
        Assert.Contains("GameAnalytics progression Start world01", Engine.Logs);
        // The private timer for the first crate, read through Play.Get, starts somewhere between 7
        // and 10.5.
        float drop = Play.Get<float>(gm, "airDropTimer");
        Assert.InRange(drop, 7f, 10.5f);

        // There are no mobs after 50 frames and some after 70, so the first wave arrives between
        // those two counts.
        Engine.Run(50);
        Assert.Empty(gm.Mobs);
        Engine.Run(20);
        Assert.NotEmpty(gm.Mobs);
    }

    [Fact]
    public void WavesComeFromBeyondTheCameraEdge()
    {
        var gm = Play.Game();
        // 61 frames are enough for exactly one wave of 5 to 7 zerglings.
        Engine.Run(61);
        Assert.Equal(1, gm._nbWaveSpawed);
        var view = Camera.main.GetComponent<CameraController>().GetCameraBounds();
        var field = gm.GetPlayfieldBounds();
        Assert.InRange(gm.Mobs.Count, 5, 7);
        foreach (var mob in gm.Mobs)
        {
            var p = mob.transform.position;
            Assert.IsType<Zergling>(mob);
            // A mob must lie outside the camera view on at least one side. These rects hold the
            // larger z in yMin, so the z tests and the field range run the opposite way from the x
            // ones. The 9 unit margin keeps spawns inside the playfield.
            Assert.True(p.x < view.xMin || p.x > view.xMax || p.z > view.yMin || p.z < view.yMax);
            Assert.InRange(p.x, field.xMin + 9, field.xMax - 9);
            Assert.InRange(p.z, field.yMax + 9, field.yMin - 9);
        }
        // The warning shows with the wave and is gone 70 frames later.
        Assert.True(Play.Shown("Warning"));
        Engine.Run(70);
        Assert.False(Play.Shown("Warning"));
    }

    [Fact]
    public void TapSteeringMovesTheSquadToTheTouchedPoint()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        // Joystick mode is static, so it is set here rather than left to whatever an earlier test
        // chose.
        InputManager.JoystickControls = false;
        var camera = Camera.main;
        float size = camera.orthographicSize;
        var screen = new Vector2(700, 1500);
        var ray = camera.ScreenPointToRay(screen);
        // Height along the ray is origin.y + t × direction.y, so t = (origin.y − 0.01) /
        // −direction.y reaches height 0.01. For example, an origin at height 20 with direction.y
        // −0.5 gives t = 39.98.
        var touched = ray.GetPoint((ray.origin.y - 0.01f) / -ray.direction.y);

        // Pressing places the cursor at once on the touched ground point.
        Engine.PointerDown(screen);
        Assert.True(gm.Cursor.activeSelf);
        Assert.True((gm.Cursor.transform.position - touched).magnitude < 0.05f);
        // While the pointer is held, the camera zooms in by more than one unit of orthographic
        // size and life bars hide. After release it zooms back to within half a unit and the bars
        // return.
        Engine.Run(30);
        Assert.True(camera.orthographicSize < size - 1);
        Assert.False(gm.Soldiers[0].LifeBar.GetComponent<LifeBar>()._bar.GetComponent<Renderer>().enabled);
        Engine.PointerUp(screen);
        // 90 frames let the squad gather within 2 units of the cursor.
        Engine.Run(90);
        Assert.True(Flat(gm.Barycenter.transform.position - gm.Cursor.transform.position).magnitude < 2f);
        Assert.True(camera.orthographicSize > size - 0.5f);
        Assert.True(gm.Soldiers[0].LifeBar.GetComponent<LifeBar>()._bar.GetComponent<Renderer>().enabled);
        // The squad spreads: no two soldiers closer than their two radii.
        foreach (var a in gm.Soldiers)
            Assert.All(gm.Soldiers.Where(b => b != a), b => Assert.True(Flat(a.transform.position - b.transform.position).magnitude > 0.999f));

        // Sent behind the wall (x 13 to 15), the squad stops at it.
        gm.Cursor.transform.position = new Vector3(20, 0, 6);
        // The spacing check gives a soldier radius of 0.5. So 12.51 is the wall face at x 13, less
        // one radius, plus 0.01 of slack.
        Engine.Run(240);
        Assert.All(gm.Soldiers, s => Assert.InRange(s.transform.position.x, 11f, 12.51f));
    }

    [Fact]
    public void JoystickSteeringPutsTheCursorTenUnitsFromTheSquad()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        InputManager.JoystickControls = true;
        var joystick = GameObject.Find("TouchArea").GetComponent<InputManager>()._joystick;

        // The joystick appears where the pointer went down, in screen coordinates.
        Engine.PointerDown(new Vector2(300, 800));
        Assert.True(joystick.activeSelf);
        Assert.Equal(new Vector3(300, 800, 0), joystick.transform.position);
        Engine.PointerDrag(new Vector2(500, 800));
        var stick = joystick.transform.Find("Stick");
        // Dragged 200 pixels right, the stick is held 80 pixels from the base at (300, 800),
        // giving x 380. It keeps that place while the drag lasts.
        Assert.Equal(new Vector3(380, 800, 0), stick.position);
        Engine.Run(10);
        Assert.Equal(new Vector3(380, 800, 0), stick.position);
        var bary = gm.Barycenter.transform.position;
        // A full push to the right puts the cursor 10 world units along +x from the squad's
        // barycenter.
        Assert.True((gm.Cursor.transform.position - (bary + new Vector3(10, 0, 0))).magnitude < 0.5f);

        Engine.PointerUp(new Vector2(500, 800));
        Assert.False(joystick.activeSelf);
        // Releasing hides the joystick and puts the cursor back on the barycenter.
        Assert.Equal(gm.Barycenter.transform.position, gm.Cursor.transform.position);
    }

    [Fact]
    public void MarinesShootWhatNoWallHides()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        // One marine: another one in its line of fire would let it shoot.
        foreach (var s in gm.Soldiers.Skip(1).ToList()) s.InstantDie();
        // With the cursor on the marine, it stays at x 9. The zergling at x 19.2 stands beyond the
        // wall, which spans x 13 to 15.
        gm.Cursor.transform.position = new Vector3(9, 0, 6);
        gm.Soldiers[0].transform.position = new Vector3(9, 1, 6);
        var zergling = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(19.2f, 0, 6));
        Engine.Run(2);
        Scenes.Set(zergling, ("_currentSpeed", 0f));
        Engine.Run(60);
        // With its speed zeroed the zergling stays hidden: after 60 frames it keeps its full 30
        // and no bullet was fired.
        Assert.Equal(30f, zergling.CurrentPv);
        Assert.Empty(gm.Bullets);

        // Moved to x 4, in the open, it can be shot. The loop steps at most 60 frames until the
        // first hit lowers its 30.
        zergling.transform.position = new Vector3(4, 1.5f, 8);
        var forces = Play.Get<List<Unit.Force>>(zergling, "_forces");
        for (int i = 0; i < 60 && zergling.CurrentPv == 30; i++) Engine.Frame();
        // A hit pushes along the bullet's way, from the marine at x 9 toward x 4.
        Assert.Contains(forces, f => f.type == Unit.ForceType.BULLET_MARINES && f.dir.x < 0);
        Engine.Run(60);
        Assert.False(zergling);
        // One zergling is worth 10 points.
        Assert.Equal("10", gm._littleScore.GetComponent<Text>().text);

        // With the first one dead, the marine takes the next; one that dies before the shot is
        // let go, and a bullet whose target died flies on to where it was and goes away.
        var marine = gm.Soldiers[0];
        var next = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(5, 0, 3));
        // Frames run, at most 60, until the marine aims at the new zergling. The cast to
        // MonoBehaviour makes the != go through UnityEngine.Object's operator.
        for (int i = 0; i < 60 && (MonoBehaviour)marine.Target != next; i++) Engine.Frame();
        next.InstantDie();
        next = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(5, 0, 3));
        // This waits, at most 60 frames, for the bullet aimed at the second zergling. That
        // zergling is then killed while the bullet flies.
        for (int i = 0; i < 60 && gm.Bullets.Count == 0; i++) Engine.Frame();
        var bullet = Assert.Single(gm.Bullets);
        next.InstantDie();
        Engine.Run(30);
        Assert.False(bullet);
        // Engine.Errors would hold any error logged while targets and bullets lose their objects.
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MedicHealsTheHurtSoldier()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        var medic = Play.Spawn<Medic>(gm.templateMedic, Vector3.zero);
        var hurt = gm.Soldiers[1];
        // 100 less 50 leaves 50. After 60 frames the medic has chosen this soldier and healed it
        // past 60.
        hurt.subPv(50, Damage.Type.BRUT);
        Engine.Run(60);
        Assert.Same(hurt, medic.Target);
        Assert.True(hurt.CurrentPv > 60);
    }

    [Fact]
    public void FlamerBurnsItsConeAndBlowsUpOnDeath()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        var flamer = Play.Spawn<Flammer>(gm.templateFlammer, Vector3.zero);
        // With the marines gone the flamer is the only soldier, so its death later ends the game.
        foreach (var marine in gm.Soldiers.OfType<Marine>().ToList()) marine.InstantDie();
        // The flamer stands at the origin. The target is 2.2 along +x, inCone is 3.2 along and 0.8
        // aside, behind is at −2.8, and far is 6 away on −z.
        var target = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(2.2f, 0, 0));
        var inCone = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(3.2f, 0, 0.8f));
        var behind = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(-2.8f, 0, 0));
        var far = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(0, 0, -6));
        Engine.Run(1);
        // Speed and damage are zeroed after the first frame, so the mobs neither move nor hurt the
        // flamer.
        foreach (var mob in gm.Mobs) Scenes.Set(mob, ("_currentSpeed", 0f), ("_currentDamage", 0f));
        Engine.Run(12);
        // 12 frames burn the target and its neighbour in the cone, while the mob behind the flamer
        // keeps its 30.
        Assert.True(target.CurrentPv < 30 && inCone.CurrentPv < 30);
        Assert.Equal(30f, behind.CurrentPv);
        // Its target dead, it turns to another; one that dies at once is let go.
        target.InstantDie();
        // This allows up to 30 frames for the flamer to choose another target.
        for (int i = 0; i < 30 && (MonoBehaviour)flamer.Target == target; i++) Engine.Frame();
        ((Mob)flamer.Target).InstantDie();
        Engine.Run(12);
        Assert.Empty(Engine.Errors);

        // The death blast kills and throws back the mobs within 3 of its edge, and no farther.
        var near = gm.Mobs.Where(m => m != far).ToList();
        // Each vector points from the flamer out to a mob. The blast's force on that mob must
        // point the same way, which the positive dot product checks.
        var away = near.Select(m => m.transform.position - flamer.transform.position).ToList();
        // Zero pv kills the flamer and sets off the blast within two frames.
        flamer.CurrentPv = 0;
        Engine.Run(2);
        Assert.Same(far, Assert.Single(gm.Mobs));
        Assert.Equal(30f, far.CurrentPv);
        for (int i = 0; i < near.Count; i++)
            Assert.Contains(Play.Get<List<Unit.Force>>(near[i], "_forces"), f => f.type == Unit.ForceType.CAPSULE && Vector3.Dot(f.dir, away[i]) > 0);
        // The flamer was the last soldier, so the game is over.
        Assert.True(gm.IsGameOver);
    }

    [Fact]
    public void MobsChaseAndHitTheNearestSoldier()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        // Soldiers deal no damage and no bullet push, so each mob survives and reaches the squad.
        foreach (var s in gm.Soldiers) Scenes.Set(s, ("_currentDamage", 0f), ("_currentPushBullet", 0f));
        foreach (var template in new[] { gm.templateZergling, gm.templateQueen })
        {
            // Every soldier is reset to 100, so the sum check starts from Count × 100, which is
            // 400 with four soldiers.
            foreach (var s in gm.Soldiers) s.CurrentPv = 100;
            var mob = Play.Spawn<Mob>(template, new Vector3(8, 0, 0));
            // Held out of reach, it does not hit.
            float speed = Play.Get<float>(mob, "_currentSpeed");
            Scenes.Set(mob, ("_currentSpeed", 0f));
            Engine.Run(30);
            // Held at x 8 with no speed for 30 frames, the mob hits nobody.
            Assert.Equal(gm.Soldiers.Count * 100, gm.Soldiers.Sum(s => s.CurrentPv));
            Scenes.Set(mob, ("_currentSpeed", speed));
            Engine.Run(120);
            Assert.IsAssignableFrom<Soldier>(mob.Target);
            Assert.True(Flat(mob.transform.position).magnitude < 3);
            // At least one hit landed: the sum has dropped by the mob's damage or more.
            Assert.True(gm.Soldiers.Sum(s => s.CurrentPv) <= gm.Soldiers.Count * 100 - mob.CurrentDamage);
            // Its soldier dead, it turns to another.
            ((Soldier)mob.Target).InstantDie();
            Engine.Run(30);
            Assert.True((MonoBehaviour)mob.Target);
            // The mob is killed so the next template starts alone.
            mob.InstantDie();
        }
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AKilledMobScoresAndShowsItsDeath()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        var camera = Camera.main.GetComponent<CameraController>();
        // Placed at (30, 0, 30), out of the squad's reach, so only the zeroed pv kills it.
        var zergling = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(30, 0, 30));
        Engine.Run(1);
        zergling.CurrentPv = 0;
        Engine.Run(1);
        Assert.DoesNotContain(zergling, gm.Mobs);
        Assert.False(zergling);
        Assert.NotNull(GameObject.Find("ZerglingDeath(Clone)"));
        Assert.Equal("+10", GameObject.Find("InGameScore(Clone)").GetComponent<TextMesh>().text);
        Assert.Equal("10", gm._littleScore.GetComponent<Text>().text);
        // A kill gives the camera a nonzero focus direction.
        Assert.True(Play.Get<Vector3>(camera, "_directionFocus").magnitude > 0);
    }

    [Fact]
    public void CratesFallLandAndDropPickups()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        // Soldiers deal no damage, so the crate is not shot down while the test watches it.
        foreach (var s in gm.Soldiers) Scenes.Set(s, ("_currentDamage", 0f));
        // A timer of zero sends the next crate at once. The loop waits at most 60 frames for it.
        Scenes.Set(gm, ("airDropTimer", 0f));
        for (int i = 0; i < 60 && gm.Payloads.Count == 0; i++) Engine.Frame();
        Play.Quiet(gm);
        var crate = gm.Payloads.Single();
        // A falling crate cannot be targeted. It becomes targetable, on layer 9, once it has
        // landed.
        Assert.False(crate.Targetable);
        Assert.NotNull(GameObject.Find("AirdropFlare(Clone)"));
        var body = crate.transform.Find("Payload_container/Payload_body").GetComponent<MeshRenderer>();
        // The crate shows 2.5 s after its flare.
        Engine.Run(148);
        Assert.False(body.enabled);
        // The body is still hidden 148 frames after the drop and shows 3 frames later, which
        // brackets the 2.5 s.
        Engine.Run(3);
        Assert.True(body.enabled);
        Engine.Run(50);
        Assert.True(crate.Targetable);
        Assert.Equal(9, crate.gameObject.layer);

        // Destroying the crate swaps it for one pickup.
        crate.CurrentPv = 0;
        Engine.Run(1);
        Assert.Empty(gm.Payloads);
        Assert.Single(gm.Collectibles);

        var fat = Object.Instantiate(gm.templateAirDrop, new Vector3(-20, 0, -20), Quaternion.identity).GetComponent<Payload>();
        gm.Payloads.Add(fat);
        // A crate made by Instantiate is added to gm.Payloads by hand. With _fat set, its death
        // takes the pickups from 1 to 3.
        Scenes.Set(fat, ("_fat", true));
        fat.CurrentPv = 0;
        Engine.Run(1);
        Assert.Equal(3, gm.Collectibles.Count);
    }

    [Fact]
    public void APickupGivesTheSoldierWhoTouchesItANewSoldier()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        // Dropped as a crate drops them, far away, until there is one of each kind.
        for (int i = 0; i < 50 && gm.Collectibles.Select(c => c.GetType()).Distinct().Count() < 3; i++) gm.createCollectible(new Vector3(30, 0, 30));
        // Each kind is checked in turn. The pickup, moved flat under the first soldier, is touched
        // within 2 frames and becomes a new soldier of its kind with its title as label.
        foreach (var (kind, soldier, title) in new[] { (typeof(CollectibleMarine), typeof(Marine), "GUNNER"), (typeof(CollectibleMedic), typeof(Medic), "MEDIC"), (typeof(CollectibleFlammer), typeof(Flammer), "FLAMER") })
        {
            var pickup = gm.Collectibles.First(c => c.GetType() == kind);
            int count = gm.Soldiers.Count;
            pickup.transform.position = Flat(gm.Soldiers[0].transform.position);
            Engine.Run(2);
            Assert.Equal(count + 1, gm.Soldiers.Count);
            Assert.IsType(soldier, gm.Soldiers.Last());
            Assert.Equal(title, gm.Soldiers.Last().GetComponentInChildren<TextMesh>().text);
            Assert.DoesNotContain(pickup, gm.Collectibles);
            Assert.False(pickup);
        }

        // The heal pickup, which no crate drops, restores its amount.
        var hurt = gm.Soldiers[0];
        hurt.subPv(60, Damage.Type.BRUT);
        var heal = GameObject.Instantiate(gm.templateCollectibleHeal, Flat(hurt.transform.position), Quaternion.identity).GetComponent<Collectible>();
        // Made directly, so the test runs init and adds the pickup to gm.Collectibles itself.
        heal.init();
        gm.Collectibles.Add(heal);
        Engine.Run(2);
        // 100 − 60 leaves 40, and the pickup brings it to 90, so it restores 50.
        Assert.Equal(90f, hurt.CurrentPv);
    }

    [Fact]
    public void GameOverSavesTheBestScoreAndRestartClearsTheField()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        gm.AddScore(70);
        // Score 70 and a field holding 15 zerglings, a pickup and a crate, all of which a restart
        // must clear.
        gm.Cursor.transform.position = new Vector3(5, 0, 5);
        gm.SpawnUnits(15, Vector3.zero, gm.templateZergling);
        gm.createCollectible(new Vector3(-30, 0, 30));
        var crate = Object.Instantiate(gm.templateAirDrop, new Vector3(30, 0, -30), Quaternion.identity).GetComponent<Payload>();
        gm.Payloads.Add(crate);
        foreach (var s in gm.Soldiers.ToList()) s.InstantDie();
        Engine.Run(2);
        // Two frames after the last soldier dies the game is over. The final and best scores read
        // 70, and the best is saved.
        Assert.True(gm.IsGameOver);
        Assert.True(Play.Shown("GameOver") && Play.Shown("RestartButton"));
        Assert.Equal("70", gm._score.GetComponent<Text>().text);
        Assert.Equal("Best 70", gm._bestScore.GetComponent<Text>().text);
        Assert.Equal(70, PlayerPrefs.GetInt("BestScore"));
        Assert.Contains("GameAnalytics progression Complete world01 score 70", Engine.Logs);
        // There is one skull per dead soldier, so four.
        Assert.Equal(4, gm.Skulls.Count);

        Play.Click("RestartButton");
        // One frame after Restart the field is a new game: four soldiers at 100, the cursor at the
        // origin, and the saved best still shown.
        Engine.Run(1);
        Assert.False(gm.IsGameOver);
        Assert.Empty(gm.Mobs);
        Assert.Empty(gm.Payloads);
        Assert.Empty(gm.Collectibles);
        Assert.Empty(gm.Skulls);
        Assert.All(gm.Soldiers, s => Assert.Equal(100f, s.CurrentPv));
        Assert.Equal(4, gm.Soldiers.Count);
        Assert.Equal(Vector3.zero, gm.Cursor.transform.position);
        Assert.Equal("Best 70", gm._littleBestScore.GetComponent<Text>().text);
        Assert.False(Play.Shown("GameOver"));

        // A lower score keeps the best.
        gm.AddScore(20);
        foreach (var s in gm.Soldiers.ToList()) s.InstantDie();
        Engine.Run(2);
        // 20 is below the stored 70, so neither the preference nor the label changes.
        Assert.Equal(70, PlayerPrefs.GetInt("BestScore"));
        Assert.Equal("Best 70", gm._bestScore.GetComponent<Text>().text);
    }

    [Fact]
    public void CameraFollowsTheSquadShakesAndFliesFree()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        var camera = Camera.main.GetComponent<CameraController>();
        // The cursor at (15, 0, 10) moves the squad for 180 frames before the camera check.
        gm.Cursor.transform.position = new Vector3(15, 0, 10);
        Engine.Run(180);
        // It follows one soldier of the squad, and another one when that one dies.
        var followed = Play.Get<GameObject>(camera, "_target").GetComponent<Soldier>();
        Assert.Contains(followed, gm.Soldiers);
        // A ray through the viewport centre meets the plane at the followed soldier's height
        // within 0.5 of the soldier, so the camera is centred on it.
        var centre = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f));
        new Plane(Vector3.up, followed.transform.position).Raycast(centre, out float distance);
        Assert.True((Flat(centre.GetPoint(distance)) - Flat(followed.transform.position)).magnitude < 0.5f);
        // 1000 damage kills a soldier of 100. Two frames later the camera follows a living squad
        // member.
        followed.subPv(1000, Damage.Type.BRUT);
        Engine.Run(2);
        Assert.Contains(Play.Get<GameObject>(camera, "_target").GetComponent<Soldier>(), gm.Soldiers);

        while (!Engine.NextFrameHasFixedStep) Engine.Frame();
        // Keys are held for exactly one frame, so the test first runs to a frame for which
        // Engine.NextFrameHasFixedStep holds.
        Engine.KeyDown(KeyCode.B);
        Engine.KeyDown(KeyCode.RightArrow);
        Engine.Frame();
        Engine.KeyUp(KeyCode.B);
        Engine.KeyUp(KeyCode.RightArrow);
        // B shakes the camera above 0.6, and the right arrow turns its focus toward +x.
        Assert.True(Play.Get<float>(camera, "_magnitudeShaking") > 0.6f);
        Assert.True(Play.Get<Vector3>(camera, "_directionFocus").x > 0);

        // Free-fly mode loads a new game whose camera rig moves with keys, mouse and wheel.
        Play.Game(freeFly: true);
        var rig = GameObject.Find("CameraRig").transform;
        var cam = Camera.main;
        Vector3 start = rig.position;
        Engine.KeyDown(KeyCode.Z);
        // Holding Z for 60 frames moves the rig more than 4 units along +z.
        Engine.Run(60);
        Engine.KeyUp(KeyCode.Z);
        Assert.True(rig.position.z > start.z + 4);
        Engine.Mouse(new Vector3(100, 100, 0), true);
        Engine.Run(3);
        Engine.Mouse(new Vector3(300, 100, 0), true);
        Engine.Run(3);
        // Dragging 200 pixels right with the button held turns the rig more than 10 degrees in
        // yaw.
        Assert.True(rig.eulerAngles.y > 10);
        float size = cam.orthographicSize;
        while (!Engine.NextFrameHasFixedStep) Engine.Frame();
        // The wheel is also read on a frame for which NextFrameHasFixedStep holds. One notch
        // shrinks the orthographic size by exactly 1, to three decimals.
        Engine.Scroll(1);
        Engine.Frame();
        Assert.Equal(size - 1, cam.orthographicSize, 3);
    }

    [Fact]
    public void PauseStopsTheGameAndSwitchesControls()
    {
        var gm = Play.Game();
        // 70 frames pass so that a wave has spawned and gm.Mobs[0] exists.
        Engine.Run(70);
        Play.Click("PauseButton");
        Assert.True(Play.Shown("PausePanel") && Play.Shown("ResumeButton"));
        float time = Time.time;
        var mob = gm.Mobs[0].transform.position;
        Engine.Run(30);
        // While paused, neither time nor mob positions change over 30 frames.
        Assert.Equal(time, Time.time);
        Assert.Equal(mob, gm.Mobs[0].transform.position);

        var toggle = GameObject.Find("ControlsToggle").GetComponent<Toggle>();
        bool joystick = InputManager.JoystickControls;
        // Flipping the toggle fires onValueChanged, which sets JoystickControls to match. The
        // second flip restores the old value.
        toggle.isOn = !toggle.isOn;
        Assert.Equal(toggle.isOn, InputManager.JoystickControls);
        toggle.isOn = !toggle.isOn;
        Assert.Equal(joystick, InputManager.JoystickControls);

        Play.Click("ResumeButton");
        Assert.False(Play.Shown("PausePanel"));
        Assert.True(Play.Shown("PauseButton"));
        Engine.Run(30);
        // After resuming, 30 frames advance time by more than 0.4.
        Assert.True(Time.time > time + 0.4f);
    }

    [Fact]
    public void LayoutKeepsLabelsAndButtonsInTheSafeArea()
    {
        var gm = Play.Game();
        var pause = GameObject.Find("PauseButton").GetComponent<RectTransform>();
        var score = gm._littleScore.GetComponent<RectTransform>();
        // Each safe-area inset moves the anchors by half its pixels. In landscape the 80 pixel
        // side inset takes the pause button's x from −25 to −65, and the score keeps y −20 with no
        // top inset.
        Engine.SetScreen(1920, 1080, new Rect(80, 0, 1760, 1080));
        Engine.Run(1);
        Assert.Equal(new Vector2(-65, -25), pause.anchoredPosition);
        Assert.Equal(-20f, score.anchoredPosition.y);
        // In portrait the top inset is 1920 − (60 + 1800) = 60. The pause y goes from −25 to −55
        // and the score from −20 to −50, 30 each.
        Engine.SetScreen(1080, 1920, new Rect(0, 60, 1080, 1800));
        Engine.Run(1);
        Assert.Equal(new Vector2(-25, -55), pause.anchoredPosition);
        Assert.Equal(-50f, score.anchoredPosition.y);
        Assert.Equal(-130f, gm._littleBestScore.GetComponent<RectTransform>().anchoredPosition.y);

        Play.Menu();
        var viewport = GameObject.Find("UI Camera").GetComponent<Camera>();
        var fixedWidth = GameObject.Find("Main Camera").GetComponent<Camera>();
        Assert.Equal(7.5f, viewport.orthographicSize);
        Engine.SetScreen(1920, 1080);
        Engine.Run(1);
        // Going landscape scales the UI camera's 7.5 by 1080 / 1920, giving 4.219. The main
        // camera's 5 is scaled by that ratio twice, giving about 1.582.
        Assert.Equal(7.5f * 1080 / 1920, viewport.orthographicSize, 3);
        Assert.Equal(5f * 1080 / 1920 * 1080 / 1920, fixedWidth.orthographicSize, 3);
    }

    [Fact]
    public void SkinsComeFromTheFlexibleUIData()
    {
        Play.Menu();
        var start = GameObject.Find("StartButton");
        // The button's FlexibleUIData supplies the colours and font of the button, panel, label
        // and the pause panel's slider.
        var skin = start.GetComponent<FlexibleUIButton>().flexibleUIData;
        Assert.Equal(skin.buttonColorBlock.normalColor, start.GetComponent<Button>().colors.normalColor);
        Assert.Equal(skin.imageColor, GameObject.Find("MenuPanel").GetComponent<Image>().color);
        var label = start.transform.Find("Text").GetComponent<Text>();
        Assert.Equal(skin.textColor, label.color);
        Assert.Same(skin.font, label.font);
        Play.Click("PauseButton");
        Assert.Equal(skin.sliderColorBlock.pressedColor, GameObject.Find("MusicSlider").GetComponent<Slider>().colors.pressedColor);
    }

    [Fact]
    public void MenuGetsAnEventSystemAndSelectsItsFirstObject()
    {
        Play.Menu();
        // The menu creates an EventSystem whose input module is forced active. It selects the
        // start button, and then the controls toggle once pause opens.
        var events = Object.FindObjectOfType<EventSystem>();
        Assert.True(events.GetComponent<StandaloneInputModule>().forceModuleActive);
        Assert.Equal("StartButton", events.currentSelectedGameObject.name);
        Play.Click("PauseButton");
        Assert.Equal("ControlsToggle", events.currentSelectedGameObject.name);
    }

    [Fact]
    public void QuitButtonEndsTheApplication()
    {
        Play.Menu();
        Play.Click("QuitButton");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void FpsDebugShowsAverageHighestAndLowest()
    {
        Play.Game();
        // Over the last 4 frames, the history starting over when the range changes.
        Object.FindObjectOfType<IMGUIDebug>().frameRange = 4;
        Engine.Run(2);
        // Nothing is drawn while IMGUIDebug.Debug is off.
        Assert.Empty(Engine.GuiLabels);
        IMGUIDebug.Debug = true;
        Engine.Run(1);
        // Three frames at 59 fps and one not yet run.
        var label = Assert.Single(Engine.GuiLabels);
        // Three 59 fps frames and one empty slot average (3 × 59 + 0) / 4 = 44.25, shown as 44.
        // The empty slot is also the lowest.
        Assert.Equal("FPS 44 (highest 59, lowest 0)", label.text);
        // The label sits 10 units in, scaled from a 375 × 667 reference to the 1080 × 1920 screen:
        // 28.8 across and about 28.79 down.
        Assert.Equal(10f * 1080 / 375, label.rect.x, 3);
        Assert.Equal(10f * 1920 / 667, label.rect.y, 3);
        // Debug is static, so it is switched off again for the tests that follow.
        IMGUIDebug.Debug = false;
    }

    [Fact]
    public void VideoAndScreenshotModesHideTheHud()
    {
        var gm = Play.Game(screenshot: true);
        Play.Quiet(gm);
        // Screenshot mode hides the HUD canvas and the cursor, keeps a hit mob's life bar hidden,
        // and shows no floating score on a kill.
        Assert.False(Play.Shown("CanvasHUD"));
        Assert.All(gm.Cursor.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
        var mob = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(30, 0, 30));
        Engine.Run(1);
        mob.subPv(5, Damage.Type.NORMAL);
        Engine.Run(1);
        Assert.False(mob.LifeBar.GetComponent<LifeBar>()._bar.GetComponent<Renderer>().enabled);
        mob.CurrentPv = 0;
        Engine.Run(1);
        Assert.Null(GameObject.Find("InGameScore(Clone)"));

        gm = Play.Game(video: true);
        Engine.Run(1);
        // Video mode hides the pause button and the cursor, and pressing shows no joystick even in
        // joystick mode.
        Assert.False(Play.Shown("PauseButton"));
        Assert.All(gm.Cursor.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
        InputManager.JoystickControls = true;
        Engine.PointerDown(new Vector2(300, 500));
        Assert.False(Play.Shown("Joystick"));
    }

    [Fact]
    public void AHitShowsTheLifeBarForOneAndAHalfSeconds()
    {
        var gm = Play.Game();
        Play.Quiet(gm);
        var mob = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(30, 0, 30));
        Engine.Run(1);
        var bar = mob.LifeBar.GetComponent<LifeBar>()._bar;
        Assert.False(bar.GetComponent<Renderer>().enabled);
        // The second hit lands 60 frames after the first. The bar still shows 85 frames after it
        // and hides 10 frames later, so each hit restarts the 1.5 s.
        mob.subPv(5, Damage.Type.NORMAL);
        Engine.Run(60);
        mob.subPv(5, Damage.Type.NORMAL);
        Engine.Run(85);
        Assert.True(bar.GetComponent<Renderer>().enabled);
        Engine.Run(10);
        Assert.False(bar.GetComponent<Renderer>().enabled);

        // Of 100 pv: above 75 green, above 50 yellow, above 25 orange, else red.
        var marine = gm.Soldiers[0];
        var soldierBar = marine.LifeBar.GetComponent<LifeBar>()._bar.GetComponent<SpriteRenderer>();
        // A pv of exactly 75 is already yellow, since each colour needs a value strictly above its
        // bound.
        foreach (var (pv, colour) in new[] { (76f, new Color(0, 1, 0)), (75f, new Color(1, 1, 0)), (50f, new Color(1, .5f, 0)), (25f, new Color(1, 0, 0)) })
        {
            marine.CurrentPv = pv;
            // One frame lets the bar recolour.
            Engine.Frame();
            Assert.Equal(colour, soldierBar.color);
        }
    }

    [Fact]
    public void TheMenuObjectOutlivesTheSceneChange()
    {
        Play.Menu();
        var ui = GameObject.Find("UI");
        var menuCamera = GameObject.Find("Main Camera");
        Play.Start();
        // The UI object survives the switch to the game scene, while the menu's camera does not.
        Assert.True(ui);
        Assert.False(menuCamera);
    }
}
