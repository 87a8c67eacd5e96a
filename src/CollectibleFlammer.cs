/*
 * On pickup, runs the base removal, spawns one flamer at the pickup's position, and parents a
 * title effect to whichever soldier is last in the GameManager list.
 */
using UnityEngine;

public class CollectibleFlammer : Collectible
{
    public override void applyEffect(Unit owner)
    {
        base.applyEffect(owner);
        GameManager.Instance.SpawnUnits(1, transform.position, GameManager.Instance.templateFlammer);
        var titre = Instantiate(GameManager.Instance.titleFlamer, transform.position, Quaternion.Euler(-90, 0, 0) * Quaternion.identity);
        titre.transform.parent = GameManager.Instance.Soldiers[GameManager.Instance.Soldiers.Count-1].transform;
    }
}
