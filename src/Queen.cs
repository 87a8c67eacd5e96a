/*
 * Enemy that strikes its target whenever the fire timer is ready and the target is within range,
 * measured edge to edge. Each strike plays an attack animation, deals damage and plays a pitched
 * sound, and the queen's death also moves the camera focus.
 */
using UnityEngine;

public class Queen : Mob
{
    public Queen() : base()
    {
    }

    override protected void Action()
    {
        if( this._timerTir <= 0.0f && (MonoBehaviour)this.Target != null )
        {
            Vector3 rcDir = this.Target.transform.position - this.transform.position;
            rcDir.y = 0;

            // Squared distances are compared to skip a square root: range 1 with radii 0.5 and 0.5
            // gives 2, which is checked against 4.
            float rcDistSqr = rcDir.sqrMagnitude;

            float targetRadius = this.Target.CapsuleRadius;
            float queenRadius = this.GetComponent<CapsuleCollider>().radius;
            float range = this._currentRange + targetRadius + queenRadius;

            if( rcDistSqr <= range * range )
            {
                // The timer only restarts on an attack, so a queen out of range checks again the
                // next frame.
                this._timerTir = this._currentCadenceTir;
                if( this.Target != null )
                {
                    Beat();
                }
            }
        }
    }

    protected void Beat()
    {
        // The attack animation is played only if a child animator exists, while the damage and
        // sound below happen either way.
        if (this.GetComponentInChildren<Animator>())
        {
            this.GetComponentInChildren<Animator>().Play("Gling_attack");
        }
        this.Target.subPv( this.CurrentDamage, this.CurrentTypeDamage );
        GameObject sound = GameObject.Instantiate (GameManager.Instance.soundBite, this.transform.position, Quaternion.identity);
        sound.GetComponent<AudioSource> ().pitch = Random.Range (0.9f, 1.3f);
        Destroy(sound, 1);
    }

    override protected void Die()
    {
        base.Die();
        // The focus offset is the queen's position relative to the barycenter object.
        Vector3 camFocus = transform.position - GameManager.Instance.Barycenter.transform.position;
        Camera.main.GetComponent<CameraController>().AddFocus(camFocus, 0.7f);
    }
}
