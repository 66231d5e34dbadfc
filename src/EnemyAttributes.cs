using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using UnityEngine.Timeline;


/// <summary>
/// Holds one enemy's battle state: cutscenes, units, weapons, action and wait points, and the
/// morale level that picks the portrait and adds to critical chance.
/// </summary>
public class EnemyAttributes : MonoBehaviour
{
    public PlayableDirector moveCutscene;
    public PlayableDirector moveBackCutscene;
    public PlayableDirector victoryCutscene;
    public PlayableDirector defeatCutscene;
    public PlayableDirector damageCutscene;
    public TimelineAsset damageTimelineAsset;
    public PlayableDirector damageAllCutscene;
    public PlayableDirector knockbackCutscene;
    public PlayableDirector missHitCutscene;
    public PlayableDirector chargeCutscene;
    public PlayableDirector crowdCutscene;
    
    public GameObject[] mechaCinemachines;
    public Vector3[] cinemachinesPositions;
    
    public Unit[] enemyUnits;
    public Weapon[] enemyWeapons;
    public int boardPositionID;         //setup in the start each enemy prefab
    
    public int weakSpotID;
    public int element;
    public bool isCritical;
   
    public int curActionPoint;
    public int reloadActionPoint;
    public int maxWaitPoint;
    public float waitSpeed;
    
    public int curMoraleID;
    public int curMoralePoint;
    public int maxMoralePoint;
       
    /// <summary>
    /// Upper bound used by DamageLevelVerification.
    /// </summary>
    private int maxDamageLevel = 3;     //3 = lost unit

    
    /// <summary>
    /// Indexed by curMoraleID, which runs 0 to 4. MoraleSystemInit reads portraitObjs 0 to 4, so
    /// both arrays must keep five entries.
    /// </summary>
    public Morale[] enemyMorales = new Morale[5];
    public GameObject[] portraitObjs = new GameObject[5];
    public GameObject moraleChangeEffectObj;
    public RectTransform enemyPortraitRect;
    private bool isMoraleInit;
   
    
    /// <summary>
    /// Runs in Awake, so the morale ID and portrait are set before any Start method reads them.
    /// </summary>
    void Awake()
    {
        MoraleSystemInit();
    }
    
    void Start()
    {
        // Random.Range with ints excludes the max, so the weak spot lands on 0 to Length-1.
        if (weakSpotID == -1)
        {
            weakSpotID = Random.Range(0, enemyUnits.Length);
        }

        // cinemachinesPositions needs at least as many entries as mechaCinemachines.
        for (int i = 0; i < mechaCinemachines.Length; i++)
        {
            mechaCinemachines[i].transform.position = cinemachinesPositions[i];
        }

        DamageUnitsTrackAssetInit();
    }
    
    public void UpdateUnit(int unitID, int amount)      //from external (like enemy controller)
    {
        // Reads the level before the health update, so sprites are swapped only when the level
        // actually changes.
        int curDmglv = enemyUnits[unitID].damageLevel;
        enemyUnits[unitID].UpdateUnitHealth(amount);

        if (curDmglv != enemyUnits[unitID].damageLevel) //if damage levels changed
        {
            UpdateAttachsSprite(unitID, enemyUnits[unitID].damageLevel);
        }
    }

    /// <summary>
    /// Moves one step up on damage or one step down otherwise, clamped to 0..maxDamageLevel. Damage
    /// at 3 stays 3; a heal at 0 stays 0.
    /// </summary>
    int DamageLevelVerification(int dmgLv, bool isDamage)
    {
        if (isDamage)
        {
            dmgLv++;
            if (dmgLv > maxDamageLevel) { dmgLv = maxDamageLevel; }
            
            return dmgLv;
        }

        dmgLv--;

        if (dmgLv < 0) { dmgLv = 0; }
        return dmgLv;
    }
    
    void UpdateAttachsSprite(int unitID, int dmgLv)
    {
        // Only 4 is remapped. attachSprites needs entries 0 to 3.
        if (dmgLv == 4) {dmgLv = 3;}    //since there are not 4 damage sprites, this is a quick fix

        for (int i = 0; i < enemyUnits[unitID].unitAttachs.Length; i++)
        {
            enemyUnits[unitID].unitAttachs[i].attachRenderIdle.sprite = enemyUnits[unitID].unitAttachs[i].attachSprites[dmgLv];
            enemyUnits[unitID].unitAttachs[i].attachRenderCutscene.sprite = enemyUnits[unitID].unitAttachs[i].attachSprites[dmgLv];
        }
    }
    
    //MORALE SYSTEM
    void MoraleSystemInit()
    {
        //enemy morales
        enemyMorales[0] = new Morale(0, 0.07f, portraitObjs[0]);
        enemyMorales[1] = new Morale(1, 0.14f, portraitObjs[1]);
        enemyMorales[2] = new Morale(2, 0.21f, portraitObjs[2]);
        enemyMorales[3] = new Morale(3, 0.28f, portraitObjs[3]);
        enemyMorales[4] = new Morale(4, 0.35f, portraitObjs[4]);
        // If the starting points leave the ID at 0, no coroutine starts here. The first later
        // change then skips the transition animation instead.
        UpdateMorale(0);    //init first state
    }
    
    public void UpdateMorale(int amount)
    {
        int prevMoraleID = curMoraleID;

        curMoralePoint += amount;
        
        // Points are clamped to 0..maxMoralePoint. Bands are 0–4 → 0, 5–8 → 1, 9–12 → 2, 13–16 →
        // 3, and 17+ → 4, so 13 points gives ID 3. These thresholds ignore maxMoralePoint, so if
        // the max is 16 or less, ID 4 is never reached.
        if (curMoralePoint >= maxMoralePoint)
        {
            curMoralePoint = maxMoralePoint;
        }
        else if (curMoralePoint <= 0) { curMoralePoint = 0; }
        
        //check if there is a morale id change
        if (curMoralePoint > 16)
        {
            curMoraleID = 4;
        }
        else if (curMoralePoint > 12)
        {
            curMoraleID = 3;
        }
        else if (curMoralePoint > 8)
        {
            curMoraleID = 2;
        }
        else if (curMoralePoint > 4)
        {
            curMoraleID = 1;
        }
        else if (curMoralePoint >= 0)
        {
            curMoraleID = 0;
        }   
        
        if (prevMoraleID != curMoraleID)
        {
            StartCoroutine(ChangeMoralePortrait(prevMoraleID));
        }
    }
    
    /// <summary>
    /// The first call only marks the system as initialized; every later call plays the effect over
    /// the portrait. The portrait swap waits 0.3 s so it happens under the effect.
    /// </summary>
    IEnumerator ChangeMoralePortrait(int prevMoraleID)
    {
        moraleChangeEffectObj.GetComponent<RectTransform>().anchoredPosition = enemyPortraitRect.anchoredPosition;
           
        if (isMoraleInit)
        {
            moraleChangeEffectObj.GetComponent<Animator>().Play("Morale_transition");
        }
        else { isMoraleInit = true; }
        
        yield return new WaitForSeconds(0.3f);
              
        portraitObjs[prevMoraleID].SetActive(false);
        portraitObjs[curMoraleID].SetActive(true);
    }

    public void CriticalHitVerification(int curWeaponID)
    {
        // Each morale step adds 7 points. With criticalChance 25 at ID 0 the threshold is 32, so
        // 33 of the 101 rolls crit. At ID 4 the threshold is 60. This method only sets isCritical
        // to true and never clears it.
        int hitChance = Random.Range(0, 101); //0 to 100
        int critSuccessValue = enemyWeapons[curWeaponID].criticalChance + ((curMoraleID + 1) * 7);
        
        //while percentage based systems are much superior to other statistic methods, I need a way to put a bigger level of randomization and therefore excitement and some more challenging battles
        //this only will increase the critical percentage a bit then, but since when more battles this will count as a new try (hit miss evade miss evade miss), this will improve the final percentage more and more, asymptotically, when reach in the end of the battle
        //this way I guarantee a bit more randomization in the first hits (when we need challenge to the enemy), and try to max this effects in the end of the battle, when there could have a perfect win good ending

        //for the example - 25%, every morale increases 7% chance of critical
        //0 = 25% 1 = 32		2 = 39	3 = 46		4 = 53 //max not achievable even in the last turns //but 53% next to achieve is already very good for the player
        
        if (hitChance <= critSuccessValue)
        {
            isCritical = true;
        }
    }
    
    void DamageUnitsTrackAssetInit()
    {
        for (int i = 0; i < enemyUnits.Length; i++)
        {
            //because there is a shared track/mixer there is the need for the unity knowability to send the damage to the specific unit that received fire
            enemyUnits[i].damageTrackAsset = damageTimelineAsset.GetOutputTrack(enemyUnits[i].damageTrackAssetID);
            enemyUnits[i].damageTrackAsset.muted = true;
        }
    }
}
