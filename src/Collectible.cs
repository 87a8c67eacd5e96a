/*
 * A pickup that lives while its value is above zero. applyEffect zeroes it and the next Update
 * removes and destroys the pickup, while InstantDie does so at once. init must set the value to 1
 * first, or the default zero removes it on the first frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class Collectible : MonoBehaviour
{
    protected float _pv;

    public float Pv
    {
        get => _pv;
    }

    void Update()
    {
        if (_pv <= 0) {
            GameManager.Instance.Collectibles.Remove(this);
            Destroy(this.gameObject, 0);
        }
    }

    public void init()
    {
        _pv = 1f;
    }

    public virtual void applyEffect(Unit owner)
    {
        _pv = 0;
    }

    public void InstantDie()
    {
        GameManager.Instance.Collectibles.Remove(this);
        Destroy(this.gameObject, 0);
    }
}
