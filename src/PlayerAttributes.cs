/*
 * Holds one player's combat state (action, armor, morale and stance points, unit damage, item
 * counts and critical rolls) and mirrors each change onto UI text, animators and portrait objects.
 * Awake builds the morale and stance tables and fills the labels and camera positions. Start runs
 * later: it reads the stance table, then fetches and mutes timeline tracks for units, Duque repair
 * and impacts. The public Update methods add a signed amount, clamp the result to a range and
 * refresh the display. Morale and stance changes swap visuals through coroutines after a short
 * wait, and those coroutines read the shared curMoraleID and curStanceID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.Timeline;

public class PlayerAttributes : MonoBehaviour
{
    // ------ SCRIPTS E COMPONENTES EXTERNOS ------ //
    #region EXTERNALS
    public PlayerController playerControl;

    public PlayableDirector moveCutscene;
    public PlayableDirector moveBackCutscene;
    public PlayableDirector guardCutscene;
    public PlayableDirector fbmbRechargeCutscene;
    public PlayableDirector victoryCutscene;
    public PlayableDirector defeatCutscene;
    public PlayableDirector defendCutscene;
    public PlayableDirector damageCutscene;
    /// <summary>
    /// Start looks up each unit's damage track and the two impact track pairs in this timeline by
    /// index, and mutes them.
    /// </summary>
    public TimelineAsset damageTimelineAsset;
    /// <summary>
    /// Start fetches each unit's repair track from this timeline by repairTrackAssetID and mutes
    /// it.
    /// </summary>
    public TimelineAsset repairTimelineAsset;
    public PlayableDirector knockbackCutscene;

    public ItemDatabase itemDB;

    public GameObject[] mechaCinemachines;
    /// <summary>
    /// Awake pairs these with mechaCinemachines by index, so this array needs at least as many
    /// entries.
    /// </summary>
    public Vector3[] cinemachinesPositions;
    #endregion

    // ------ ATRIBUTOS DO JOGADOR --------- //
    #region ATTRIBUTES
    // Nome e ID do Jogador
    public string charName;
    public Text charNameText;
    public int boardPositionID;

    public Unit[] charUnits;
    public Weapon[] charWeapons;
    public int element;
    public int weakSpotID = 1;
    /// <summary>
    /// Only CriticalHitVerification sets this, and only to true; nothing in this class sets it back
    /// to false.
    /// </summary>
    public bool isCritical;

    public int duqueUsage;
    /// <summary>
    /// Start fills these from output tracks 14 to 19 of the matching Duque timeline; the array
    /// length of six sets how many tracks are fetched.
    /// </summary>
    [HideInInspector] public TrackAsset[] duqueSingleRepairTrackAssets = new TrackAsset[6];
    [HideInInspector] public TrackAsset[] duqueAllRepairTrackAssets = new TrackAsset[6];

    /// <summary>
    /// Start fills these from damage timeline tracks 12-13 (impact01) and 14-15 (impact02).
    /// </summary>
    [HideInInspector] public TrackAsset[] impact01DamageTrackAssets = new TrackAsset[2];
    [HideInInspector] public TrackAsset[] impact02DamageTrackAssets = new TrackAsset[2];

    public TimelineAsset duqueSingleRepairTimelineAsset;
    public TimelineAsset duqueAllRepairTimelineAsset;

    //----- Panel Status UI - Moral ------//
    public Morale[] charMorales = new Morale[5];
    /// <summary>
    /// One portrait per morale level, matched by index to charMorales and curMoraleID;
    /// ChangeMoralePortrait hides the previous entry and shows the current one.
    /// </summary>
    public GameObject[] portraitObjs = new GameObject[5];

    public int maxWaitPoint;
    public int waitSpeed;

    //----- Panel Mecha UI - Action Points ------//
    public int curActionPoint;
    public int reloadActionPoint; //qntd de ActionPoints que o jogadar recupera ao usar a Action Reload, tem como base o valor de "GameController.tempReloadActionPoints"
    public int maxActionPoint;
    /// <summary>
    /// One animator per action point square; UpdateActionPoints indexes it from 0 up to
    /// maxActionPoint - 1, so it needs maxActionPoint entries.
    /// </summary>
    public Animator[] apSquaresAC;

    //----- Panel Mecha UI - Armor Points ------//
    public int curArmorPoint;
    public Text curArmorText;
    public int maxArmorPoint;
    public Text maxArmorText;

    //----- Panel Status UI - Moral ------//
    public int curMoraleID;
    public int curMoralePoint; //ao iniciar a luta, o valor de pontos para mudar de "curMoralePoint" tem que ser maior que zero (0)
    public int maxMoralePoint; //o valor de "maxMoralePoint" tem que seguir a lógica [mínimoPontosParaSerial + (mídiaPontosParaCadaMoral * 3)]
    public GameObject moraleChangeEffectObj;
    public RectTransform playerPortraitRect;

    //----- Panel Status UI - Stance ------//
    public Stance[] charStances = new Stance[3];
    /// <summary>
    /// Indexes charStances, which Awake rebuilds with three entries.
    /// </summary>
    public int curStanceID = 0;
    public Text curStanceBonusText;
    public Image stanceImage;
    public Sprite[] stanceIcons = new Sprite[3];
    public Sprite[] defendNameImageTexts;
    public string[] defendDescriptions;

    //----- Inventário ------//
    public List<int> charItemsID = new List<int>();
    /// <summary>
    /// UpdateItemQTD indexes this list with its itemID, so an item ID here is a list position.
    /// </summary>
    public List<int> charItemsQtd = new List<int>();
    public List<Item> charItems = new List<Item>();

    //Animators
    [SerializeField] Animator stanceTransitionAC;
    [SerializeField] Animator stanceArrowAC;
    #endregion

    //========================================================================//
                                 #region PLAYER FUNCTIONS
    private void Awake()
    {
        // The int is copied once in Awake, so later changes to the GameController value are not
        // picked up.
        reloadActionPoint = GameController.tempReloadActionPoints;

        // Both tables must exist before Start, which reads charStances to draw the bonus text.
        MoraleSystemInit();
        StanceSystemInit();
        
        charNameText.text = charName;
        curArmorText.text = curArmorPoint.ToString() + "K";
        maxArmorText.text = maxArmorPoint.ToString() + "K";

        //Cinemachine posicionamento para as batalhas variáveis
        for (int i = 0; i < mechaCinemachines.Length; i++)
        {
            mechaCinemachines[i].transform.position = cinemachinesPositions[i];
        }
    }

    void Start()
    {
        // Start runs after every Awake, so StanceSystemInit has already rebuilt charStances.
        curStanceBonusText.text = "+" + charStances[curStanceID].curStanceLevel.ToString();
        UnitsTrackAssetInit();
        DuqueTrackAssetInit();
        ImpactTrackAssetInit();
    }

    //==================== COMPONENTS ======================\\
    public void UpdateUnit(int unitID, int amount)
    {
        // The damage level is captured before the health change, so attach sprites are swapped
        // only when the level actually changes.
        var lastStatus = charUnits[unitID].damageLevel;

        charUnits[unitID].UpdateUnitHealth(amount);

        if (lastStatus != charUnits[unitID].damageLevel)
        {
            UpdateAttachsSprite(unitID, charUnits[unitID].damageLevel);
        }
    }

    private void UpdateAttachsSprite(int unitID, int dmgLv)
    {
        if (dmgLv == 4)
        {
            // Level 4 reuses the level 3 sprite, so attachSprites needs only indexes 0 to 3.
            dmgLv = 3;
        }

        for (int i = 0; i < charUnits[unitID].unitAttachs.Length; i++)
        {
            charUnits[unitID].unitAttachs[i].attachRenderIdle.sprite = charUnits[unitID].unitAttachs[i].attachSprites[dmgLv];
            charUnits[unitID].unitAttachs[i].attachRenderCutscene.sprite = charUnits[unitID].unitAttachs[i].attachSprites[dmgLv];
        }
    }

    //==================== FIELD ======================\\
    //Action Point
    public void UpdateActionPoints(int amount)
    {
        // Squares are animated before the count changes. A loss walks down from the highest filled
        // index and a gain walks up from the first empty one, with guards that skip any index
        // outside 0..maxActionPoint-1. Example: cur 3, amount -2 triggers 'used' on indexes 2 and
        // 1; cur 1, max 4, amount 5 triggers 'idle' on 1, 2 and 3 and skips the rest.
        for (int i = 0; i < Mathf.Abs(amount); i++)
        {
            if (amount < 0)
            {
                if (curActionPoint > 0 && (curActionPoint - 1 - i) >= 0)
                {
                    apSquaresAC[curActionPoint - 1 - i].SetTrigger("used");
                }
            }
            else
            {
                if (curActionPoint < maxActionPoint && (curActionPoint + i) < maxActionPoint)
                {
                    apSquaresAC[curActionPoint + i].SetTrigger("idle");
                }
            }
        }

        // The total is clamped after the animations, so in the example above 1 + 5 = 6 becomes 4.
        curActionPoint += amount;

        if (curActionPoint >= maxActionPoint)
        {
            curActionPoint = maxActionPoint;
        }
        else if (curActionPoint <= 0)
        {
            curActionPoint = 0;
        }
    }

    public void ChangeToActiveActionPoints(int apCost)
    {
        // Marks the top apCost filled squares as active; for example, cur 4 and cost 2 marks
        // indexes 3 and 2. A cost above curActionPoint marks nothing.
        if (apCost <= curActionPoint)
        {
            for (int i = 0; i < apCost; i++)
            {
                apSquaresAC[curActionPoint - 1 - i].SetBool("isActive", true);
            }
        }
    }

    /// <summary>
    /// Clears isActive on every filled square, undoing ChangeToActiveActionPoints.
    /// </summary>
    public void ResetToIdleActionPoints()
    {
        for (int i = 0; i < curActionPoint; i++)
        {
            apSquaresAC[i].SetBool("isActive", false);
        }
    }

    /// <summary>
    /// Retriggers 'idle' only on squares 0 to curActionPoint - 1; empty squares keep their state.
    /// </summary>
    public void UpdateToIdleActionPoints()
    {
        for (int i = 0; i < curActionPoint; i++)
        {
            apSquaresAC[i].SetTrigger("idle");
        }
    }


    //Armor Point
    public void UpdateArmorPoints(int amount)
    {
        // Clamped to 0..maxArmorPoint and shown with a K suffix; for example, 80 + 50 with max 100
        // displays 100K.
        curArmorPoint += amount;

        if (curArmorPoint >= maxArmorPoint)
        {
            curArmorPoint = maxArmorPoint;
        }
        else if (curArmorPoint <= 0)
        {
            curArmorPoint = 0;
        }

        curArmorText.text = curArmorPoint.ToString() + "K";
    }

    /// <summary>
    /// Changes only the maximum and its label; curArmorPoint is not clamped here and is next
    /// limited by UpdateArmorPoints.
    /// </summary>
    public void UpdateMaxArmorPoints(int amount)
    {
        maxArmorPoint += amount;
        maxArmorText.text = maxArmorPoint.ToString() + "K";
    }


    ////////////////////// Moral //////////////////////
    private void MoraleSystemInit()
    {
        // Entry i pairs with portraitObjs[i] and with curMoraleID i.
        charMorales[0] = new Morale(0, 0.070f, portraitObjs[0]);
        charMorales[1] = new Morale(1, 0.140f, portraitObjs[1]);
        charMorales[2] = new Morale(2, 0.21f, portraitObjs[2]);
        charMorales[3] = new Morale(3, 0.280f, portraitObjs[3]);
        charMorales[4] = new Morale(4, 0.350f, portraitObjs[4]);

        // A zero update clamps the starting curMoralePoint and sets curMoraleID from it; the
        // portrait coroutine starts only if that ID differs from the serialized one.
        UpdateMorale(0);
    }

    //Quando utilizamos o negativo, automaticamente reduzmos a barra enquanto o positivo aumenta.
    public void UpdateMorale(int amount)
    {
        // Kept so the portrait swap knows which object to hide.
        int lastMoraleID = curMoraleID;

        curMoralePoint += amount;

        if (curMoralePoint >= maxMoralePoint)
        {
            curMoralePoint = maxMoralePoint;
        }
        else if (curMoralePoint <= 0)
        {
            curMoralePoint = 0;
        }

        // Points map to five levels in bands of four: 0-4 is 0, 5-8 is 1, 9-12 is 2, 13-16 is 3
        // and above 16 is 4. For example, 10 gives ID 2 and 16 gives ID 3. After the clamp the
        // last branch always matches, so every value gets an ID.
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

        if (lastMoraleID != curMoraleID)
        {
            StartCoroutine(ChangeMoralePortrait(lastMoraleID));
        }
    }

    private bool isMoraleInit;
    /// <summary>
    /// Moves the effect onto the portrait, waits 0.3 s, then swaps the portrait objects.
    /// curMoraleID is read after the wait, so the portrait shown follows the latest value.
    /// </summary>
    private IEnumerator ChangeMoralePortrait(int prevMoraleID)
    {
        //Iniciando Fx de mudança de Personagem
        moraleChangeEffectObj.GetComponent<RectTransform>().anchoredPosition = playerPortraitRect.anchoredPosition;

        // The first run of this coroutine sets the flag without playing the transition; every
        // later run plays it.
        if (isMoraleInit)
        {
            moraleChangeEffectObj.GetComponent<Animator>().Play("Morale_transition");
        }
        else
        {
            isMoraleInit = true;
        }

        yield return new WaitForSeconds(0.3f);

        //Substituindo o Personagem na faixa do Metalichin
        portraitObjs[prevMoraleID].SetActive(false);
        portraitObjs[curMoraleID].SetActive(true);
    }

    ////////////////////// Stance //////////////////////
    private void StanceSystemInit()
    {
        // Builds the three stances, each with its icon from stanceIcons; the charStances index
        // equals curStanceID.
        charStances[0] = new Stance(0, 0, 0, stanceIcons[0], false);
        charStances[1] = new Stance(1, 0, 7, stanceIcons[1], false);
        charStances[2] = new Stance(2, 0, 7, stanceIcons[2], false);
    }

    public void CallChangeStance(int stanceID)
    {
        // The ID changes at once, so UpdateStancePoints acts on the new stance even while the icon
        // swap is still waiting.
        curStanceID = stanceID;

        StartCoroutine(ChangeStance());
    }

    private IEnumerator ChangeStance()
    {
        //Iniciando Fx de mudança de Stance
        stanceTransitionAC.Play("Stance_transition");
        // The stance being entered is flagged as blocked when the transition starts; this class
        // never clears the flag.
        charStances[curStanceID].isBlocked = true;

        // The icon and bonus text update only after this 0.5 s wait.
        yield return new WaitForSeconds(0.5f);

        //Substituindo o ícone e o bônus da Stance
        stanceImage.sprite = charStances[curStanceID].stanceIcon;
        curStanceBonusText.text = "+" + charStances[curStanceID].curStanceLevel.ToString();
    }

    public void UpdateStancePoints()
    {
        stanceArrowAC.Play("Stance_level_arrow");
        // Each call raises the current stance by one level, capped at maxStanceLevel; at 7 with a
        // max of 7, another call still shows +7.
        charStances[curStanceID].curStanceLevel++;

        if (charStances[curStanceID].curStanceLevel >= charStances[curStanceID].maxStanceLevel)
        {
            charStances[curStanceID].curStanceLevel = charStances[curStanceID].maxStanceLevel;
        }

        curStanceBonusText.text = "+" + charStances[curStanceID].curStanceLevel.ToString();
    }

    ////////////////////// Items //////////////////////
    public void UpdateItemQTD(int itemID, int amount)
    {
        // The count is clamped to 0..99; for example, 95 + 10 stores 99 and 2 - 5 stores 0.
        charItemsQtd[itemID] += amount;

        if (charItemsQtd[itemID] > 99)
        {
            charItemsQtd[itemID] = 99;
        }
        else if (charItemsQtd[itemID] < 0)
        {
            charItemsQtd[itemID] = 0;
        }
    }

    ////////////////////// Criticals //////////////////////
    public void CriticalHitVerification(int curWeaponID)
    {
        // The int overload of Range excludes its upper bound, so the roll is 0 to 100. The chance
        // is the weapon's value plus 7 per morale level, counted from 1. For example, weapon 10 at
        // morale ID 2 gives 10 + 21 = 31, which hits on 32 of 101 rolls.
        int randomValue = UnityEngine.Random.Range(0,101);
        int criticalChance = charWeapons[curWeaponID].criticalChance + ((curMoraleID + 1) * 7);

        if (randomValue <= criticalChance)
        {
            isCritical = true;
        }
    }

    #region CUTSCENE INITS
    /// <summary>
    /// Looks up each unit's damage and repair tracks by its stored IDs and mutes them, so the
    /// shared timelines play silently for a unit until its track is unmuted.
    /// </summary>
    private void UnitsTrackAssetInit()
    {
        for (int i = 0; i < charUnits.Length; i++)
        {
            charUnits[i].damageTrackAsset = damageTimelineAsset.GetOutputTrack(charUnits[i].damageTrackAssetID);
            charUnits[i].damageTrackAsset.muted = true;

            charUnits[i].repairTrackAsset = repairTimelineAsset.GetOutputTrack(charUnits[i].repairTrackAssetID);
            charUnits[i].repairTrackAsset.muted = true;
        }
    }

    private void DuqueTrackAssetInit()
    {
        for (int i = 0; i < duqueSingleRepairTrackAssets.Length; i++)
        {
            // Track indexes 14 to 19 are fixed and are taken from both Duque timelines.
            duqueSingleRepairTrackAssets[i] = duqueSingleRepairTimelineAsset.GetOutputTrack(14 + i);
            duqueSingleRepairTrackAssets[i].muted = true;

            duqueAllRepairTrackAssets[i] = duqueAllRepairTimelineAsset.GetOutputTrack(14 + i);
            duqueAllRepairTrackAssets[i].muted = true;
        }
    }

    private void ImpactTrackAssetInit()
    {
        for (int i = 0; i < impact01DamageTrackAssets.Length; i++)
        {
            // Damage timeline tracks 12-13 and 14-15 are fetched and muted, two per impact array.
            impact01DamageTrackAssets[i] = damageTimelineAsset.GetOutputTrack(12 + i);
            impact01DamageTrackAssets[i].muted = true;

            impact02DamageTrackAssets[i] = damageTimelineAsset.GetOutputTrack(14 + i);
            impact02DamageTrackAssets[i].muted = true;
        }
    }
    #endregion
    #endregion
}
