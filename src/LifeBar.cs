/*
 * Draws a health bar above its parent's IDamageable by scaling a bar sprite to the current/max
 * health ratio. OnEnable places it at the parent's LifeBarOffset and starts it hidden; show
 * reveals it for 1.5 s and hide changes how long it stays visible. Soldiers get a taller bar
 * coloured by health band.
 */
using UnityEngine;

public class LifeBar : MonoBehaviour {
	
	public GameObject _bar;
    public GameObject _bg;

    /// <summary>
    /// Seconds left before Update hides the bar again.
    /// </summary>
    float _timerHide;

    public LifeBar() {

    }

    public void OnEnable() {
        // The parent must have an IDamageable for this offset to be read.
        transform.localPosition = new Vector3(0, transform.parent.GetComponent<IDamageable>().LifeBarOffset, 0);
        transform.localScale = new Vector3(2, 2, 2);
        _timerHide = 0;
        _bar.GetComponent<Renderer>().enabled = false;
        _bg.GetComponent<Renderer>().enabled = false;

        _bg.GetComponent<SpriteRenderer>().color = new Color(.1f, .1f, .1f);
        _bar.GetComponent<SpriteRenderer>().color = new Color(1, 0, 0);

        if( transform.parent.GetComponent<Soldier>() ) {
            transform.localScale = new Vector3( 2, 3, 2 );
        }
    }

    // Update is called once per frame
    void Update () {
        if( transform.parent == null ) {
            return;
        }

        var obj = transform.parent.GetComponent<IDamageable>();
        
        float currentPv = obj.CurrentPv;
        float pvMax = obj.PvMax;

        float pv = 0;
        // A zero maximum leaves the ratio at 0, showing an empty bar.
        if( pvMax > 0 ) {
            pv = currentPv / pvMax;
        }

        _bar.transform.localScale = new Vector3( pv, .2f, 1 );
        // Shifts the bar left as it shrinks, so it empties toward one end. Example: ratio 0.5
        // gives an x offset of -0.125.
        _bar.transform.localPosition = new Vector3( -(1f-pv) * 0.25f, 0, 0 );

        // Zeroes only the yaw, so the bar keeps the same heading while the parent turns.
        transform.eulerAngles = new Vector3( transform.eulerAngles.x, 0, transform.eulerAngles.z );

        _timerHide -= Time.deltaTime;
        if( _timerHide <= 0 ) {
            _bar.GetComponent<Renderer>().enabled = false;
            _bg.GetComponent<Renderer>().enabled = false;
        }

        // Soldier bars run green above 75%, yellow above 50%, orange above 25%, then red.
        if( transform.parent.GetComponent<Soldier>() ) {
            if( pv > .75f ) {
                _bar.GetComponent<SpriteRenderer>().color = new Color( 0, 1, 0 );
            }
            else if( pv > .5f ) {
                _bar.GetComponent<SpriteRenderer>().color = new Color( 1, 1, 0 );
            }
            else if( pv > .25f ) {
                _bar.GetComponent<SpriteRenderer>().color = new Color( 1, .5f, 0 );
            }
            else {
                _bar.GetComponent<SpriteRenderer>().color = new Color( 1, 0, 0 );
            }
        }

        if (GameManager.Instance.SCREENSHOT_MODE) {
            _bar.GetComponent<Renderer>().enabled = false;
            _bg.GetComponent<Renderer>().enabled = false;
        }
    }

    public void show() {
        _bar.GetComponent<Renderer>().enabled = true;
        _bg.GetComponent<Renderer>().enabled = true;
        _timerHide = 1.5f;
    }

    /// <summary>
    /// A delay of 0 hides the bar on the next Update.
    /// </summary>
    public void hide(float delay) {
        _timerHide = delay;
    }
}
