/*
 * Support soldier that targets the nearest hurt soldier within range. Each time its fire timer
 * runs out, it calls subPv on that soldier with its own damage and type, and shows a flash and a
 * heal effect. A target at full health counts as invalid, which lets the base class pick another.
 * _lastTarget is written after each Heal, so the next Heal can tell whether the target changed.
 */
using UnityEngine;

public class Medic : Soldier
{
    private GameObject  medFlashFX  ;
    private GameObject  medHealFx   ;
    private float _timerSound;
    public  GameObject  soundMedic  ;

    private IDamageable _lastTarget;

    override protected void OnEnable()
    {
        base.OnEnable();
        medFlashFX = Gun.Find ("MedFlash").gameObject;
        medFlashFX.SetActive (false);

        medHealFx = transform.Find ("MedHeal").gameObject;
        medHealFx.SetActive (false);
    }

    override protected bool isStillValidTarget()
    {
        // A null target is reported as valid, and only a target at full health is dropped.
        if( this.Target != null && this.Target.CurrentPv >= this.Target.PvMax )
        {
            return false;
        }

        return true;
    }

    override protected void FindTarget()
    {
        _target = IALogic.FindNearestHurt<Soldier>(this, GameManager.Instance.Soldiers, _currentRange);
    }

    override protected void Action()
    {
        if( this._timerTir <= 0.0f && this.Target != null )
        {
            // The timer restarts before Heal runs, so the cadence holds even while the same target
            // keeps being treated.
            this._timerTir = this._currentCadenceTir;
            Heal();
            _lastTarget = Target;
            this.TorsoAnimator.Play( "GunTart_torso_fire", -1, 0.0f );
        }
    }

    protected void Heal()
    {
        this._timerSound -= Time.deltaTime;
        if( this._timerSound <= 0.0f )
        {
            this._timerSound = 0.25f;
        }

        medFlashFX.SetActive (true);

        // Switching target turns the heal effect off, so the check below moves it onto the new
        // target; otherwise it stays where it was first placed.
        if (Target != _lastTarget) {
            medHealFx.SetActive (false);
        }

        if (!medHealFx.activeSelf) {
            medHealFx.transform.position = Target.transform.position;
            medHealFx.SetActive (true);
        }

        Target.subPv(CurrentDamage, CurrentTypeDamage);
    }

    override protected void Spawn()
    {
        Vector3 spawnPosition = new Vector3( this.transform.position.x, 0.01f, this.transform.position.z );
        _spawnFx = GameObject.Instantiate(GameManager.Instance.medSpawn, spawnPosition, Quaternion.identity);
    }
}
