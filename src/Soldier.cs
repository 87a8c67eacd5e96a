/*
 * Drives a player-controlled soldier whose torso and legs rotate separately. Each physics step,
 * FixedUpdate steers the body toward the game cursor, adds an outward push away from the squad
 * barycenter, then queues gravity and applies the queued forces. Each frame, Update sets the
 * firing interval, picks leg and torso animations, turns both body parts, searches mobs and
 * payloads for a target, runs the subclass Action, and calls Die once hit points reach zero.
 * UpdateRotation and UpdateAnimations share _delayTarget and _targetToCursorAngle. Because
 * animations run first, they read the angle computed on the previous frame.
 */
using UnityEngine;

public abstract class Soldier : Unit
{   
    protected GameObject _spawnFx;
    protected float _tempoAnim = 0;
    protected Transform _gun;
    protected Transform _torso;
    protected Transform _legs;
    protected Animator _torsoAnimator;
    protected Animator _legsAnimator;
    /// <summary>
    /// Last horizontal heading of the soldier. It is refreshed only when horizontal speed exceeds
    /// 2, so a slowing soldier keeps facing its last travel direction.
    /// </summary>
    protected Vector3 _toCursor = Vector3.zero;
    protected Vector3 _toTarget = Vector3.zero;
    protected bool _findTargetOnMove = true;
    /// <summary>
    /// Seconds the body keeps facing the last target direction. It is reset to 0.3 every frame a
    /// target exists and counts down once the target is gone.
    /// </summary>
    private float _delayTarget = 0;
    private float _torsoAngle = 0;
    private float _legsAngle = 0;
    private float _targetToCursorAngle = 0;
    private float _ignoreControle = 0;

    /// <summary>
    /// Sector bounds for the signed angle from the travel heading to the target. Within ±20
    /// inclusive counts as frontal, inside ±135 as sideways, and anything beyond as backward.
    /// </summary>
    private int FRONT_RIGHT = 20;//En degrés
    private int FRONT_LEFT = -20;
    private int SIDE_RIGHT = 135;
    private int SIDE_LEFT = -135;

    /// <summary>
    /// The body-part accessors below look up children by fixed hierarchy path on first use and
    /// cache the result. A failed lookup stays null and is retried on the next access.
    /// </summary>
    protected Transform Gun {
        get {
            if (_gun == null) {
                _gun = transform.Find("Guntart_torso/GunTart_torso/Bone012/Bone001/Bone002/Bone003/Guntart_gun");
            }

            return _gun;
        }
    }

    protected Transform Torso {
        get {
            if (_torso == null) {
                _torso = transform.Find("Guntart_torso");
            }

            return _torso;
        }
    }

    protected Transform Legs {
        get {
            if (_legs == null) {
                _legs = transform.Find("Guntart_legs");
            }

            return _legs;
        }
    }

    /// <summary>
    /// Update reaches the animation code only after checking that both body parts exist, because a
    /// null part here would throw.
    /// </summary>
    protected Animator TorsoAnimator {
        get {
            if (_torsoAnimator == null) {
                _torsoAnimator = Torso.GetComponent<Animator>();
            }

            return _torsoAnimator;
        }
    }

    protected Animator LegsAnimator {
        get {
            if (_legsAnimator == null) {
                _legsAnimator = Legs.GetComponent<Animator>();
            }

            return _legsAnimator;
        }
    }

    /// <summary>
    /// Seconds during which cursor steering is suspended. FixedUpdate counts it down each step and
    /// adds the steering force only at zero or below, so setting 0.5 leaves movement to the other
    /// forces for half a second.
    /// </summary>
    public float IgnoreControle {
        get {
            return _ignoreControle;
        }

        set {
            _ignoreControle = value;
        }
    }

    /// <summary>
    /// Turns the torso and legs by a fraction of their remaining yaw each frame. It does nothing
    /// while the soldier is idle with no target and no linger time, and nothing during the first
    /// 0.3 s after spawning.
    /// </summary>
    void UpdateRotation() {
        if (_delayTarget <= 0 && Target == null && !IsMoving) {
            return;
        } else {
            if (Time.time - _spawnTime < 0.3f) {
                return;
            }
            Vector3 torso = Torso.forward;
            torso.y = 0;
            Vector3 legs = Legs.forward;
            legs.y = 0;

            //Cursor Norm
            if (GameManager.Instance.Cursor) {
                // Speed is compared squared against 2 squared (4). Velocities of 1.5 on x and 1.5
                // on z (4.5) update the heading, while 1 and 1 (2) leave it unchanged.
                Rigidbody rb = GetComponent<Rigidbody>();
                float x = rb.velocity.x;
                float z = rb.velocity.z;
                float magRb = x * x + z * z;
                float limitSpeed = 2f;
                if (magRb > limitSpeed * limitSpeed) {
                    Vector3 rbNorm = new Vector3(rb.velocity.x, 0f, rb.velocity.z);
                    _toCursor = rbNorm;
                }
            }else {
                // Without a cursor, the heading falls back to world -z.
                _toCursor = new Vector3(0f, 0f, -1f);
            }

            //Target Dir
            if ((MonoBehaviour)Target != null) {
                // While a target exists, the linger time is reset here. The angles set in this
                // block are always recomputed by one of the branches below in the same frame,
                // since the delay is then above zero.
                _toTarget = Target.transform.position - transform.position;
                _toTarget.y = 0;
                _torsoAngle = Vector3.SignedAngle(torso, _toTarget, Vector3.up);
                _legsAngle = Vector3.SignedAngle(legs, _toTarget, Vector3.up);
                _delayTarget = 0.3f;
            }

            // Moving while facing a target: the torso aims at the target. The legs follow the
            // heading when the target lies in the frontal sector, and otherwise turn with the
            // torso.
            if (_delayTarget > 0f && IsMoving) {
                _delayTarget -= Time.deltaTime;
                _torsoAngle = Vector3.SignedAngle(torso, _toTarget, Vector3.up);
                _targetToCursorAngle = Vector3.SignedAngle(_toCursor, _toTarget, Vector3.up);

                if (_targetToCursorAngle <= FRONT_RIGHT && _targetToCursorAngle >= FRONT_LEFT) {
                    _legsAngle = Vector3.SignedAngle(legs, _toCursor, Vector3.up);
                } else if (_targetToCursorAngle < SIDE_RIGHT && _targetToCursorAngle > SIDE_LEFT) {
                    _legsAngle = _torsoAngle;
                } else {
                    _legsAngle = _torsoAngle;
                }
            } else if (_delayTarget > 0f) {
                // Standing with a target, or lingering after losing it: both parts aim at the
                // stored target direction.
                _delayTarget -= Time.deltaTime;
                _torsoAngle = Vector3.SignedAngle(torso, _toTarget, Vector3.up);
                _legsAngle = Vector3.SignedAngle(legs, _toTarget, Vector3.up);
            } else if (IsMoving) {
                // Moving with nothing to face: both parts turn toward the heading.
                _torsoAngle = Vector3.SignedAngle(torso, _toCursor, Vector3.up);
                _legsAngle = Vector3.SignedAngle(legs, _toCursor, Vector3.up);
            }

            // Each part turns by its remaining angle times rotation speed times frame time, capped
            // at the full angle. With 90° remaining, speed 10 and a 0.02 s frame, the part turns
            // 18° this frame and keeps easing in on later frames.
            _torsoAngle = _torsoAngle * Mathf.Min(1f, _rotationSpeed * Time.deltaTime);
            Torso.eulerAngles = new Vector3(Torso.eulerAngles.x, Torso.eulerAngles.y + _torsoAngle, Torso.eulerAngles.z);

            //Apply legs
            _legsAngle = _legsAngle * Mathf.Min(1f, _rotationSpeed * Time.deltaTime);
            Legs.eulerAngles = new Vector3(Legs.eulerAngles.x, Legs.eulerAngles.y + _legsAngle, Legs.eulerAngles.z);
        }
    }

    /// <summary>
    /// Chooses clips from the same state that UpdateRotation uses. While moving and facing a
    /// target, the sector selects forward, one of the two sidesteps, or backpedal, and an angle of
    /// exactly ±135 falls to backpedal. Standing with a target plays the fire stance; otherwise the
    /// soldier walks forward or idles.
    /// </summary>
    void UpdateAnimations() {
        if (_delayTarget > 0f && IsMoving) {
            LegsAnimator.SetBool("playIdle", false);
            if (_targetToCursorAngle <= FRONT_RIGHT && _targetToCursorAngle >= FRONT_LEFT)//Frontal
            {
                LegsAnimator.Play("GunTart_legs_forward");
            } else if (_targetToCursorAngle < SIDE_RIGHT && _targetToCursorAngle > FRONT_RIGHT)//Right
              {
                LegsAnimator.Play("GunTart_legs_leftstep");
            } else if (_targetToCursorAngle > SIDE_LEFT && _targetToCursorAngle < FRONT_LEFT)//Left
              {
                LegsAnimator.Play("GunTart_legs_rightstep");
            } else//Backward
              {
                LegsAnimator.Play("GunTart_legs_backpedal");
            }
        } else if (_delayTarget > 0f)//Fixed
          {
            LegsAnimator.SetBool("playIdle", false);
            LegsAnimator.Play("GunTart_legs_fire");
        } else if (IsMoving) {
            LegsAnimator.SetBool("playIdle", false);
            LegsAnimator.Play("GunTart_legs_forward");
            TorsoAnimator.Play("GunTart_torso_forward");
        } else {
            LegsAnimator.SetBool("playIdle", true);
            TorsoAnimator.Play("GunTart_torso_idle");
        }
    }

    protected override void FixedUpdate() {
        base.FixedUpdate();

        // The outward push grows with squad size. With 10 soldiers the factor is 0.25 + 0.5·0.5 =
        // 0.5 and the cap is 1 + 0.5·1.5 = 1.75, so a soldier 2 units out is pushed 1 unit further
        // out, while one 5 units out is capped at 1.75.
        float factorBaryAmplitude = (0.25f + GameManager.Instance.Soldiers.Count / 20f * 0.5f);
        float limitBary = (1f + GameManager.Instance.Soldiers.Count / 20f * 1.5f);

        Vector3 fromBary = transform.position - GameManager.Instance.Barycenter.transform.position;
        float barx = fromBary.x;
        float barz = fromBary.z;
        float magBary = Mathf.Sqrt(barx * barx + barz * barz);
        float weightBary = Mathf.Min(magBary * factorBaryAmplitude, limitBary); // Le facteur est choisie arbitrairement
        Vector3 move = GameManager.Instance.Cursor.transform.position - transform.position;
        // The push is skipped exactly at the barycenter, where the direction would divide by zero.
        if(magBary > 0) {
            move.x += barx / magBary * weightBary;
            move.z += barz / magBary * weightBary;
        }

        float magSpeed = move.sqrMagnitude;

        _ignoreControle -= Time.deltaTime;
        // Only the direction is kept; the speed is passed separately as _currentSpeed.
        move.Normalize();
        if(_ignoreControle <= 0f) {
            AddForce(new Force(new Vector3(move.x, 0f, move.z), ForceType.SPEED, _currentSpeed, 2100, ForceMode.UNIQUE_OVERRIDE));
        }
        // Gravity is queued every step, even while steering is suspended, and ApplyForces runs
        // after both forces are added.
        AddForce(new Force(new Vector3(0f, 1f, 0f), ForceType.GRAVITY, GRAVITY));
        ApplyForces();
    }

    protected override void Update() {
        base.Update();
        _tempoAnim -= Time.deltaTime;

        // Cadence
        float cadenceFactor = IsMoving ? 1f : 0.7f;
        // Standing still scales the firing interval to 70% of its base value. The timer is clamped
        // so that a wait already running never exceeds the new interval.
        _currentCadenceTir = _baseCadenceTir * cadenceFactor;

        if (_timerTir > _currentCadenceTir) {
            _timerTir = _currentCadenceTir;
        }
        // Animation

        if (Torso && Legs) {
            // Animations run before rotation and therefore read the sector angle from the previous
            // frame.
            UpdateAnimations();
            UpdateRotation();
        }

        // Pour tous les soldats :
        // - Recherche de cible
        if (_findTargetOnMove) {
            // With _findTargetOnMove off, a moving soldier drops its target and searches only
            // while standing still.
            SearchTarget();
        } else {
            if (IsMoving) {
                if (Target != null) {
                    _target = null;
                }
            } else {
                SearchTarget();
            }
        }
        // - Action (tirer ou spécial)
        Action();

        // Spawn fx
        if (_spawnFx) {
            // The spawn effect follows the soldier on the ground plane.
            _spawnFx.transform.position = new Vector3(transform.position.x, 0, transform.position.z);
        }

        if (CurrentPv <= 0) {
            Die();
        }
    }

    public override void InstantDie() {
        Die();
    }

    /// <summary>
    /// Plays a death effect with slightly varied pitch for medics and marines. The soldier then
    /// leaves the squad list, so the barycenter push uses the new count, and the object is
    /// destroyed. A skull drops facing 225° or 135° at random, since Mathf.Round of Random.value
    /// gives 0 or 1.
    /// </summary>
    protected override void Die() {
        Vector3 spawnPos = new Vector3(transform.position.x, 0.01f, transform.position.z);
        if (GetComponent<Medic>()) {
            GameObject fx = Instantiate(GameManager.Instance.medicDeath, spawnPos, Quaternion.identity * Quaternion.Euler(-90f, 0f, 0f));
            fx.GetComponent<AudioSource>().pitch = Random.Range(0.95f, 1.1f);
        }else if (GetComponent<Marine>()) {
            GameObject fx = Instantiate(GameManager.Instance.marinesDeath, spawnPos, Quaternion.identity * Quaternion.Euler(-90f, 0f, 0f));
            fx.GetComponent<AudioSource>().pitch = Random.Range(0.95f, 1.1f);
        }

        GameManager.Instance.Soldiers.Remove(this);
        Destroy(gameObject, 0f);

        GameObject instSkull = Instantiate(GameManager.Instance.templateSkull, spawnPos, Quaternion.identity * Quaternion.Euler(0f, 225f - 90f * (Mathf.Round(Random.value)), 0f));
        GameManager.Instance.Skulls.Add(instSkull);
    }

    /// <summary>
    /// Re-searches at most every 0.2 s, and only when there is no target, it has died or it has
    /// left range. The cast uses Unity's null check, which also catches a destroyed target.
    /// </summary>
    protected virtual void SearchTarget() {
        bool isStill = isStillValidTarget();
        if (_timerFindTarget <= 0f) {
            if ((MonoBehaviour)Target == null || !isStill) {
                _timerFindTarget = DELAY_FIND_TARGET;
                FindTarget();
                // A fresh target found while ready to fire sets _tempoAnim to a random 0.1 to 0.2
                // s.
                if (Target != null && _timerTir <= 0) {
                    _tempoAnim = Random.Range(0.1f, 0.2f);
                }
            }
        }
    }

    /// <summary>
    /// Returns true when there is no target. Otherwise it fails once the full 3D distance exceeds
    /// range plus both capsule radii, compared squared: a range of 5 with radii of 0.5 each allows
    /// up to 6, that is 36.
    /// </summary>
    protected virtual bool isStillValidTarget() {
        if ((MonoBehaviour)Target != null) {
            Vector3 dist = Target.transform.position - transform.position;
            float targetRadius = Target.CapsuleRadius;
            float myRadius = CapsuleRadius;
            float dd = _currentRange + targetRadius + myRadius;
            if (dist.sqrMagnitude > dd * dd) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Gathers every mob and payload and finds the nearest one within range. It then picks a random
    /// candidate within 1.1 times that distance, capped at range. With the nearest at 4 and a range
    /// of 10, the pick comes from those within 4.4, so nearly equidistant targets can be chosen.
    /// </summary>
    protected virtual void FindTarget() {
        System.Collections.Generic.List<IDamageable> otherDamageables = new System.Collections.Generic.List<IDamageable>();
        foreach (Mob m in GameManager.Instance.Mobs) {
            otherDamageables.Add(m);
        }
        foreach (Payload m in GameManager.Instance.Payloads) {
            otherDamageables.Add(m);
        }
        _target = IALogic.FindNearest<IDamageable>(GetComponent<IDamageable>(), otherDamageables, _currentRange);

        //find random target
        if (Target != null) {
            Vector3 dist = _target.transform.position - transform.position;
            dist.y = 0f;
            float mag = Vector3.Magnitude(dist);
            float maxD = Mathf.Min(_currentRange, mag * 1.1f);
            _target = IALogic.FindRandom<IDamageable>(GetComponent<IDamageable>(), otherDamageables, maxD);
        }
    }
}
