/*
 * Moves a projectile each physics step toward a Unit's target across the horizontal plane,
 * re-aiming while the target exists and otherwise flying on to its last known position. init must
 * run first: it copies speed, damage, damage type and push settings from the firing Unit and turns
 * the bullet toward the target. Once the bullet is within the target's capsule radius, it damages
 * the target, optionally pushes it, spawns an impact effect, removes itself from the GameManager
 * bullet list and destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bullet : MonoBehaviour
{
    IDamageable _target;
    Vector3 _targetPos;
    float _speed;
    float _damage;
    float _repousseFactor;
    Damage.Type _typeDamage;
    float _targetRadius;
    float _pv;
    float _bulletReduceForceFactor;
    Unit.ForceType _bulletForceType;
    Unit.ForceMode _bulletForceMode;
    bool _weightDependent;

    Vector3 _lastForward;

    public void init(GameObject m)
    {
        Unit mu = m.GetComponent<Unit>();
        _target = mu.Target;
        _targetPos = _target.transform.position;
        _speed = mu.CurrentSpeedBullet;
        _damage = mu.CurrentDamage;
        _repousseFactor = mu.CurrentPushBullet;
        _typeDamage = mu.CurrentTypeDamage;
        _targetRadius = _target.CapsuleRadius;
        _pv = 1f;
        _bulletReduceForceFactor = mu.CurrentBulletReduceForceFactor;
        _bulletForceType = mu.CurrentBulletForceType;
        _bulletForceMode = mu.CurrentBulletForceMode;
        _weightDependent = mu.CurrentBulletWeightDependent;

        transform.LookAt(_targetPos);
        // Keeps only the yaw from LookAt, so the bullet stays level even when the target sits
        // higher or lower.
        transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);

        // Captured only here, so any push always uses the bullet's initial heading, not the one it
        // has when it hits.
        _lastForward = transform.forward;
    }

    void FixedUpdate()
    {
        // The cast routes the check through Unity's object equality, so a destroyed target reads
        // as null and the bullet keeps its last stored position.
        if ((MonoBehaviour)_target != null)
        {
            _targetPos = _target.transform.position;
            _targetRadius = _target.CapsuleRadius;

            transform.LookAt(_targetPos);
            transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
        }

        // Works in x and z only, so height differences never affect the path or the hit test.
        float dx = _targetPos.x - transform.position.x;
        float dz = _targetPos.z - transform.position.z;
        float distToTarget = Mathf.Sqrt(dx * dx + dz * dz);
        float speedx = dx / distToTarget;
        float speedz = dz / distToTarget;

        Vector3 oldpos = transform.position;

        Vector3 pos = transform.position;
        pos.x += speedx * _speed * Time.deltaTime;
        pos.z += speedz * _speed * Time.deltaTime;
        transform.position = pos;

        dx = _targetPos.x - transform.position.x;
        dz = _targetPos.z - transform.position.z;
        // Left squared and compared with the squared radius to skip a square root; for a radius of
        // 0.5 the hit happens once the squared distance is 0.25 or less.
        distToTarget = dx * dx + dz * dz;

        if (distToTarget <= _targetRadius * _targetRadius)
        {
            if ((MonoBehaviour)_target != null) {
                _target.subPv(_damage, _typeDamage);

                if (_repousseFactor > 0) {
                    // Built only when the push factor is positive.
                    Unit.Force force = new Unit.Force(_lastForward, _bulletForceType, _repousseFactor, _bulletReduceForceFactor, _bulletForceMode, _weightDependent);
                    _target.AddForce(force);
                }

                // Moves back to the position before this step, so the impact spawns there when the
                // target was hit; with the target gone it appears where the bullet stopped.
                transform.position = oldpos;
            }
            Instantiate(GameManager.Instance.bulletImpact, transform.position, Quaternion.identity);
            GameManager.Instance.Bullets.Remove(this.gameObject);
            Destroy(this.gameObject);
        }
    }
}
