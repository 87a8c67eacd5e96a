/*
 * Members a damageable unit exposes: hit points for the UI, radius, damage and force intake, and
 * aiming data.
 */
using UnityEngine;

public interface IDamageable 
{
    //UI display
    float CurrentPv { get; set; }
    float PvMax { get; }

    //damage management
    Transform transform { get; }
    float CapsuleRadius { get; }
    void subPv(float damage, Damage.Type typeDamage);
    void AddForce(Unit.Force f);

    //Aim management
    GameObject gameObject { get; }
    float LifeBarOffset { get; }
    bool Targetable { get; }
}
