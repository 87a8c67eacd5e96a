/*
 * Abstract base for enemy units. Each frame it turns toward its target, refreshes the target on a
 * timer, runs the subclass Action and dies once health reaches zero. Each physics step it queues a
 * force toward the target in the horizontal plane plus a gravity force, then applies the queued
 * forces. Die and InstantDie both spawn a death effect chosen by which subclass component is
 * present, remove the mob from the GameManager's Mobs list and destroy it. Only Die shows and adds
 * the score.
 */
using UnityEngine;
using System.Collections.Generic;

using MEC;

public abstract class Mob : Unit
{
    public enum MobType
    {
        GLING,
        QUEEN,
        TOAD
    }

    /// <summary>
    /// These are the points Die awards and ShowInGameScore displays; 10 unless set in the
    /// inspector.
    /// </summary>
    [SerializeField]
    private int _scoreValue = 10;

    public GameObject inGameScore;

    protected Mob()
        : base()
    {
    }

    private Vector3 _currentRot;
    private void UpdateRotation()
    {
        if( (MonoBehaviour)this._target != null )
        {
            Vector3 targetDir = (this._target.transform.position - this.transform.position);
            targetDir.y = 0;
            // The signed angle around the up axis gives the side to turn toward, so the turn below
            // takes the short way.
            float angle = Vector3.SignedAngle( this.transform.forward, targetDir, Vector3.up );

            // Each frame turns a fraction of the remaining angle, capped at all of it: a 90 degree
            // gap with rotation speed 5 and a 0.02 s frame turns 9 degrees.
            float rotY = this.transform.eulerAngles.y + angle * Mathf.Min( 1.0f, this._rotationSpeed * Time.deltaTime );
            this.transform.eulerAngles = new Vector3( 0, rotY, 0 );
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        Rigidbody rb = GetComponent<Rigidbody>();


        // MOVE

        if( (MonoBehaviour)this._target != null )
        {
            float rcDirX = this._target.transform.position.x - this.transform.position.x;
            float rcDirZ = this._target.transform.position.z - this.transform.position.z;

            // Distance is horizontal only, and the zero check avoids dividing by zero when the mob
            // stands exactly on its target.
            float rcDistSqr = rcDirX * rcDirX + rcDirZ * rcDirZ;

            if( rcDistSqr > 0.0f )
            {
                float rcDist = Mathf.Sqrt( rcDistSqr );
                // The direction is unit length, so the speed force's strength comes only from
                // _currentSpeed.
                this.AddForce (new Unit.Force (new Vector3 (rcDirX / rcDist, 0, rcDirZ / rcDist), Unit.ForceType.SPEED, this._currentSpeed, 0.0f, Unit.ForceMode.UNIQUE_SOLO));
            }
        }

        this.AddForce( new Unit.Force( new Vector3( 0, 1, 0 ), Unit.ForceType.GRAVITY, Mob.GRAVITY, 0.0f, Unit.ForceMode.UNIQUE_SOLO ) );


        //
        // APPLY FORCE
        //

        this.ApplyForces();
    }

    protected override void Update()
    {
        base.Update();

        UpdateRotation();

        SearchTarget();

        Action();

        // The death check runs after Action in the same frame.
        if( this.CurrentPv <= 0 )
        {
            Die();
        }
    }

    virtual protected void SearchTarget()
    {
        // The target is refreshed when the timer has gone negative or there is no target, and the
        // timer then restarts at DELAY_FIND_TARGET.
        if( this._timerFindTarget < 0 || this._target == null )
        {
            this._timerFindTarget = DELAY_FIND_TARGET;
            FindTarget();
        }
    }

    virtual protected void FindTarget()
    {
        // Default targeting picks the nearest soldier with no range limit, and subclasses may
        // override it.
        this._target = IALogic.FindNearest<Soldier> (this, GameManager.Instance.Soldiers);
    }

    protected void ShowInGameScore()
    {
        // Skipped in screenshot mode; otherwise a floating text such as +10 lasts half a second.
        if (!GameManager.Instance.SCREENSHOT_MODE) {
            GameObject score = Instantiate (inGameScore, transform.position, Quaternion.identity);
            score.GetComponent<TextMesh> ().text = "+" + _scoreValue;
            Destroy (score, 0.5f);
        }
    }


    override protected void Spawn()
    {
        
    }

    public override void InstantDie()
    {
        // The checks run in order, so only the first matching subclass gets its effect; a mob with
        // none of the three gets no effect but is still removed.
        if( GetComponent<Zergling>() )
        {
            Vector3 deathPosition = new Vector3( this.transform.position.x, 0.01f, this.transform.position.z );
            GameObject fx = GameObject.Instantiate (GameManager.Instance.zerglingDeath, deathPosition, Quaternion.identity);
            fx.GetComponent<AudioSource>().pitch = Random.Range(0.95f, 1.1f);
        }
        else if( GetComponent<Queen>() )
        {
            Vector3 deathPosition = new Vector3( this.transform.position.x, 0.01f, this.transform.position.z );
            GameObject fx = GameObject.Instantiate (GameManager.Instance.queenDeath, deathPosition, Quaternion.identity);
            fx.GetComponent<AudioSource>().pitch = Random.Range(0.95f, 1.1f);
        }
        else if( GetComponent<Toad>() )
        {
            Vector3 deathPosition = new Vector3( this.transform.position.x, 0.01f, this.transform.position.z );
            GameObject fx = GameObject.Instantiate (GameManager.Instance.toadDeath, deathPosition, Quaternion.identity);
            fx.GetComponent<AudioSource>().pitch = Random.Range(0.95f, 1.1f);
        }
        GameManager.Instance.Mobs.Remove (this);
        Destroy (this.gameObject, 0.0f);
    }

    override protected void Die()
    {
        if( GetComponent<Zergling>() )
        {
            Vector3 deathPosition = new Vector3( this.transform.position.x, 0.01f, this.transform.position.z );
            GameObject fx = GameObject.Instantiate (GameManager.Instance.zerglingDeath, deathPosition, Quaternion.identity);
            fx.GetComponent<AudioSource>().pitch = Random.Range(0.95f, 1.1f);
        }
        else if( GetComponent<Queen>() )
        {
            Vector3 deathPosition = new Vector3( this.transform.position.x, 0.01f, this.transform.position.z );
            GameObject fx = GameObject.Instantiate (GameManager.Instance.queenDeath, deathPosition, Quaternion.identity);
            fx.GetComponent<AudioSource>().pitch = Random.Range(0.95f, 1.1f);
        }
        else if( GetComponent<Toad>() )
        {
            Vector3 deathPosition = new Vector3( this.transform.position.x, 0.01f, this.transform.position.z );
            GameObject fx = GameObject.Instantiate (GameManager.Instance.toadDeath, deathPosition, Quaternion.identity);
            fx.GetComponent<AudioSource>().pitch = Random.Range(0.95f, 1.1f);
        }
        // Unlike InstantDie, a normal death shows and awards the score before removal.
        ShowInGameScore();
        GameManager.Instance.AddScore (_scoreValue);
        GameManager.Instance.Mobs.Remove (this);

        Destroy (this.gameObject, 0.0f);
    }
}
