/*
 * Ranged soldier that fires at its target once its fire timer and animation tempo have run out.
 * Before firing it casts a level ray toward the target, and it holds fire only if a wall layer
 * blocks the ray. OnEnable has to run first, because it caches the muzzle flash child that Shoot
 * uses as the bullet origin. Shoot creates the bullet, registers it in the GameManager's bullet
 * list and plays a short pitched sound. Spawn places the arrival effect and decides whether its
 * sound plays.
 */
using UnityEngine;


public class Marine : Soldier
{
    private GameObject  muzzleFlashFX ;
    public  GameObject  soundBullet   ;

    private float fireAnimationLength = 1.0f;


    override protected void OnEnable()
    {
        base.OnEnable();
        if( Torso )
        {
            // The animation length is read only when a torso exists, and the FireRate animator
            // parameter is set to the current fire cadence.
            this.fireAnimationLength = Helper.GetAnimationLength( "Guntart_torso_fire", TorsoAnimator );
            this.TorsoAnimator.SetFloat( "FireRate", _currentCadenceTir );
        }

        // The flash is hidden here and only Shoot shows it, so it stays off until the first shot.
        this.muzzleFlashFX = Gun.Find( "MuzzleFlash" ).gameObject;
        this.muzzleFlashFX.SetActive( false );
    }

    override protected void Action()
    {
        if( this._timerTir <= 0.0f && (MonoBehaviour)this.Target != null && _tempoAnim <= 0.0f )
        {
            // The ray only reports layers 12, 8 and 9, and anything else is passed through. Layer
            // 12 is the one handled as a wall below.
            int includeMask = 0;
            includeMask |= (1 << 12);
            includeMask |= (1 << 8);
            includeMask |= (1 << 9);
            Vector3 targetPos = Target.transform.position;
            Vector3 marinePos = this.transform.position;
            // Both points are lifted to the same height so the ray runs level and height
            // differences don't tilt it.
            targetPos.y = 2.0f;
            marinePos.y = 2.0f;
            Vector3 dir = targetPos - marinePos;
            float targetRadius = Target.CapsuleRadius;
            float marineRadius = this.GetComponent<CapsuleCollider>().radius;
            // Range is measured edge to edge: with range 10 and radii 0.5 and 0.4 the ray is 10.9
            // long.
            float range = this._currentRange + targetRadius + marineRadius;

            RaycastHit rayHit;
            bool bHit = Physics.Raycast( marinePos, dir, out rayHit, range, includeMask );

            if( bHit )
            {
                if( rayHit.transform.gameObject.layer == 12 ) // Touch wall
                {
                    // A wall in the way drops the target and waits the retry delay before another
                    // attempt.
                    this._timerTir = DELAY_RETRY_RAYCAST;
                    this._target = null;
                }
                else // Touch anything else
                {
                    Shoot();
                    this.TorsoAnimator.Play( "GunTart_torso_fire", -1, 0.0f );
                    this._timerTir = this._currentCadenceTir;
                }
            }
            else // Hit nothing
            {
                // A ray that hits nothing within range still fires, so a shot does not need the
                // ray to reach the target.
                Shoot();
                this.TorsoAnimator.Play( "GunTart_torso_fire", -1, 0.0f );
                this._timerTir = this._currentCadenceTir;
            }
        }
    }

    protected void Shoot()
    {
        this.muzzleFlashFX.SetActive( true );
        this.muzzleFlashFX.GetComponent<ParticleSystem>().Play();

        // The bullet starts at the muzzle flash and receives its shooter through init, and listing
        // it in Bullets lets the GameManager track it.
        GameObject bullet = GameObject.Instantiate(GameManager.Instance.templateBulletMarine, this.muzzleFlashFX.transform.position, Quaternion.identity);
        bullet.GetComponent<Bullet>().init( this.gameObject );
        GameManager.Instance.Bullets.Add(bullet);

        GameObject sound = GameObject.Instantiate (GameManager.Instance.soundBullet, this.transform.position, Quaternion.identity);
        sound.GetComponent<AudioSource> ().pitch = Random.Range (0.9f, 1.3f);
        Destroy(sound, 1);
    }

    override protected void Spawn()
    {
        Vector3 spawnPosition = new Vector3( this.transform.position.x, 0.01f, this.transform.position.z );
        _spawnFx = GameObject.Instantiate(GameManager.Instance.marinesSpawn, spawnPosition, Quaternion.identity);
        // The arrival sound plays for every marine once a wave has spawned; before that, only when
        // the soldier count is exactly 2.
        if( GameManager.Instance._nbWaveSpawed > 0 )
        {
            _spawnFx.GetComponent<AudioSource>().Play();
        }
        else
        {
            if( GameManager.Instance.Soldiers.Count == 2 )
            {
                _spawnFx.GetComponent<AudioSource>().Play();
            }
        }
    }
}
