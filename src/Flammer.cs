/*
 * A soldier that burns everything in a cone rather than firing bullets. Update starts the flame
 * particles and sound when a target appears and stops the particles when it is lost. Action calls
 * Fire, which, once the cooldown is over, calls Shoot to damage every mob and payload in range and
 * within 20 degrees of the aim line. Die kills and pushes away nearby mobs, removes the soldier
 * and leaves a skull.
 */
using System.Collections.Generic;
using UnityEngine;

public class Flammer : Soldier
{
    [SerializeField] private float _aoeRadius = 1.5f;

    public GameObject soundFlamer;
    private float _timerSound = 0f;
    private ParticleSystem flameFX;
    /// <summary>
    /// Makes Play run once each time a target is gained instead of every frame, which would restart
    /// the sound.
    /// </summary>
    private bool _isFiringGfx = false;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Expects a child named Flame under Gun that holds the ParticleSystem; it is stopped at
        // once so it only plays while a target exists.
        GameObject gun = Gun.Find("Flame").gameObject;

        flameFX = gun.GetComponent<ParticleSystem>();
        flameFX.Stop();
    }

    protected override void Update()
    {
        base.Update();
        
        if (Target != null)
        {
            if (!_isFiringGfx)
            {
                soundFlamer.GetComponent<AudioSource>().Play();
                flameFX.Play();
                _isFiringGfx = true;
            }
        }
        else
        {
            if (_isFiringGfx)
            {
                flameFX.Stop();
                _isFiringGfx = false;
            }
        }
    }
    protected override void Action()
    {
        Fire();
    }

    protected void Shoot()
    {
        Vector3 direction = Target.transform.position - transform.position;
        // Flattened so that height does not tilt the aim line used for the angle test.
        direction.y = 0f;

        // Mobs and payloads go into one list so that both get the same range and angle test.
        List<IDamageable> cibles = new List<IDamageable>();

        foreach (Mob mob in GameManager.Instance.Mobs)
        {
            cibles.Add(mob);
        }

        foreach (Payload payload in GameManager.Instance.Payloads)
        {
            cibles.Add(payload);
        }
        
        foreach (IDamageable cible in cibles) {
            Vector3 cibleDiff = cible.transform.position - transform.position;
            cibleDiff.y = 0f;

            float distanceToTargetSqr = cibleDiff.sqrMagnitude;
            float targetRadius = cible.CapsuleRadius;
            float flamerRadius = GetComponent<CapsuleCollider>().radius;

            // Range runs edge to edge: with a range of 2 and both radii at 0.5, targets up to 3
            // units apart center to center are hit, tested against 9 squared.
            float range = _currentRange + targetRadius + flamerRadius;
            // Passing within 20 degrees either side gives a 40 degree cone centered on the target;
            // every target inside takes full damage, with no falloff.
            float angle = Vector3.SignedAngle(cibleDiff, direction, Vector3.up);

            if (distanceToTargetSqr <= range * range && Mathf.Abs(angle) <= 20)
            {
                cible.subPv(CurrentDamage, CurrentTypeDamage);
            } 
        }
    }

    protected void Fire()
    {
        // The cast makes a destroyed target count as null; after a shot the cooldown is reset to
        // the current fire interval.
        if (_timerTir <= 0f && (MonoBehaviour)Target != null) {
            Shoot();
            _timerTir = _currentCadenceTir;
            // Normalized time 0 restarts the fire animation from its start on every shot.
            TorsoAnimator.Play("GunTart_torso_fire", -1, 0f);
        }
    }

    protected override void Spawn()
    {
        // Sets the effect at a fixed height of 0.01 whatever the unit's height.
        Vector3 spawnPos = new Vector3(transform.position.x, 0.01f, transform.position.z);
        _spawnFx = Instantiate(GameManager.Instance.flamerSpawn, spawnPos, Quaternion.identity);
    }

    protected override void Die()
    {
        Vector3 deathPos = new Vector3(transform.position.x, 0.01f, transform.position.z);
        var fx = Instantiate (GameManager.Instance.flamerDeath, deathPos, Quaternion.identity * Quaternion.Euler(-90, 0, 0));
        fx.GetComponent<AudioSource>().pitch = Random.Range(0.95f, 1.1f);

        foreach (Mob mob in GameManager.Instance.Mobs)
        {
            Vector3 diff = mob.transform.position - transform.position;
            diff.y = 0f;
            // Reach is both capsule radii plus 3, compared squared with the flattened distance;
            // with radii of 0.5 each, mobs within 4 units are hit.
            float radius = GetComponent<CapsuleCollider>().radius + mob.GetComponent<CapsuleCollider>().radius + 3f;

            if (diff.sqrMagnitude < radius * radius)
            {
                // The push points along the offset from the flamer to the mob, so mobs are thrown
                // outward.
                Unit.Force force = new Unit.Force(diff, Unit.ForceType.CAPSULE, 750f, 2500f, Unit.ForceMode.ADDITIVE, true);
                mob.AddForce(force);
                // Deals the mob's full current health as BRUT damage, which brings it to zero.
                mob.subPv(mob.CurrentPv, Damage.Type.BRUT);
            }
        }

        GameManager.Instance.Soldiers.Remove(this);
        // Unity defers the destruction to the end of the frame, so the skull code below still
        // runs.
        Destroy(this.gameObject, 0);

        // The yaw is either 225 or 135 degrees, picked by rounding a random value.
        var skullObject = Instantiate(GameManager.Instance.templateSkull, deathPos, Quaternion.identity * Quaternion.Euler(0, 225 - 90 * Mathf.Round(Random.value), 0));
        GameManager.Instance.Skulls.Add(skullObject);
    }
}
