/*
 * Names the damage categories that each subPv call passes along with an amount.
 */
using UnityEngine;

public class Damage
{
    public enum Type { LIGHT, NORMAL, HEAVY, BRUT }
}
