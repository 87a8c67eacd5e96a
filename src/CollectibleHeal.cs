using UnityEngine;

public class CollectibleHeal : Collectible
{
    [SerializeField]
    private float _healPv;
    public override void applyEffect(Unit owner)
    {
        base.applyEffect(owner);
        // Heals by passing the heal amount to subPv as a negative damage.
        owner.GetComponent<Unit>().subPv(-_healPv, Damage.Type.BRUT);
    }
}
