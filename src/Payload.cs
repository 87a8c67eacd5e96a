/*
 * Airdropped crate that lands in stages, hits everything near its landing point and can be shot
 * for collectibles. init hides the crate, makes it untargetable and starts a 2.5 s countdown. When
 * the countdown ends, Update reveals the body, plays the drop animation and grows a shadow over
 * three quarters of that animation's length. On landing the crate becomes targetable, leaves
 * cracks, shakes the camera, kills every mob in reach and pushes soldiers away. Once health
 * reaches zero, Die spawns one collectible, or two for a fat crate, and removes the crate from the
 * GameManager's Payloads list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MEC;

public class Payload : MonoBehaviour, IDamageable
{
    /// <summary>
    /// This value grows from 0 to 1 and blends the collider radius from Unit.SPAWN_RADIUS to
    /// _finalRadius.
    /// </summary>
    private float             _spawnSize        ;
    private float             _finalRadius      ;
    private GameObject        _lifeBar          ;
    [SerializeField]
    protected float           _lifeBarOffset = 10.0f;            // The height of the life bar above the character
    private bool              _targetable;

    private bool              _isLoaded;
    private float _loadingTimer;
    private float             _landingTimer;

    private GameObject        _cracks           ;
    private GameObject _shadow;

    private float _timerStop;
    public GameObject         soundDrop;

    private float _pv;
    private float _pvMax;

    /// <summary>
    /// A fat crate scales its cracks and explosion by 1.5 and drops two collectibles.
    /// </summary>
    private bool _fat;

    virtual protected void OnEnable()
    {
        // Init
        this._pv = this._pvMax = 300;

        this._spawnSize = 0.0f;
        this._finalRadius = GetComponent<CapsuleCollider>().radius;
        this.GetComponent<CapsuleCollider>().radius = Unit.SPAWN_RADIUS + (this._finalRadius - Unit.SPAWN_RADIUS) * this._spawnSize;

        // Spawn life bar
        this._lifeBar = Instantiate(GameManager.Instance.lifeBarPrefab, this.transform);

        // A crate can only roll as fat while collectibles, payloads and soldiers together number
        // fewer than MaxSoldiers.
        if( GameManager.Instance.Collectibles.Count + GameManager.Instance.Payloads.Count + GameManager.Instance.Soldiers.Count < GameManager.Instance.MaxSoldiers)
        {
            float fatChance = 0;
            int wavesBeforeChance = 5;
            // Integer division moves the tier up every 5 waves: waves 0 to 1 give tier 1, waves 7
            // to 11 give tier 3 and waves 12 to 16 give tier 4.
            int currentChance = (int)Mathf.Floor((GameManager.Instance._nbWaveSpawed + (wavesBeforeChance - 2) ) / wavesBeforeChance) + 1;
            if(currentChance <= 2)
            {
                fatChance = 0;
            }
            else
            {
                // Tiers 1 to 3 give 0 percent, so the first 5 percent chance comes at wave 12;
                // tier 7, from wave 27, reaches the 20 percent cap.
                fatChance = (currentChance - 3) * 5;
                if(fatChance > 20)
                {
                    fatChance = 20;
                }

            }
            if (Random.Range(0.0f, 100.0f) < fatChance)
            {
                this._fat = true;
            }
        }
    }

    /// <summary>
    /// FixedUpdate is called every fixed framerate frame, if the MonoBehaviour is enabled.
    /// </summary>
    virtual protected void FixedUpdate()
    {
        // Spawn Size
        this._spawnSize += Time.deltaTime * 5.0f;
        // At 5 per second the collider reaches full size after 0.2 s.
        if( this._spawnSize > 1.0f)
        {
            this._spawnSize = 1.0f;
        }

        this.GetComponent<CapsuleCollider>().radius = Unit.SPAWN_RADIUS + (this._finalRadius - Unit.SPAWN_RADIUS) * this._spawnSize;
    }

    public void Update()
    {
        this._timerStop -= Time.deltaTime;
        // The crack particles are paused once the 0.5 s set at landing has run out.
        if (this._timerStop <= 0)
        {
            if (this._cracks != null)
            {
                this._cracks.GetComponent<ParticleSystem>().Pause();
            }
        }
        // Health is checked before the drop stages each frame.
        if (this.CurrentPv <= 0)
        {
            Die();
        }

        if (this._loadingTimer > 0.0f)
        {
            var oldTimer = this._loadingTimer;
            this._loadingTimer -= Time.deltaTime;
            var diff = 0.35f;
            // Comparing the old and new timer catches the moment it crosses 0.35 s, so the drop
            // sound plays once whatever the frame length.
            if (oldTimer > diff && this._loadingTimer <= diff)
            {
                this.soundDrop.GetComponent<AudioSource>().Play();
            }
            if (this._loadingTimer <= 0.0f)
            {
                this.GetComponent<Animator>().enabled = true;
                this.transform.Find("Payload_container/Payload_body").gameObject.GetComponent<MeshRenderer>().enabled = true;
                this.transform.Find("Payload_impact").gameObject.SetActive(true);
                this.GetComponent<Animator>().Play("Payload_drop", -1, 0.0f);
                // Landing is timed to three quarters of the drop animation, not its full length.
                this._landingTimer = Helper.GetAnimationLength("Payload_drop", this.GetComponent<Animator>()) * 0.75f;
                var shadowSpawnPosition = transform.position;
                shadowSpawnPosition.y = 0.05f;
                this._shadow = GameObject.Instantiate(GameManager.Instance.shadow, shadowSpawnPosition, Quaternion.identity);
                this._shadow.transform.parent = this.transform;
                // The shadow is parented to the crate and kept hidden until the landing stage
                // shows and sizes it.
                this._shadow.SetActive(false);
                if (this._fat)
                {
                    this._shadow.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                }
            }
        }
        else if (this._landingTimer > 0.0f)
        {
            this._landingTimer -= Time.deltaTime;
            var dropDuration = Helper.GetAnimationLength("Payload_drop", this.GetComponent<Animator>()) * 0.75f;
            // Progress runs from 0 to 1 as the timer falls, so the shadow grows from scale 0 to 7
            // and slides in from 5 units along negative x to under the crate; halfway through it
            // is 3.5 wide and 2.5 units off.
            var size = (1.0f-(this._landingTimer / dropDuration)) * 7.0f;
            this._shadow.SetActive(true);
            this._shadow.transform.localScale = new Vector3(size, size, size);
            this._shadow.transform.position = new Vector3(this.transform.position.x - (this._landingTimer / dropDuration) * 5.0f, this._shadow.transform.position.y, this._shadow.transform.position.z);
            if (this._landingTimer <= 0.0f)
            {
                // From here the crate sits on layer 9, one of the layers marine rays report, and
                // counts as targetable.
                this.gameObject.layer = 9;
                this._isLoaded = true;
                this._targetable = true;
                var cracksPosition = this.transform.position;
                cracksPosition.y = 0.05f;
                this._cracks = GameObject.Instantiate(GameManager.Instance.payloadCrack, cracksPosition, Quaternion.identity);
                if (this._fat)
                {
                    this._cracks.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                }
                this._timerStop = 0.5f;

                Camera.main.GetComponent<CameraController>().AddShake(0.8f);

                // Blow
                List<Unit> units = new List<Unit>();
                foreach (Soldier o in GameManager.Instance.Soldiers)
                {
                    units.Add (o);
                }
                foreach (Mob o in GameManager.Instance.Mobs)
                {
                    units.Add (o);
                }

                foreach (Unit unit in units)
                {
                    Vector3 dirToTarget = unit.transform.position - this.transform.position;
                    dirToTarget.y = 0;

                    // Reach is edge to edge plus 3: with radii 1 and 0.5, a unit within 4.5
                    // horizontally is caught.
                    float radius = this.GetComponent<CapsuleCollider>().radius + unit.GetComponent<CapsuleCollider>().radius + 3.0f;

                    if (dirToTarget.sqrMagnitude < radius * radius)
                    {
                        if( unit.GetComponent<Mob>() )
                        {
                            // Mobs lose exactly their current health, which takes them to zero.
                            unit.subPv( unit.CurrentPv, Damage.Type.BRUT );
                        }
                        else
                        {
                            // Soldiers are pushed along the flat direction away from the crate,
                            // and their IgnoreControle is set to 0.25.
                            Unit.Force pushFX = new Unit.Force( dirToTarget, Unit.ForceType.CAPSULE, 850, 3000, Unit.ForceMode.ADDITIVE, true );
                            unit.AddForce( pushFX );
                            unit.GetComponent<Soldier>().IgnoreControle = 0.25f;
                        }
                    }
                }
            }
        }
    }

    public void InstantDie()
    {
        // Unlike Die, this path spawns no explosion or collectible and adds no camera shake.
        if (this._cracks != null)
        {
            this._cracks.GetComponent<ParticleSystem>().Play();
        }
        GameManager.Instance.Payloads.Remove (this);
        Destroy (this.gameObject, 0.0f);
    }

    public void Die()
    {
        if( this._cracks != null )
        {
            this._cracks.GetComponent<ParticleSystem>().Play();
        }
        Vector3 explosionSpawnPosition = new Vector3( this.transform.position.x, 0.01f, this.transform.position.z );
        var explosion = GameObject.Instantiate (GameManager.Instance.airdropExplosion, explosionSpawnPosition, Quaternion.identity * Quaternion.Euler(-90.0f, 0.0f, 0.0f));
        if (_fat)
        {
            explosion.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }
        // A fat crate splits its drop, placing one collectible 1 unit to each side along x.
        var posUpgrade = transform.position;
        if (this._fat)
        {
            posUpgrade.x -=  1.0f;
        }
        GameManager.Instance.createCollectible(posUpgrade);
        if (this._fat)
        {
            var posUpgrade2 = transform.position;
            posUpgrade2.x += 1.0f;
            GameManager.Instance.createCollectible(posUpgrade2);
        }
        GameManager.Instance.Payloads.Remove (this);
        Destroy (this.gameObject, 0.0f);

        // Destroy only takes effect at the end of the frame, so this shake still runs.
        Camera.main.GetComponent<CameraController>().AddShake(0.6f);
    }

    /// <summary>
    /// Tints every child renderer above white for 0.05 s, then sets it back to white; reading
    /// material gives each renderer its own material instance.
    /// </summary>
    IEnumerator flash()
    {
        for (int i = 0; i < GetComponentsInChildren<Renderer>().Length; i++)
            GetComponentsInChildren<Renderer>()[i].material.color = new Color(2.0f, 2.0f, 2.0f);
        yield return new WaitForSeconds(0.05f);
        for (int i = 0; i < GetComponentsInChildren<Renderer>().Length; i++)
            GetComponentsInChildren<Renderer>()[i].material.color = new Color(1.0f, 1.0f, 1.0f);
    }

    public GameObject LifeBar
    {
        get
        {
            return this._lifeBar;
        }
    }

    public float CurrentPv
    {
        get
        {
            return this._pv;
        }
        set
        {
            this._pv = value;
        }
    }

    public float PvMax
    {
        get
        {
            return this._pvMax;
        }
    }

    public bool Targetable
    {
        get
        {
            return this._targetable;
        }
    }

    public float LifeBarOffset
    {
        get
        {
            return this._lifeBarOffset;
        }
    }

    public float CapsuleRadius
    {
        get
        {
            // This reads the live collider radius, so it is smaller while the crate is still
            // growing.
            return this.GetComponent<CapsuleCollider>().radius;
        }
    }

    public void subPv(float damage, Damage.Type typeDamage )
    {
        // Health is clamped to the range 0 to max, so negative damage heals up to the maximum and
        // never beyond it.
        this._pv -= damage;
        if( this._pv < 0.0f )
        {
            this._pv = 0.0f;
        }
        if( this._pv > this._pvMax)
        {
            this._pv = this._pvMax;
        }

        // Every call, even one that leaves health unchanged, shows the life bar, plays the hit
        // animation and flashes.
        this.LifeBar.GetComponent<LifeBar>().show();
        this.GetComponent<Animator>().Play("Payload_hit", -1, 0.0f);

        StartCoroutine (this.flash ());
    }

    public void AddForce( Unit.Force force )
    {
        // Payloads n'ont pas besoin d'êtres envoyés en l'air.
    }

    public void init()
    {
        Vector3 flareSpawnPosition = this.transform.position;
        flareSpawnPosition.y = 0.05f;
        Instantiate (GameManager.Instance.airdropFlare, flareSpawnPosition, Quaternion.identity);
        // The animator, body and impact stay off until the countdown in Update ends, and layer 10
        // is swapped for 9 on landing.
        this.GetComponent<Animator> ().enabled = false;
        this.transform.Find("Payload_container/Payload_body").gameObject.GetComponent<MeshRenderer>().enabled = false;
        this.transform.Find("Payload_impact").gameObject.SetActive(false);
        this._targetable = false;
        this.gameObject.layer = 10;

        this._loadingTimer = 2.5f;
    }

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
}
