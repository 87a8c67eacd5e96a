/*
 * Enemy mob that either hits its target up close or pulls it in with a tongue from farther off.
 * Action decides each frame: within attack range and off cooldown it calls Beat; within grab range
 * and off grab cooldown it raycasts toward the target, and if the ray is not blocked, Grab starts
 * the prepare animation. Update follows the animator through prepare, shoot and recover, setting
 * the flags that FixedUpdate reads to pull the target in, and places the tongue bone to match. The
 * flags advance from preparing to ready to grabbing, and Grab clears all of them before each
 * attempt.
 */
using UnityEngine;

public class Toad : Mob
{
    /// <summary>
    /// Animator state hashes, filled in OnEnable and compared against the current state's short
    /// name in Update.
    /// </summary>
    int hashPrepareAnimation;
    int hashShootAnimation;
    int hashRecoverAnimation;



    /// <summary>
    /// Seconds between grab attempts, reloaded into _timerGrab after each Grab.
    /// </summary>
    [Range(1, 5)]
    [SerializeField]
    float _cadenceGrab = 1.5f;

    /// <summary>
    /// Grab reach, which Action adds to both capsule radii.
    /// </summary>
    [Range(2, 20)]
    [SerializeField]
    float _maxRangeGrab = 15;

    /// <summary>
    /// Distance, plus the toad's own radius, at which pulling stops and the grab counts as done.
    /// </summary>
    [Range(1, 19)]
    [SerializeField]
    float _minRangeGrab = 1;

    /// <summary>
    /// Starting value for _timeOutGrab; pulling happens only while that value is above 1.
    /// </summary>
    public float _timeOutGrabDuration = 1.5f;

    Animator _animator;
    Transform _tong;

    bool _isPreparingGrab = false;
    bool _isReadyToGrab = false;
    bool _isGrabbing = false;
    bool _hasGrabbed = false;

    float _timeOutGrab = 0;
    float _timerGrab = 0;

    Animator Animator {
        get {
            if (_animator == null) {
                _animator = GetComponentInChildren<Animator>();
            }

            return _animator;
        }
    }

    Transform Tong {
        get {
            if (_tong == null) {
                _tong = transform.Find("Grabber/Circle001");
            }

            return _tong;
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        hashPrepareAnimation = Animator.StringToHash("Grabber_tongueprepare");
        hashShootAnimation = Animator.StringToHash("Grabber_tongueshoot");
        hashRecoverAnimation = Animator.StringToHash("Grabber_tonguerecover");
    }

    protected override void FixedUpdate() {
        base.FixedUpdate();

        // Pulls the target toward the toad, since the force vector runs from the target to the
        // toad. _timeOutGrab falls each step by the step time divided by its own value, so from
        // 1.5 it reaches 1 after about (1.5² − 1²)/2 = 0.625 s. At that point, or if the target is
        // gone, the grab ends.
        if (_isReadyToGrab) {
            if ((MonoBehaviour)Target != null && _timeOutGrab > 1f) {
                float x = transform.position.x - Target.transform.position.x;
                float z = transform.position.z - Target.transform.position.z;
                float mag = x * x + z * z;
                float radius = GetComponent<CapsuleCollider>().radius;
                float min = _minRangeGrab + radius;
                // Distances are compared squared: a minimum range of 1 with a radius of 0.5 stops
                // the pull inside 1.5 units.
                if (mag > min * min) { // Collisions grab mob
                    _isGrabbing = true;
                    Target.AddForce(new Force(new Vector3(x, 0f, z), ForceType.GRAB, 300f));
                } else { // End grab
                    _isReadyToGrab = false;
                    _isGrabbing = false;
                    _hasGrabbed = true;
                }
                _timeOutGrab -= Time.deltaTime / _timeOutGrab;
            } else {
                _isReadyToGrab = false;
                _isGrabbing = false;
            }
        }
    }

    protected override void Update() {
        base.Update();

        // Animation
        AnimatorStateInfo anim = Animator.GetCurrentAnimatorStateInfo(0);
        // During prepare, the tongue sound is spawned once when the clip passes 75% and is
        // destroyed after 1 s. Once the clip completes, the grab becomes ready and the shoot clip
        // starts, and a finished shoot clip hands over to recover.
        if (anim.shortNameHash == hashPrepareAnimation && !_isReadyToGrab) {
            if (anim.normalizedTime > 0.75f && !Animator.IsInTransition(0)) {
                if (!_isPreparingGrab) {
                    GameObject tongueSound = Instantiate(GameManager.Instance.soundTongue, transform.position, Quaternion.identity);
                    Destroy(tongueSound, 1f);
                }

                _isPreparingGrab = true;
            }

            if (anim.normalizedTime > 1f && !Animator.IsInTransition(0)) {
                _isPreparingGrab = false;
                _isReadyToGrab = true;
                Animator.Play("Grabber_tongueshoot");
            }
        } else if (anim.shortNameHash == hashShootAnimation) {
            if (anim.normalizedTime > 1f && !Animator.IsInTransition(0)) {
                Animator.Play("Grabber_tonguerecover");
            }
        }

        if (_isPreparingGrab && (MonoBehaviour)Target != null) { // Target
            // While preparing, the tongue eases toward a point below ground 1.5 units short of the
            // target, scaling only x and z. While grabbing, it stays locked 1.5 units short, and
            // otherwise it snaps back under the toad.
            Vector3 tongueTargetPos = new Vector3(Target.transform.position.x, -1f, Target.transform.position.z);
            Vector3 normDiritargetTong = Vector3.Normalize(tongueTargetPos - transform.position);
            normDiritargetTong.x *= 1.5f;
            normDiritargetTong.z *= 1.5f;
            tongueTargetPos = new Vector3(tongueTargetPos.x - normDiritargetTong.x, tongueTargetPos.y, tongueTargetPos.z - normDiritargetTong.z);
            Tong.position = Vector3.Lerp(Tong.position, tongueTargetPos, Time.deltaTime * 20);
        } else if (_isGrabbing && (MonoBehaviour)Target != null) {
            Vector3 tongueTargetPos = new Vector3(Target.transform.position.x, Tong.position.y, Target.transform.position.z);
            Vector3 normDiritargetTong = Vector3.Normalize(tongueTargetPos - transform.position) * 1.5f;
            Tong.position = new Vector3(tongueTargetPos.x - normDiritargetTong.x, tongueTargetPos.y, tongueTargetPos.z - normDiritargetTong.z);
        } else {
            Vector3 tongueInitialPos = new Vector3(transform.position.x, Tong.position.y, transform.position.z);
            Tong.position = tongueInitialPos;
        }
    }

    /// <summary>
    /// Both timers count down here. The melee hit takes priority when in range, and a grab is tried
    /// only outside that range.
    /// </summary>
    protected override void Action() { // Logic
        if (!_isGrabbing) { // Le gland peut préparer son attaque (mais pas permuter de cible)
            _timerGrab -= Time.deltaTime;
        }

        _timerTir -= Time.deltaTime;

        if ((MonoBehaviour)Target != null) {
            Vector3 distTar = _target.transform.position - transform.position;
            distTar.y = 0;
            float dist = distTar.sqrMagnitude;
            float targetRadius = Target.CapsuleRadius;
            float myRadius = GetComponent<CapsuleCollider>().radius;
            // Both ranges include the two capsule radii and are compared squared on the ground
            // plane.
            float rangeM = _currentRange + targetRadius + myRadius;
            float rangeMax = _maxRangeGrab + targetRadius + myRadius;
            if (dist <= rangeM*rangeM && _timerTir <= 0f) { // lance un caillou, sépare un unit de la mêlée
                Beat();
                _timerTir = _currentCadenceTir;
            } else if (dist <= rangeMax * rangeMax && _timerGrab <= 0f) { // essaie de grab un unit en mêlée, unit quoi
                // The ray is cast at height 2 over length rangeMax. A first hit on layer 12 or 9
                // cancels the grab, drops the target and retries after DELAY_RETRY_RAYCAST, while
                // a hit on layer 8 does not block the grab.
                int layerMask = 1 << 12;
                layerMask |= (1 << 8); // Layer 8 : Rebordure
                layerMask |= (1 << 9); // Layer 9  : Unité env
                Vector3 targetPos = Target.transform.position;
                Vector3 myPos = transform.position;
                targetPos.y = 2f;
                myPos.y = 2f;
                Vector3 diriTarget = (targetPos - myPos);

                if (Physics.Raycast(myPos, diriTarget, out RaycastHit hit, rangeMax, layerMask)
                    && (hit.transform.gameObject.layer == 12 || hit.transform.gameObject.layer == 9)) {
                    _timerGrab = DELAY_RETRY_RAYCAST; // retente un filet
                    _target = null;
                } else {
                    Grab();
                    _timerGrab = _cadenceGrab;
                }
            }
        }
    }

    /// <summary>
    /// Starts a grab attempt by playing the prepare clip, clearing all grab flags and restarting
    /// the pull timeout; Update and FixedUpdate carry the attempt on from there.
    /// </summary>
    protected void Grab() {
        Animator.Play("Grabber_tongueprepare");

        _isPreparingGrab = false;
        _isReadyToGrab = false;
        _isGrabbing = false;
        _hasGrabbed = false;
        _timeOutGrab = _timeOutGrabDuration;
    }

    /// <summary>
    /// Damage is applied immediately, at the same moment the attack clip starts.
    /// </summary>
    protected void Beat() {
        Animator.Play("Grabber_attack");
        Target.subPv(CurrentDamage, CurrentTypeDamage);
    }

    protected override void Die() {
        base.Die();
        // The camera focus is given relative to the barycenter, not in world space.
        Vector3 camFocus = transform.position - GameManager.Instance.Barycenter.transform.position;
        Camera.main.GetComponent<CameraController>().AddFocus(camFocus, 1f);
    }
}
