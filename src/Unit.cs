/*
 * Stance groups a unit's stance levels, icon and blocked flag. Unit tracks the health of one part,
 * shows it as text, and maps the health ratio to a damage level from 0 to 4 that names its status.
 * Other scripts treat level 4 as out of action.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Timeline;

public class Stance
{
    public int stanceID;
    public int curStanceLevel, maxStanceLevel;
    public Sprite stanceIcon;
    public bool isBlocked;
    
    public Stance(int id, int curLv, int maxLv, Sprite icon, bool blockedCommand)
    {
        stanceID = id;
        curStanceLevel = curLv;
        maxStanceLevel = maxLv;
        stanceIcon = icon;
        isBlocked = blockedCommand;
    }
}

public class Unit : MonoBehaviour
{
    [Header("Unit Atributes")]
    public string unitName;
    public Text unitNameText;
    public int damageLevel;
    public int element;
    public int curHealth;
    public int maxHealth;
    public Text healthText;
    [HideInInspector]
    public string curStatus;
    public string damageAnimationName;
    public bool isRevealed;
    public AttachmentUnit[] unitAttachs;

    [Header("Timeline Tracks")]
    public int damageTrackAssetID;
    [HideInInspector]
    public TrackAsset damageTrackAsset;
    public int repairTrackAssetID;
    [HideInInspector]
    public TrackAsset repairTrackAsset;

    string[] statusNames = new string[] { "Online", "Damaged", "Emergency", "In Danger", "Offline" };
    void Awake()
    {
        // Status starts as Online, and damageLevel isn't computed until the first
        // UpdateUnitHealth.
        curStatus = statusNames[0];
        if (healthText != null)
        {
            healthText.text = "Status: " + curHealth + "K / " + maxHealth + "K";
        }
        if (unitNameText != null)
        {
            unitNameText.text = unitName;
        }
    }

    public void UpdateUnitHealth(int amount)
    {
        // Positive amounts repair and negative amounts damage; the result is clamped to the range
        // 0 to maxHealth.
        curHealth += amount;
        if (curHealth >= maxHealth)
        {
            curHealth = maxHealth;
        }
        else if (curHealth <= 0)
        {
            curHealth = 0;
        }
        
        if (healthText != null)
        {
            healthText.text = "Status: " + curHealth + "K / " + maxHealth + "K";
        }
        UpdateUnitStatus();
    }
    /// <summary>
    /// Thresholds are fractions of maxHealth. With a max of 20, health of 15 or more is level 0
    /// Online, 10 or more is 1 Damaged, 5 or more is 2 Emergency, 1 to 4 is 3 In Danger, and 0 is 4
    /// Offline. From 12 with an amount of -8, the unit drops to 4 and becomes In Danger.
    /// </summary>
    void UpdateUnitStatus()
    {
        if (curHealth >= maxHealth * 0.75f)
        {
            damageLevel = 0;
        }
        else if (curHealth >= maxHealth * 0.50f)
        {
            damageLevel = 1;
        }
        else if (curHealth >= maxHealth * 0.25f)
        {
            damageLevel = 2;
        }
        else if (curHealth > 0)
        {
            damageLevel = 3;
        }
        else if (curHealth <= 0)
        {
            damageLevel = 4;
        }

        curStatus = statusNames[damageLevel];
    }
}
