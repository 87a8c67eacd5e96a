using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests
{
    static void SpawnWave(GameManager gm) => Play.Call(gm, "SpawnWave");

    /// <summary>True when a point `reach` away along x or z lies on the wall's footprint, shrunk by `slack`.</summary>
    static bool NearWall(Vector3 p, float reach, float slack)
    {
        var points = new[] { p + new Vector3(reach, 0, 0), p - new Vector3(reach, 0, 0), p + new Vector3(0, 0, reach), p - new Vector3(0, 0, reach) };
        return points.Any(q => q.x > 13 + slack && q.x < 15 - slack && q.z > -2 + slack && q.z < 14 - slack);
    }

    [Fact]
    public void HitsFollowTheArmourTable()
    {
        var gm = Play.Game(1);
        var marine = gm.Soldiers[0];
        var gling = Play.Spawn<Zergling>(gm.templateZergling, new Vector3(20, 0, 20));
        var queen = Play.Spawn<Queen>(gm.templateQueen, new Vector3(-20, 0, 20));
        float Loss(Unit unit, float damage, Damage.Type type)
        {
            unit.CurrentPv = unit.PvMax / 2;
            unit.subPv(damage, type);
            return unit.PvMax / 2 - unit.CurrentPv;
        }

        // LIGHT armour, no points.
        Assert.Equal(10f, Loss(gling, 10, Damage.Type.LIGHT));
        Assert.Equal(5f, Loss(gling, 10, Damage.Type.HEAVY));
        // NORMAL armour: three quarters of a LIGHT or a HEAVY hit.
        Assert.Equal(7.5f, Loss(marine, 10, Damage.Type.LIGHT));
        Assert.Equal(7.5f, Loss(marine, 10, Damage.Type.HEAVY));
        // HEAVY armour with 1 point: scaled first, then the point comes off.
        Assert.Equal(4f, Loss(queen, 10, Damage.Type.LIGHT));
        Assert.Equal(9f, Loss(queen, 10, Damage.Type.HEAVY));
        Assert.Equal(9f, Loss(queen, 10, Damage.Type.NORMAL));
        // BRUT ignores the points.
        Assert.Equal(10f, Loss(queen, 10, Damage.Type.BRUT));
        // A positive hit always takes at least 1; a zero hit takes nothing.
        Assert.Equal(1f, Loss(queen, 2, Damage.Type.LIGHT));
        Assert.Equal(0f, Loss(queen, 0, Damage.Type.HEAVY));
        // Negative damage heals, without armour points or the 1-point floor.
        Assert.Equal(-20f, Loss(queen, -20, Damage.Type.NORMAL));

        // pv stays within 0..max.
        marine.CurrentPv = 95;
        marine.subPv(-8, Damage.Type.NORMAL);
        Assert.Equal(100f, marine.CurrentPv);
        marine.subPv(500, Damage.Type.BRUT);
        Assert.Equal(0f, marine.CurrentPv);

        // A crate has no armour and clamps the same way.
        var crate = GameObject.Instantiate(gm.templateAirDrop, new Vector3(0, 0, 20), Quaternion.identity).GetComponent<Payload>();
        crate.subPv(120, Damage.Type.LIGHT);
        Assert.Equal(180f, crate.CurrentPv);
        crate.subPv(-500, Damage.Type.NORMAL);
        Assert.Equal(300f, crate.CurrentPv);
        crate.subPv(1000, Damage.Type.NORMAL);
        Assert.Equal(0f, crate.CurrentPv);
    }

    [Fact]
    public void ForcesMergeScaleAndDecay()
    {
        var gm = Play.Game(2);
        var unit = gm.Soldiers[0];
        var forces = Play.Get<List<Unit.Force>>(unit, "_forces");
        unit.clearForces();

        // An existing UNIQUE_SOLO force stays, whatever the mode of the next one.
        unit.AddForce(new Unit.Force(Vector3.right, Unit.ForceType.GRAB, 100));
        unit.AddForce(new Unit.Force(Vector3.forward, Unit.ForceType.GRAB, 300, 0, Unit.ForceMode.UNIQUE_OVERRIDE));
        Assert.Single(forces);
        Assert.Equal((Vector3.right, 100f), (forces[0].dir, forces[0].intensity));

        // An existing UNIQUE_OVERRIDE force takes the next one's direction and intensity.
        unit.AddForce(new Unit.Force(Vector3.right, Unit.ForceType.SPEED, 100, 0, Unit.ForceMode.UNIQUE_OVERRIDE));
        unit.AddForce(new Unit.Force(Vector3.left, Unit.ForceType.SPEED, 300));
        Assert.Equal(2, forces.Count);
        Assert.Equal((Vector3.left, 300f), (forces[1].dir, forces[1].intensity));

        // ADDITIVE forces stack; a weight-dependent one is divided by the weight.
        Scenes.Set(unit, ("_currentWeight", 4f));
        unit.AddForce(new Unit.Force(Vector3.left, Unit.ForceType.CAPSULE, 800, 0, Unit.ForceMode.ADDITIVE, true));
        unit.AddForce(new Unit.Force(Vector3.left, Unit.ForceType.CAPSULE, 800, 0, Unit.ForceMode.ADDITIVE));
        Assert.Equal(new[] { 200f, 800f }, forces.Skip(2).Select(f => f.intensity));

        // ApplyForces sets the velocity to the sum of intensity * dt, then decays each force by
        // reduceFactor per second.
        unit.clearForces();
        var push = new Unit.Force(Vector3.right, Unit.ForceType.CAPSULE, 550, 6000);
        var once = new Unit.Force(Vector3.forward, Unit.ForceType.SPEED, 120);
        var gravity = new Unit.Force(Vector3.up, Unit.ForceType.GRAVITY, -1000, 6000);
        unit.AddForce(push);
        unit.AddForce(once);
        unit.AddForce(gravity);
        float dt = Time.deltaTime;
        Play.Call(unit, "ApplyForces");
        Assert.Equal(new Vector3(550 * dt, -1000 * dt, 120 * dt), unit.GetComponent<Rigidbody>().velocity);
        // reduceFactor 0 lasts one step; 6000/s takes 100 off per 1/60 s step; negative is kept as is.
        Assert.Equal(new[] { push, gravity }, forces);
        Assert.Equal(450f, push.intensity, 2);
        for (int i = 0; i < 4; i++) Play.Call(unit, "ApplyForces");
        Assert.Equal(50f, push.intensity, 2);
        Play.Call(unit, "ApplyForces");
        Assert.Equal(new[] { gravity }, forces);
        Assert.Equal(-1000f, gravity.intensity);
    }

    [Fact]
    public void SearchesMeasureEdgeToEdge()
    {
        var gm = Play.Game(3);
        var s = gm.Soldiers.ToList();
        var from = s[0];
        var others = s.Skip(1).ToList();
        float[] xs = { 0, 3.9f, 5.5f, 30 };
        for (int i = 0; i < 4; i++)
        {
            s[i].transform.position = new Vector3(xs[i], 1, 0);
            s[i].GetComponent<CapsuleCollider>().radius = 0.5f;
        }

        // Range 3 and two radii of 0.5 reach 4 between centres.
        Assert.Same(s[1], IALogic.FindNearest(from, others, 3f));
        s[1].transform.position = new Vector3(4.1f, 1, 0);
        Assert.Null(IALogic.FindNearest(from, others, 3f));
        s[1].GetComponent<CapsuleCollider>().radius = 0.7f;
        Assert.Same(s[1], IALogic.FindNearest(from, others, 3f));
        // No limit at 0 or below; the untargetable are skipped.
        Assert.Same(s[3], IALogic.FindNearest(from, new[] { s[3] }, 0f));
        Scenes.Set(s[1], ("_targetable", false));
        Assert.Same(s[2], IALogic.FindNearest(from, others));
        Scenes.Set(s[1], ("_targetable", true));

        // The nearest hurt one, never itself, never one at full health.
        from.CurrentPv = 10;
        s[2].CurrentPv = 50;
        Assert.Same(s[2], IALogic.FindNearestHurt(from, s, 10f));
        s[2].CurrentPv = s[2].PvMax;
        Assert.Null(IALogic.FindNearestHurt(from, s, 10f));

        // FindRandom picks among those in reach only: s[1] and s[2] within 5 + radii, not s[3].
        var picks = Enumerable.Range(0, 40).Select(_ => IALogic.FindRandom(from, others, 5f)).ToList();
        Assert.Equal(new IDamageable[] { s[1], s[2] }, picks.Distinct().OrderBy(p => p.transform.position.x));
        Assert.Null(IALogic.FindRandom(from, others, 2f));
    }

    [Fact]
    public void WavesClampTheLevelAndStepUpOnSchedule()
    {
        var gm = Play.Game(4);
        var levels = Play.Get<List<List<List<WaveManager.GroupUnit>>>>(WaveManager.Instance, "_waves");
        for (int i = 0; i < 20; i++)
        {
            Assert.Contains(WaveManager.Instance.GetWave(0), levels[0]);
            Assert.Contains(WaveManager.Instance.GetWave(8), levels[6]);
        }

        // Each wave is drawn from its step: waves 0-1 step 1, 2-6 step 2, 7-11 step 3, ... up to 7.
        // Long pauses (4-5 s on top of 4.5-7 s) come first after 9-11 waves, then every 5-7.
        int firstPause = Play.Get<int>(gm, "_nextWavePause");
        Assert.InRange(firstPause, 9, 11);
        var longPauses = new List<int>();
        int Nb(List<WaveManager.GroupUnit> w, Mob.MobType type) => w.Where(g => g.type == type).Sum(g => g.nb);
        for (int wave = 0; wave < 70; wave++)
        {
            for (int tries = 0; gm._nbWaveSpawed == wave; tries++)
            {
                Assert.True(tries < 50);
                SpawnWave(gm);
            }
            float timer = Play.Get<float>(gm, "_timerSpawnMob");
            if (timer > 7.5f)
            {
                Assert.InRange(timer, 8.5f, 12f);
                longPauses.Add(wave + 1);
            }
            else
            {
                Assert.InRange(timer, 4.5f, 7f);
            }

            int step = wave < 2 ? 1 : Math.Min(7, 2 + (wave - 2) / 5);
            var spawned = (gm.Mobs.Count(m => m is Zergling), gm.Mobs.Count(m => m is Queen), gm.Mobs.Count(m => m is Toad));
            Assert.Contains(levels[step - 1], w => (Nb(w, Mob.MobType.GLING), Nb(w, Mob.MobType.QUEEN), Nb(w, Mob.MobType.TOAD)) == spawned);
            foreach (var m in gm.Mobs.ToList()) m.InstantDie();
        }
        Assert.Equal(firstPause, longPauses[0]);
        Assert.True(longPauses.Count >= 9);
        Assert.All(longPauses.Zip(longPauses.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 5, 7));
    }

    [Fact]
    public void PickupsAndCratesRespectTheSquadSize()
    {
        var gm = Play.Game(5);
        Play.Quiet(gm);
        var far = new Vector3(30, 0, 30);
        int Count<T>() => gm.Collectibles.Count(c => c is T);
        void Clear() { foreach (var c in gm.Collectibles.ToList()) c.InstantDie(); }

        // Crates come fat only from the third difficulty step, 5 % more a step, a fifth at most.
        int Fat(int waves)
        {
            gm._nbWaveSpawed = waves;
            int count = 0;
            for (int i = 0; i < 100; i++)
            {
                var c = GameObject.Instantiate(gm.templateAirDrop, far, Quaternion.identity);
                count += Play.Get<bool>(c.GetComponent<Payload>(), "_fat") ? 1 : 0;
                GameObject.Destroy(c);
            }
            return count;
        }
        Assert.Equal(0, Fat(6));
        Assert.InRange(Fat(60), 8, 35);

        // With 2 medics a medic pickup still comes (half of 35 %); with 3 never, marines stay about half.
        gm.SpawnUnits(2, Vector3.zero, gm.templateMedic);
        for (int i = 0; i < 400; i++) gm.createCollectible(far);
        Assert.InRange(Count<CollectibleMedic>(), 45, 95);
        Clear();
        gm.SpawnUnits(1, Vector3.zero, gm.templateMedic);
        for (int i = 0; i < 400; i++) gm.createCollectible(far);
        Assert.Equal(0, Count<CollectibleMedic>());
        Assert.InRange(Count<CollectibleMarine>(), 170, 230);
        Clear();

        // 7 soldiers + 9 pickups make 16: no crate. One pickup fewer: a crate, and then none again.
        for (int i = 0; i < 9; i++) gm.createCollectible(far);
        Scenes.Set(gm, ("airDropTimer", -1f));
        Engine.Run(60);
        Assert.Empty(gm.Payloads);
        gm.Collectibles[0].InstantDie();
        for (int i = 0; i < 120 && gm.Payloads.Count == 0; i++) Engine.Frame();
        Assert.Single(gm.Payloads);
        Scenes.Set(gm, ("airDropTimer", -1f));
        Engine.Run(60);
        Assert.Single(gm.Payloads);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WavesAndCratesKeepAwayFromEdgesAndTheWall()
    {
        var gm = Play.Game(6);
        var rig = GameObject.Find("CameraRig").transform;
        float xMax = Camera.main.GetComponent<CameraController>().GetCameraBounds().xMax;

        // Waves: the first mob of a group sits at most 0.4 below its spawn point on x and z.
        List<Vector3> Waves(float rigX)
        {
            rig.position = new Vector3(rigX, rig.position.y, rig.position.z);
            var firstMobs = new List<Vector3>();
            for (int i = 0; i < 80; i++)
            {
                gm._nbWaveSpawed = 0;
                SpawnWave(gm);
                if (gm.Mobs.Count == 0) continue;
                firstMobs.Add(gm.Mobs[0].transform.position);
                foreach (var m in gm.Mobs.ToList()) m.InstantDie();
            }
            Assert.InRange(firstMobs.Count, 5, 75);
            return firstMobs;
        }
        // Right-side waves start on the wall's line (x 13-15, z -2..14): none within 4 of it.
        Assert.DoesNotContain(Waves(14 - (xMax + 10)), p => NearWall(p, 4, 0.5f));
        // Near the right edge (x 60): none past 10 from it.
        Assert.All(Waves(55 - (xMax + 10)), p => Assert.True(p.x <= 50));

        // Crates: the squad by the wall, then by the right edge; none within the crate radius (1.5)
        // of the wall, none within 11.5 of the edge.
        Play.Quiet(gm);
        List<Vector3> Drops(Vector3 at)
        {
            foreach (var s in gm.Soldiers) s.transform.position = at + Vector3.up;
            gm.Cursor.transform.position = at;
            Engine.Run(60);
            var drops = new List<Vector3>();
            for (int frames = 0; drops.Count < 30; frames++)
            {
                Assert.True(frames < 3000);
                Scenes.Set(gm, ("airDropTimer", -1f));
                Engine.Frame();
                foreach (var crate in gm.Payloads.ToList())
                {
                    drops.Add(crate.transform.position);
                    crate.InstantDie();
                }
            }
            return drops;
        }
        Assert.DoesNotContain(Drops(new Vector3(12, 0, 6)), p => NearWall(p, 1.5f, 0.01f));
        Assert.All(Drops(new Vector3(46, 0, 0)), p => Assert.True(p.x <= 48.5f));
        Assert.Empty(Engine.Errors);
    }
}
