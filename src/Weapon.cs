/*
 * Plain serializable data for one weapon: its attack numbers, ammo, unit prerequisites, animation
 * and cutscene.
 */
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Serializable so that weapons can be edited in the Inspector as fields of other components.
/// </summary>
[System.Serializable]
public class Weapon
{
    public int damage;
    public int apCost;
    public int elementProperty;
    public int knockbackPower;
    public float criticalMultiplier;
    public int criticalChance;
    public int minRange;
    public int maxRange;
    public int ammoSize;
    public int maxAmmoSize;
    public bool isSingle;
    public string atkAnimName;
    public Sprite atkNameSprite;
    public int[] unitPrerequisites;
    /// <summary>
    /// WormageddonActions uses isActive on weapon 1 as its charged flag: it sets the flag on charge
    /// and clears it after the attack.
    /// </summary>
    public bool isActive;
    public int moraleUpAmount;
    public PlayableDirector attackCutscene;

    /// <summary>
    /// Copies each argument into the matching field; requisite is stored as the same array
    /// reference.
    /// </summary>
    public Weapon(int dmg, int ap, int element, int knock, float critMult, int critChance, int minRng, int maxRng, int ammo, int maxAmmo, bool single, 
    string animName, Sprite nameSprite, int[] requisite, bool active, int moraleUp, PlayableDirector cutscene)
    {
        damage = dmg;
        apCost = ap;
        elementProperty = element;
        knockbackPower = knock;
        criticalMultiplier = critMult;
        criticalChance = critChance;
        minRange = minRng;
        maxRange = maxRng;
        ammoSize = ammo;
        maxAmmoSize = maxAmmo;
        isSingle = single;
        atkAnimName = animName;
        atkNameSprite = nameSprite;
        isActive = active;
        unitPrerequisites = requisite;
        moraleUpAmount = moraleUp;
        attackCutscene = cutscene;
    }    
}
