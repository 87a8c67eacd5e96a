/*
 * Melee mob that bites its target when within reach and, on death, shifts the camera focus away
 * from the barycenter.
 */
using UnityEngine;

public class Zergling : Mob
{
    #region implemented abstract members of Unit
    protected override void Action()
    {
        // The MonoBehaviour cast uses Unity's null check, so a destroyed target counts as missing.
        if (_timerTir <= 0 && (MonoBehaviour)Target != null)
        {
            Vector3 dir = Target.transform.position - this.transform.position;
            dir.y = 0;
            float sqrMag = dir.sqrMagnitude;
            float targetRadius = Target.CapsuleRadius;
            float thisRadius = GetComponent<CapsuleCollider>().radius;
            // Reach is range plus both radii, compared squared on the flat plane; e.g. range 1
            // with radii 0.5 and 0.4 gives 1.9, so squared distances up to 3.61 bite.
            float distBite = _currentRange + targetRadius + thisRadius;

            if (sqrMag <= distBite * distBite)
            {
                // The cooldown restarts only on a bite, so an out-of-range Zergling checks again
                // every frame.
                _timerTir = _currentCadenceTir;
                if ((MonoBehaviour)Target != null)
                {
                    this.Beat();
                }
            }
        }
    }
    #endregion


    protected void Beat()
    {
        if (GetComponentInChildren<Animator>())
        {
            GetComponentInChildren<Animator>().Play("Gling_attack");
        }

        Target.subPv(this.CurrentDamage, this.CurrentTypeDamage);

        GameObject audioInstanceSfx = Instantiate(GameManager.Instance.soundBite, transform.position, Quaternion.identity);
        audioInstanceSfx.GetComponent<AudioSource>().pitch = Random.Range(0.9f, 1.3f);
        Destroy(audioInstanceSfx, 1);

    }

    protected override void Die()
    {
        base.Die();

        float rnd = Random.Range(0f, 100f);

        Vector3 dir = transform.position - GameManager.Instance.Barycenter.transform.position;
        Camera.main.GetComponent<CameraController>().AddFocus(dir, 0.3f);
    }
}
