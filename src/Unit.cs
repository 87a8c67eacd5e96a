/*
 * Abstract base for combat units: each enable resets stats from the serialized base values, and
 * FixedUpdate grows the capsule collider from a small spawn radius to full size and tracks
 * horizontal movement. Damage goes through subPv, which scales it by a damage-type versus
 * armor-type table, subtracts armor points and flashes the renderers. Pushes are Force entries
 * that AddForce merges by type and ApplyForces turns into the rigidbody's velocity while decaying
 * them. Subclasses supply Spawn, Action, Die and InstantDie and read the countdown timers that
 * Update lowers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class Unit : MonoBehaviour, IDamageable
{

    public enum ForceType
    {
        BULLET_MARINES,
        SPEED,
        GRAVITY,
        GRAB,
        CAPSULE
    }

    public enum ForceMode
    {
        UNIQUE_SOLO,
        UNIQUE_OVERRIDE,
        ADDITIVE
    }

    /// <summary>
    /// A push that adds dir times intensity times deltaTime to the velocity set on each ApplyForces
    /// call, losing reduceFactor intensity per second.
    /// </summary>
    public class Force
    {
        public Vector3 dir = Vector3.zero;
        public float intensity = 0f;
        public float reduceFactor = 0f;
        public Unit.ForceType type;
        public Unit.ForceMode mode;
        public bool weightDependent;

        /// <summary>
        /// With the defaults a force ignores weight and, having no reduceFactor, is removed after
        /// being applied once.
        /// </summary>
        public Force(Vector3 d, Unit.ForceType t, float i, float r = 0f, Unit.ForceMode m = Unit.ForceMode.UNIQUE_SOLO, bool wd = false)
        {
            dir = d;
            intensity = i;
            reduceFactor = r;
            type = t;
            mode = m;
            weightDependent = wd;
        }
    }

    public enum ArmorType
    {
        LIGHT,
        NORMAL,
        HEAVY
    }

    /// <summary>
    /// Intensity of the gravity force that soldiers and mobs add on every physics step.
    /// </summary>
    public const float GRAVITY = -1000f;

    public const float DELAY_FIND_TARGET = 0.2f;
    public const float DELAY_RETRY_RAYCAST = 0.2f;

    /// <summary>
    /// Collider radius at the moment of spawn; FixedUpdate grows it to the radius read at enable.
    /// </summary>
    public const float SPAWN_RADIUS = 0.1f;

    // common
    [Header("Unit stats")]
    [SerializeField]
    private float _baseSpeed = 500;
    [SerializeField]
    public float _basePv = 100;

    [SerializeField]
    private float _baseRange = 10;
    [SerializeField]
    protected float _baseCadenceTir = 0.2f;

    [SerializeField]
    private ArmorType _baseTypeArmor = ArmorType.NORMAL;
    [SerializeField]
    private int _baseArmorPoints = 0;

    [SerializeField]
    private float _baseWeight = 1;

    [SerializeField]
    protected float _rotationSpeed = 25;

    [SerializeField]
    protected float _lifeBarOffset = 5;

    /// <summary>
    /// The _current fields are runtime copies of the serialized _base values, restored on every
    /// enable so a reused unit starts fresh.
    /// </summary>
    protected float _currentPv;
    protected float _pvMax;
    protected float _currentSpeed;
    protected float _timerFindTarget;
    protected IDamageable _target;
    protected float _currentCadenceTir;
    protected float _timerTir;
    protected float _currentRange;
    protected float _currentSpeedBullet;
    protected float _currentPushBullet;
    protected float _currentDamage;
    protected Damage.Type _currentTypeDamage;
    protected ArmorType _currentTypeArmor;
    protected int _currentArmorPoint;

    protected float _spawnTime = 0f;

    protected bool _isMoving = false;

    protected float _currentBulletReduceForceFactor = 0f;

    [Header("Damage stats")]
    [SerializeField]
    private float _baseDamage = 10f;

    [SerializeField]
    private float _baseSpeedBullet = 50;

    [SerializeField]
    private float _basePushBullet = 500;

    [SerializeField]
    private Damage.Type _baseTypeDamage = Damage.Type.NORMAL;

    [SerializeField]
    private float _baseBulletReduceForceFactor = 2000f;
    [SerializeField]
    private ForceType _baseBulletForceType;
    [SerializeField]
    private ForceMode _baseBulletForceMode;

    protected ForceType _currentBulletForceType;
    protected ForceMode _currentBulletForceMode;

    [SerializeField]
    private bool _baseBulletWeightDependent = true;
    protected float _currentWeight = 1;
    protected bool _currentBulletWeightDependent;

    /// <summary>
    /// Active pushes, merged by AddForce, consumed by ApplyForces and emptied by clearForces.
    /// </summary>
    private List<Unit.Force> _forces = new List<Unit.Force>();


    protected bool _targetable;


    private float _spawnSize;
    private float _finalRadius;

    private GameObject _lifeBar;
    public GameObject LifeBar { get { return _lifeBar; } }

    public float CurrentPv { get { return _currentPv; } set { _currentPv = value; } }
    public float PvMax { get { return _pvMax; } }

    public IDamageable Target { get { return _target; } }
    public float CurrentSpeedBullet { get { return _currentSpeedBullet; } }
    public float CurrentPushBullet { get { return _currentPushBullet; } }
    public float CurrentDamage { get { return _currentDamage; } }
    public Damage.Type CurrentTypeDamage { get { return _currentTypeDamage; } }
    public bool IsMoving { get { return _isMoving; } }

    public float CurrentBulletReduceForceFactor { get { return _currentBulletReduceForceFactor; } }
    public ForceType CurrentBulletForceType { get { return _currentBulletForceType; } }
    public ForceMode CurrentBulletForceMode { get { return _currentBulletForceMode; } }
    public bool CurrentBulletWeightDependent { get { return _currentBulletWeightDependent; } }

    public float LifeBarOffset { get { return _lifeBarOffset; } }
    public bool Targetable { get { return _targetable; } }

    /// <summary>
    /// Reads the collider on every access, so the value follows the spawn growth.
    /// </summary>
    public float CapsuleRadius { get { return GetComponent<CapsuleCollider>().radius; } }

    protected virtual void OnEnable()
    {
        _pvMax = _basePv;
        _currentPv = _pvMax;
        _currentSpeed = _baseSpeed;
        _timerFindTarget = 0f;
        _target = null;
        _currentCadenceTir = _baseCadenceTir;
        _timerTir = 0f;
        _currentRange = _baseRange;
        _currentSpeedBullet = _baseSpeedBullet;
        _currentPushBullet = _basePushBullet;
        _currentDamage = _baseDamage;
        _currentTypeDamage = _baseTypeDamage;
        _currentTypeArmor = _baseTypeArmor;
        _currentArmorPoint = _baseArmorPoints;
        _currentWeight = _baseWeight;
        _currentBulletReduceForceFactor = _baseBulletReduceForceFactor;
        _currentBulletForceType = _baseBulletForceType;
        _currentBulletForceMode = _baseBulletForceMode;
        _currentBulletWeightDependent = _baseBulletWeightDependent;
        _targetable = true;

        _spawnSize = 0f;
        // The full radius is taken from the collider as it stands at enable, then the collider is
        // shrunk to SPAWN_RADIUS because _spawnSize is 0.
        _finalRadius = GetComponent<CapsuleCollider>().radius;
        GetComponent<CapsuleCollider>().radius = SPAWN_RADIUS + (_finalRadius - SPAWN_RADIUS) * _spawnSize;

        // The life bar is made on the first enable and kept when the unit is enabled again.
        if (_lifeBar == null)
        {
            _lifeBar = Instantiate(GameManager.Instance.lifeBarPrefab, this.transform);
        }

        this._spawnTime = Time.time;

        // Spawn runs last, so subclass code there sees the reset stats and the created life bar.
        Spawn();
    }

    protected virtual void FixedUpdate()
    {
        // Grows at 5 per second, reaching full size after 0.2 s; e.g. with a final radius of 0.5,
        // halfway gives 0.1 + 0.4 × 0.5 = 0.3.
        _spawnSize += Time.deltaTime * 5.0f;
        if (_spawnSize > 1f)
        {
            _spawnSize = 1f;
        }
        GetComponent<CapsuleCollider>().radius = SPAWN_RADIUS + (_finalRadius - SPAWN_RADIUS) * _spawnSize;

        Rigidbody rb = GetComponent<Rigidbody>();
        float dirX = rb.velocity.x;
        float dirZ = rb.velocity.z;
        // Only horizontal speed counts, compared squared against 2; e.g. velocity (1, 5, 1.5)
        // gives 3.25 < 4, so the unit is not moving.
        float sqrMag = dirX * dirX + dirZ * dirZ;
        float velMaxMoving = 2f;
        if (sqrMag < velMaxMoving * velMaxMoving)
        {
            _isMoving = false;
        }
        else
        {
            _isMoving = true;
        }
    }

    protected abstract void Spawn();

    protected virtual void Update()
    {
        // Both timers fall without bound; Zergling's Action, for example, bites once _timerTir is
        // 0 or less and then resets it.
        _timerFindTarget -= Time.deltaTime;
        _timerTir -= Time.deltaTime;
    }

    protected abstract void Action();

    protected abstract void Die();
    public abstract void InstantDie();

    /// <summary>
    /// Tints each renderer over-bright for 0.05 s and then white; on a unit with a Zergling or
    /// Soldier component the first loop skips every renderer, so only the reset to white runs.
    /// </summary>
    IEnumerator flash()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            if (GetComponent<Zergling>())
            {
                continue;
            }
            if (GetComponent<Soldier>())
            {
                continue;
            }

            renderers[i].material.color = new Color(2f, 2f, 2f);
        }
        yield return new WaitForSeconds(0.05f);
        Renderer[] renderers2 = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers2.Length; i++)
        {
            renderers2[i].material.color = new Color(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Loss is damage times the type-versus-armor factor minus armor points, floored at 1 when
    /// positive; damage types other than LIGHT and HEAVY keep factor 1, and BRUT also ignores armor
    /// points.
    /// </summary>
    public void subPv(float damage, Damage.Type typeDamage)
    {
        float diminution = 1f;

        int armorPoint = _currentArmorPoint;
        // Example: 10 LIGHT damage on HEAVY armor with 2 armor points gives 10 × 0.5 = 5, then 5 −
        // 2 = 3; with 6 armor points the floor makes it 1.
        switch (typeDamage)
        {
            case Damage.Type.LIGHT:
                switch (_currentTypeArmor)
                {
                    case ArmorType.LIGHT:
                        diminution = 1f;
                        break;

                    case ArmorType.NORMAL:
                        diminution = 0.75f;
                        break;

                    case ArmorType.HEAVY:
                        diminution = 0.5f;
                        break;
                }
                break;

            case Damage.Type.HEAVY:
                switch (_currentTypeArmor)
                {
                    case ArmorType.LIGHT:
                        diminution = 0.5f;
                        break;

                    case ArmorType.NORMAL:
                        diminution = 0.75f;
                        break;

                    case ArmorType.HEAVY:
                        diminution = 1f;
                        break;
                }
                break;
            case Damage.Type.BRUT:
                armorPoint = 0;
                break;
        }

        float dmgRemoved = damage * diminution;
        // Zero or negative damage skips armor and the floor, so a negative value heals, capped at
        // _pvMax below.
        if (dmgRemoved > 0)
        {
            dmgRemoved -= armorPoint;
            if (dmgRemoved < 1)
            {
                dmgRemoved = 1f;
            }
        }

        _currentPv -= dmgRemoved;
        if (_currentPv < 0f)
        {
            _currentPv = 0f;
        }
        if (_currentPv > _pvMax)
        {
            _currentPv = _pvMax;
        }

        // Every call, even one changing nothing, shows the life bar and starts a flash.
        LifeBar.GetComponent<LifeBar>().show();

        StartCoroutine(this.flash());
    }

    /// <summary>
    /// Changes the passed Force in place: a weight-dependent intensity is divided by the current
    /// weight, e.g. 500 on weight 2 becomes 250.
    /// </summary>
    public void AddForce(Unit.Force force)
    {
        float weightFactor = 1f;
        if (force.weightDependent)
        {
            weightFactor /= _currentWeight;
        }
        force.intensity = force.intensity * weightFactor;

        // Merging is by type: an existing entry in UNIQUE_OVERRIDE mode takes the new direction
        // and intensity, and the new force is added only if its type is absent or it is ADDITIVE,
        // so a non-additive force meeting a UNIQUE_SOLO entry is dropped.
        bool hasType = false;
        foreach (Unit.Force f in _forces)
        {
            if (f.type == force.type)
            {
                hasType = true;
                if (f.mode == Unit.ForceMode.UNIQUE_OVERRIDE)
                {
                    f.dir = force.dir;
                    f.intensity = force.intensity;
                }
            }
        }
        if (!hasType || force.mode == Unit.ForceMode.ADDITIVE)
        {
            _forces.Add(force);
        }
    }

    public void clearForces()
    {
        for (int i = _forces.Count - 1; i >= 0; i--)
        {
            _forces.RemoveAt(i);
        }
    }
    /// <summary>
    /// Replaces the whole velocity, y included, with the summed forces; with no forces the velocity
    /// becomes zero.
    /// </summary>
    protected void ApplyForces()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        float x = 0f;
        float y = 0f;
        float z = 0f;
        foreach (Unit.Force f in _forces)
        {
            x += f.dir.x * f.intensity * Time.deltaTime;
            y += f.dir.y * f.intensity * Time.deltaTime;
            z += f.dir.z * f.intensity * Time.deltaTime;
        }
        rb.velocity = new Vector3(x, y, z);

        // Each non-negative force loses deltaTime × reduceFactor and is dropped at 0 or below,
        // e.g. 500 with factor 2000 at 0.02 s loses 40 per call and goes after 13 calls; negative
        // intensities are never decayed or removed here.
        for (int i = _forces.Count - 1; i >= 0; i--)
        {
            if (_forces[i].intensity >= 0)
            {
                _forces[i].intensity -= Time.deltaTime * _forces[i].reduceFactor;
                if (_forces[i].intensity <= 0 || _forces[i].reduceFactor == 0)
                {
                    _forces.RemoveAt(i);
                }
            }
        }
    }
    #region IDamageable implementation

    /// <summary>
    /// Explicit interface members hand back the component's own transform and GameObject.
    /// </summary>
    Transform IDamageable.transform
    {
        get
        {
            return this.transform;
        }
    }

    GameObject IDamageable.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }

    #endregion
}
