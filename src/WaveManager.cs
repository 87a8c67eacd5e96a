/*
 * Lazily created singleton holding a table of enemy waves by difficulty tier. The table has three
 * levels: tiers indexed by force − 1, in each tier a list of interchangeable waves, and in each
 * wave a list of GroupUnit entries giving a mob type and count. The constructor fills the table
 * once through init, and GetWave picks one wave of a tier at random. Tiers 1 to 7 hold 3, 4, 4, 7,
 * 10, 7 and 8 waves.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaveManager
{
    private static WaveManager _instance = null;
    /// <summary>
    /// One group in a wave: nb mobs of the given type.
    /// </summary>
    public class GroupUnit
    {
        public Mob.MobType type;
        public int nb;

        public GroupUnit(Mob.MobType t, int n)
        {
            type = t;
            nb = n;
        }
    }

    /// <summary>
    /// Found once while the table is built, so it stays null if no GameManager is in the scene at
    /// the first Instance access.
    /// </summary>
    public GameManager gameManager;

    private List<List<List<GroupUnit>>> _waves = new List<List<List<GroupUnit>>>();

    //mettre des listes de listes de grouos dans la liste de vague
    private WaveManager()
    {
        init();
    }

    /// <summary>
    /// Builds the table on first access; later reads return the same instance.
    /// </summary>
    public static WaveManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new WaveManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Adds one wave to tier force, counting from 1. A tier is appended only when fewer than force
    /// tiers exist, so tiers must be filled in order with force at most one above the current
    /// count; e.g. with two tiers, force 3 appends a third and stores the wave at index 2.
    /// </summary>
    private void CreateWave(int force, params GroupUnit[] list)
    {
        List<GroupUnit> tmp = new List<GroupUnit>();
        foreach (GroupUnit gu in list)
        {
            tmp.Add(gu);
        }
        if (_waves.Count < force)
        {
            List<List<GroupUnit>> wave = new List<List<GroupUnit>>();
            _waves.Add(wave);
        }
        force--;
        _waves[force].Add(tmp);
    }

    /// <summary>
    /// Clamps the tier into range, so force 0 or below uses tier 1 and force 10 uses tier 7; the
    /// int Random.Range excludes its upper bound, so any wave of the tier can come out. The stored
    /// list itself is returned, so a caller editing it changes the table.
    /// </summary>
    public List<GroupUnit> GetWave(int force)
    {
        force--;
        if (force > _waves.Count - 1)
        {
            force = _waves.Count - 1;
        }
        if (force < 0)
        {
            force = 0;
        }
        int selectWave = Random.Range(0, _waves[force].Count);
        return _waves[force][selectWave];
    }

    /// <summary>
    /// Each block below fills one tier; a new block must use the next force number.
    /// </summary>
    private void init()
    {
        int force;

        force = 1;
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 5));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 6));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 7));

        force = 2;
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 10));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 12));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 8), new GroupUnit(Mob.MobType.QUEEN, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 4), new GroupUnit(Mob.MobType.QUEEN, 2));

        force = 3;
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 15));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 10), new GroupUnit(Mob.MobType.QUEEN, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 8), new GroupUnit(Mob.MobType.QUEEN, 2));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 5), new GroupUnit(Mob.MobType.QUEEN, 3));

        force = 4;
        // From tier 4 on, TOAD groups appear alongside GLING and QUEEN.
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 5), new GroupUnit(Mob.MobType.TOAD, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 3), new GroupUnit(Mob.MobType.QUEEN, 1), new GroupUnit(Mob.MobType.TOAD, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 5), new GroupUnit(Mob.MobType.QUEEN, 2));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 10), new GroupUnit(Mob.MobType.QUEEN, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 15));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 10));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 6));

        force = 5;
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 9), new GroupUnit(Mob.MobType.TOAD, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 6), new GroupUnit(Mob.MobType.QUEEN, 1), new GroupUnit(Mob.MobType.TOAD, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 2), new GroupUnit(Mob.MobType.TOAD, 2));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 2), new GroupUnit(Mob.MobType.QUEEN, 3));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 12), new GroupUnit(Mob.MobType.QUEEN, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 9), new GroupUnit(Mob.MobType.QUEEN, 2));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 20));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 15));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 8));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 4), new GroupUnit(Mob.MobType.QUEEN, 1));

        force = 6;
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 15), new GroupUnit(Mob.MobType.TOAD, 2));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 10), new GroupUnit(Mob.MobType.QUEEN, 2), new GroupUnit(Mob.MobType.TOAD, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 15), new GroupUnit(Mob.MobType.QUEEN, 3));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 20), new GroupUnit(Mob.MobType.QUEEN, 2));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 28));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 10));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 6), new GroupUnit(Mob.MobType.QUEEN, 1));

        force = 7;
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 20), new GroupUnit(Mob.MobType.TOAD, 3));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 15), new GroupUnit(Mob.MobType.QUEEN, 2), new GroupUnit(Mob.MobType.TOAD, 2));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 20), new GroupUnit(Mob.MobType.QUEEN, 3), new GroupUnit(Mob.MobType.TOAD, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 10), new GroupUnit(Mob.MobType.QUEEN, 4), new GroupUnit(Mob.MobType.TOAD, 1));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 25), new GroupUnit(Mob.MobType.QUEEN, 3));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 35));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 12));
        CreateWave(force, new GroupUnit(Mob.MobType.GLING, 8), new GroupUnit(Mob.MobType.QUEEN, 1));

        gameManager = GameObject.FindObjectOfType<GameManager>();
    }

}
