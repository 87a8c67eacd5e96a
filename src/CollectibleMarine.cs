/*
 * On pickup, runs the base removal, spawns one marine at the pickup's position, and parents the
 * gunner title to whichever soldier is last in the GameManager list.
 */
using UnityEngine;

public class CollectibleMarine : Collectible
{
    public override void applyEffect(Unit owner)
    {
        base.applyEffect(owner);
        GameManager.Instance.SpawnUnits(1, transform.position, GameManager.Instance.templateMarines);
        var titre = Instantiate(GameManager.Instance.titleGunner, transform.position, Quaternion.Euler(-90, 0, 0) * Quaternion.identity);
        titre.transform.parent = GameManager.Instance.Soldiers[GameManager.Instance.Soldiers.Count-1].transform;
    }
}
