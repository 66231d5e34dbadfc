/*
 * Drives one enemy's battle turn cycle. A wait countdown is shown in a balloon, followed by a
 * command phase in which actions are chosen, played as cutscenes and applied to the board, the
 * player's units, armor and morale. Update runs the countdown only in WAIT; when the countdown
 * expires the phase becomes ACTIVE unless the player is already ACTIVE. CallCommandsPhaseInit
 * grants action points and starts ChooseAction; MoveAction and AttackAction each spend points and
 * finish with EndTurnVerification, which ends the game, loops back into ChooseAction or returns
 * the enemy to WAIT.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;

public class EnemyController : MonoBehaviour
{
    public BattleController battleController;
    public GameObject waitBalloonObj;
    public GameObject waitGoImage;
    /// <summary>
    /// Current step of the enemy's turn cycle; Update only acts on WAIT, and this class moves it to
    /// ACTIVE when the countdown expires and back to WAIT at turn end.
    /// </summary>
    public EnemyBattlePhase curPhase;
    public GameObject cutsceneCharacter;
    public Animator idleCharacterAC;
    public GameObject criticalCardObj;

    public int enemyID;
    [HideInInspector] public bool startTimer;
    [HideInInspector] public EnemyAttributes enemyAttr;
    /// <summary>
    /// True from CallCommandsPhaseInit until EndTurnVerification finds no action points left.
    /// </summary>
    [HideInInspector] public bool isMechaActive;
    [HideInInspector] public Animator waitBalloonAC;
    /// <summary>
    /// Morale level recorded before an attack's morale change and compared afterwards to decide
    /// whether the crowd cutscene plays.
    /// </summary>
    public int prevEnemyMoraleID;
    [HideInInspector] public bool isFirstMove = true;

    /// <summary>
    /// Remaining wait count; zero also marks that UpdateWaitText should refill it to maxWaitPoint.
    /// </summary>
    private float curWaitTime;
    /// <summary>
    /// Wait units removed per second, set in UpdateWaitText.
    /// </summary>
    private float countDownSpeed;
    private Text waitBalloonText;

    // Wormageddon
    public WormageddonActions wormActions;

    // Start is called before the first frame update
    void Start()
    {
        // Both the countdown and UpdateWaitText read these references, so they depend on Start
        // having run first.
        enemyAttr = GetComponentInChildren<EnemyAttributes>();
        waitBalloonText = waitBalloonObj.GetComponentInChildren<Text>();
        waitBalloonAC = waitBalloonObj.GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        switch (curPhase)
        {
            case EnemyBattlePhase.START:
            break;

            case EnemyBattlePhase.WAIT:
            WaitPhase();
            break;

            case EnemyBattlePhase.ACTIVE:

            break;
        }
    }

    /// <summary>
    /// While startTimer is set, counts curWaitTime down and shows the truncated value. The
    /// decrement continues until the value drops below zero. On expiry the timer stops and
    /// curWaitTime is zeroed; the enemy moves to ACTIVE unless the player is already ACTIVE, in
    /// which case it stays in WAIT with the timer halted.
    /// </summary>
    void WaitPhase()
    {
        if (startTimer)
        {
            if (curWaitTime >= 0)
            {
                curWaitTime -= (Time.deltaTime * countDownSpeed);
                waitBalloonText.text = ((int)curWaitTime).ToString();
            }
            else
            {
                if (battleController.playerControl.curPhase == PlayerBattlePhase.ACTIVE)
                {
                    Debug.Log("Inimigo e player entraram em active junto, inimigo então continua em wait");
                    startTimer = false;
                    curWaitTime = 0;
                    curPhase = EnemyBattlePhase.WAIT;
                }
                else
                {
                    startTimer = false;
                    curWaitTime = 0;
                    curPhase = EnemyBattlePhase.ACTIVE;
                }
            }
        }
    }

    /// <summary>
    /// Opens the command phase: flags the mecha active, adds reloadActionPoint to the current
    /// action points and begins choosing actions.
    /// </summary>
    public void CallCommandsPhaseInit()
    {
        isMechaActive = true;
        enemyAttr.curActionPoint += enemyAttr.reloadActionPoint;
        StartCoroutine(ChooseAction());
    }

    /// <summary>
    /// After a half-second pause, picks the next action. Only enemyID 1 has a chooser, which
    /// receives the absolute board distance between player and enemy; a player at 5 and an enemy at
    /// 2 gives 3. For any other ID no action starts from here.
    /// </summary>
    IEnumerator ChooseAction()
    {
        yield return new WaitForSeconds(0.5f);
        if (enemyID == 1)
        {
            wormActions.ChooseAnAction(Mathf.Abs(battleController.playerControl.playerAttr.boardPositionID - enemyAttr.boardPositionID));
        }
    }

    /// <summary>
    /// Spends one action point per board step and plays the move cutscene, advancing the enemy one
    /// position in direction per step while it runs. It then hides the cutscene and checks for end
    /// of turn.
    /// </summary>
    public IEnumerator MoveAction(int movePosQtd, int direction, PlayableDirector curMoveCutscene)
    {
        enemyAttr.curActionPoint -= movePosQtd;

        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(1f);
        StartCoroutine(FadeController.FadeIn());

        // The cutscene only starts when the cutscene character is hidden, so one that is already
        // showing is not restarted.
        if (cutsceneCharacter.activeSelf == false)
        {
            battleController.TransitionGameToCutscene();

            cutsceneCharacter.SetActive(true);
            curMoveCutscene.gameObject.SetActive(true);
            curMoveCutscene.Play();
        }

        // Steps land in the middle of equal slices of the cutscene. With a 3 s cutscene and 3
        // steps the waits are 0.5, 1 and 1 s, so moves happen at 0.5, 1.5 and 2.5 s. The wait
        // below covers the last half-slice minus the 0.5 s fade.
        for (int i = 0; i < movePosQtd; i++)
        {
            if (i == 0) yield return new WaitForSeconds((float)curMoveCutscene.duration / movePosQtd / 2);
            else yield return new WaitForSeconds((float)curMoveCutscene.duration / movePosQtd);

            UpdateEnemyBoardPosition(direction);
        }

        yield return new WaitForSeconds((float)curMoveCutscene.duration / movePosQtd / 2 - 0.5f);

        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);

        if (cutsceneCharacter.activeSelf == true)
        {
            cutsceneCharacter.SetActive(false);
            curMoveCutscene.gameObject.SetActive(false);
        }

        // Called again once the cutscene is hidden, pairing with the call made before playback.
        battleController.TransitionGameToCutscene();

        StartCoroutine(FadeController.FadeIn());

        EndTurnVerification();
    }

    /// <summary>
    /// Resolves one enemy attack on the player's unit targetID with the given weapon: attack
    /// cutscene, damage or defend reaction, knockback, morale exchange, then the end-of-turn check.
    /// Player stance 2 is the branch that plays the defend cutscene and routes damage through
    /// armor.
    /// </summary>
    public IEnumerator AttackAction(int weaponID, int targetID)
    {
        enemyAttr.curActionPoint--;

        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(battleController.CloseMoveBoard());
        yield return new WaitForSeconds(0.5f);

        // Sets enemyAttr.isCritical, which DamageCalculation reads later, so it is only cleared
        // after the damage has been applied.
        enemyAttr.CriticalHitVerification(weaponID);
        if (enemyAttr.isCritical)
        {
            criticalCardObj.SetActive(true);
        }

        StartCoroutine(FadeController.FadeIn());

        if (cutsceneCharacter.activeSelf == false)
        {
            battleController.TransitionGameToCutscene();

            cutsceneCharacter.SetActive(true);
            enemyAttr.enemyWeapons[weaponID].attackCutscene.gameObject.SetActive(true);
            enemyAttr.enemyWeapons[weaponID].attackCutscene.Play();
            yield return new WaitForSeconds((float)enemyAttr.enemyWeapons[weaponID].attackCutscene.duration);
        }

        if (cutsceneCharacter.activeSelf == true)
        {
            cutsceneCharacter.SetActive(false);
            enemyAttr.enemyWeapons[weaponID].attackCutscene.gameObject.SetActive(false);
            if (criticalCardObj.activeSelf)
            {
                criticalCardObj.SetActive(false);
            }
        }

        // RECEIVE DAMAGE FROM ENEMY CUTSCENE
        if (battleController.playerControl.cutsceneCharacter.activeSelf == false)
        {
            battleController.playerControl.cutsceneCharacter.SetActive(true);
            // Outside stance 2, the impact02 tracks are unmuted for weapons with knockback and the
            // impact01 tracks otherwise, plus the target unit's own damage track. Damage lands 0.6
            // s into the damage cutscene.
            if (battleController.playerControl.playerAttr.curStanceID != 2)
            {
                if (enemyAttr.enemyWeapons[weaponID].knockbackPower > 0)
                {
                    battleController.playerControl.playerAttr.impact02DamageTrackAssets[0].muted = false;
                    battleController.playerControl.playerAttr.impact02DamageTrackAssets[1].muted = false;
                }
                else
                {
                    battleController.playerControl.playerAttr.impact01DamageTrackAssets[0].muted = false;
                    battleController.playerControl.playerAttr.impact01DamageTrackAssets[1].muted = false;
                }
                battleController.playerControl.playerAttr.charUnits[targetID].damageTrackAsset.muted = false;
                battleController.playerControl.playerAttr.damageCutscene.gameObject.SetActive(true);
                battleController.playerControl.playerAttr.damageCutscene.Play();
                yield return new WaitForSeconds(0.6f);
                battleController.playerControl.playerAttr.UpdateUnit(targetID, -DamageCalculation(weaponID, battleController.playerControl.playerAttr.charUnits[targetID].element));
                // Together with the 0.6 s wait above, this stops 0.5 s before the damage cutscene
                // ends.
                yield return new WaitForSeconds((float)battleController.playerControl.playerAttr.damageCutscene.duration - 1.1f);
            }
            else
            {
                // In stance 2 only the action point bar is opened, and the first half of the
                // defend cutscene plays before continuing.
                battleController.playerControl.OpenAP_BarOnly();
                battleController.playerControl.playerAttr.defendCutscene.gameObject.SetActive(true);
                battleController.playerControl.playerAttr.defendCutscene.Play();
                yield return new WaitForSeconds((float)battleController.playerControl.playerAttr.defendCutscene.duration / 2);
            }
           
        }

        if (battleController.playerControl.playerAttr.curStanceID == 2)
        {
            // Defending gives the player one action point, granted halfway through the defend
            // cutscene.
            battleController.playerControl.playerAttr.UpdateActionPoints(1);
            yield return new WaitForSeconds((float)battleController.playerControl.playerAttr.defendCutscene.duration / 2 - 0.5f);
        }

        if (enemyAttr.isCritical)
        {
            enemyAttr.isCritical = false;
        }

        StartCoroutine(FadeController.FadeOut());

        // Outside stance 2, knockback only happens for weapons with positive knockbackPower and
        // only when the player is not already at position 6, the highest board slot.
        if (battleController.playerControl.playerAttr.curStanceID != 2)
        {
            if (enemyAttr.enemyWeapons[weaponID].knockbackPower > 0 && battleController.playerControl.playerAttr.boardPositionID != 6)
            {
                yield return new WaitForSeconds(0.5f);
                StartCoroutine(FadeController.FadeIn());

                // Mutes the tracks unmuted for the hit and swaps the damage cutscene for the
                // knockback cutscene.
                battleController.playerControl.playerAttr.impact02DamageTrackAssets[0].muted = true;
                battleController.playerControl.playerAttr.impact02DamageTrackAssets[1].muted = true;
                battleController.playerControl.playerAttr.charUnits[targetID].damageTrackAsset.muted = true;
                battleController.playerControl.playerAttr.damageCutscene.gameObject.SetActive(false);
                battleController.playerControl.playerAttr.knockbackCutscene.gameObject.SetActive(true);
                battleController.playerControl.playerAttr.knockbackCutscene.Play();

                yield return new WaitForSeconds(0.5f);
                battleController.OpenMoveBoard();
                yield return new WaitForSeconds(0.5f);

                battleController.playerControl.UpdatePlayerBoardPosition(enemyAttr.enemyWeapons[weaponID].knockbackPower);
                // Moves the enemy onto the slot next to the player: a player pushed to 5 with the
                // enemy at 2 gives an amount of 2, putting the enemy at 4.
                UpdateEnemyBoardPosition(battleController.playerControl.playerAttr.boardPositionID - enemyAttr.boardPositionID - 1);

                yield return new WaitForSeconds((float)battleController.playerControl.playerAttr.knockbackCutscene.duration - 1.5f);
                StartCoroutine(FadeController.FadeOut());
                yield return new WaitForSeconds(0.5f);

                if (battleController.playerControl.cutsceneCharacter.activeSelf == true)
                {
                    battleController.playerControl.cutsceneCharacter.SetActive(false);
                    battleController.playerControl.playerAttr.knockbackCutscene.gameObject.SetActive(false);
                }
            }
            else
            {
                // Without knockback, both impact track pairs and the target's damage track are
                // muted again and the damage cutscene is hidden.
                battleController.OpenMoveBoard();
                yield return new WaitForSeconds(0.5f);

                if (battleController.playerControl.cutsceneCharacter.activeSelf == true)
                {
                    battleController.playerControl.cutsceneCharacter.SetActive(false);
                    battleController.playerControl.playerAttr.impact01DamageTrackAssets[0].muted = true;
                    battleController.playerControl.playerAttr.impact01DamageTrackAssets[1].muted = true;
                    battleController.playerControl.playerAttr.impact02DamageTrackAssets[0].muted = true;
                    battleController.playerControl.playerAttr.impact02DamageTrackAssets[1].muted = true;
                    battleController.playerControl.playerAttr.charUnits[targetID].damageTrackAsset.muted = true;
                    battleController.playerControl.playerAttr.damageCutscene.gameObject.SetActive(false);
                }
            }

            // Morale shifts by the weapon's moraleUpAmount, taken from the player and given to the
            // enemy. If this changes the enemy's morale level, the crowd cutscene plays.
            prevEnemyMoraleID = enemyAttr.curMoraleID;
            battleController.playerControl.idleCharacterAC.gameObject.SetActive(true);
            idleCharacterAC.gameObject.SetActive(true);
            battleController.playerControl.playerAttr.UpdateMorale(-enemyAttr.enemyWeapons[weaponID].moraleUpAmount);
            enemyAttr.UpdateMorale(enemyAttr.enemyWeapons[weaponID].moraleUpAmount);

            if (prevEnemyMoraleID != enemyAttr.curMoraleID)
            {
                StartCoroutine(FadeController.FadeIn());

                enemyAttr.crowdCutscene.gameObject.SetActive(true);
                enemyAttr.crowdCutscene.Play();
                yield return new WaitForSeconds((float)enemyAttr.crowdCutscene.duration - 0.5f);
                StartCoroutine(FadeController.FadeOut());
                yield return new WaitForSeconds(0.5f);
                enemyAttr.crowdCutscene.gameObject.SetActive(false);
                idleCharacterAC.gameObject.SetActive(false);
            }
            else
            {
                idleCharacterAC.gameObject.SetActive(false);
            }
        }
        else
        {
            // In stance 2, armor absorbs damage first and only the excess over curArmorPoint
            // reaches the unit; 12 damage against 8 armor removes 4 health. The player is then
            // moved out of guarding into stance 0 if the idle character was hidden. Armor is
            // reduced by the full damage in either case.
            int damageTotal = DamageCalculation(weaponID, battleController.playerControl.playerAttr.charUnits[targetID].element);
            if (damageTotal > battleController.playerControl.playerAttr.curArmorPoint)
            {
                battleController.playerControl.playerAttr.UpdateUnit(targetID, -(damageTotal - battleController.playerControl.playerAttr.curArmorPoint));
                if (battleController.playerControl.idleCharacterAC.gameObject.activeSelf == false)
                {
                    battleController.playerControl.idleCharacterAC.gameObject.SetActive(true);
                    battleController.playerControl.idleCharacterAC.SetBool("isGuarding", false);
                    battleController.playerControl.playerAttr.CallChangeStance(0);
                }
            }
            battleController.playerControl.playerAttr.UpdateArmorPoints(-damageTotal);

            battleController.OpenMoveBoard();
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(battleController.playerControl.CloseAP_BarOnly());
            yield return new WaitForSeconds(0.5f);
            if (battleController.playerControl.idleCharacterAC.gameObject.activeSelf == true)
            {
                battleController.playerControl.idleCharacterAC.gameObject.SetActive(false);
            }
            if (battleController.playerControl.cutsceneCharacter.activeSelf == true)
            {
                battleController.playerControl.cutsceneCharacter.SetActive(false);
                battleController.playerControl.playerAttr.defendCutscene.gameObject.SetActive(false);
            }
        }

        // Both idle characters are hidden before leaving the cutscene view.
        yield return new WaitForSeconds(0.5f);
        if (battleController.playerControl.idleCharacterAC.gameObject.activeSelf == true)
        {
            idleCharacterAC.gameObject.SetActive(false);
            battleController.playerControl.idleCharacterAC.gameObject.SetActive(false);
        }

        battleController.TransitionGameToCutscene();

        StartCoroutine(FadeController.FadeIn());

        EndTurnVerification();
    }

    /// <summary>
    /// Prepares the wait countdown. The rate is maxWaitPoint divided by waitSpeed, and the balloon
    /// is shown and animated back to its waiting state. curWaitTime is refilled to maxWaitPoint
    /// only when it is zero, so a countdown already in progress keeps its value.
    /// </summary>
    public void UpdateWaitText()
    {
        countDownSpeed = enemyAttr.maxWaitPoint / enemyAttr.waitSpeed;

        if (waitBalloonObj.activeSelf == false)
        {
            waitBalloonObj.SetActive(true);
        }

        waitBalloonAC.Play("Battle_WaitBalloon_ActiveToWait");

        if (curWaitTime == 0f)
            curWaitTime = enemyAttr.maxWaitPoint;
        waitBalloonText.text = ((int)curWaitTime).ToString();
    }

    /// <summary>
    /// Shifts the enemy by amount slots, clamps the position to 0 through 6, and moves the portrait
    /// 230 units per slot actually travelled. From 5 with +3 the position clamps to 6 and
    /// realAmount is 3-(8-6)=1; from 1 with -3 it clamps to 0 and realAmount is -3-(-2)=-1.
    /// </summary>
    public void UpdateEnemyBoardPosition(int amount)
    {
        int realAmount;
        int nextPos = enemyAttr.boardPositionID + amount;

        enemyAttr.boardPositionID += amount;

        if (enemyAttr.boardPositionID > 6)
        {
            enemyAttr.boardPositionID = 6;
            realAmount = amount - (nextPos - 6);
        }
        else if (enemyAttr.boardPositionID < 0)
        {
            enemyAttr.boardPositionID = 0;
            realAmount = amount - nextPos;
        }
        else
        {
            realAmount = amount;
        }

        enemyAttr.enemyPortraitRect.anchoredPosition = new Vector2(enemyAttr.enemyPortraitRect.anchoredPosition.x + (230 * realAmount), enemyAttr.enemyPortraitRect.anchoredPosition.y);
    }

    /// <summary>
    /// Starts from the weapon's base damage and multiplies it by 1.5 on a critical. It then
    /// multiplies by 1.5 if the target's element is the advantage element, or by 0.5 if it is the
    /// disadvantage element, truncating after each step: 10 with a critical against the advantage
    /// element gives 15, then 22. Each call also pushes the result to the cutscene damage text.
    /// </summary>
    public int DamageCalculation(int weaponID, int targetElementID)
    {
        int damage = enemyAttr.enemyWeapons[weaponID].damage;
        if (enemyAttr.isCritical)
        {
            damage = (int)(damage * 1.5f);
        }

        if (targetElementID == ElementVerification(weaponID, 1))
        {
            damage = (int)(damage * 1.5f);
        }
        else if (targetElementID == ElementVerification(weaponID, 2))
        {
            damage = (int)(damage * 0.5f);
        }

        battleController.UpdateCutsceneDamageText(damage);

        return damage;
    }

    /// <summary>
    /// Offsets the weapon's element by factor and wraps values above 3 with modulo 3; element 3
    /// with factor 1 gives 4, which wraps to 1.
    /// </summary>
    int ElementVerification(int weaponID, int factor)
    {
        int elementID = enemyAttr.enemyWeapons[weaponID].elementProperty + factor; // plus "1" is the advantage element; plus "2" is the disadvantage element; "+ 0" it's the same as player's element and no changes are made here.

        if (elementID > 3)
        {
            elementID %= 3;
        }

        return elementID;
    }

    /// <summary>
    /// Ends the battle when the player's weak-spot unit, or both units 2 and 3, have no health
    /// left. Otherwise it keeps choosing actions while action points remain. When they run out, it
    /// hands the turn back by clearing isMechaActive and isPlayer and returning to WAIT.
    /// </summary>
    public void EndTurnVerification()
    {
        if (battleController.playerControl.playerAttr.charUnits[battleController.playerControl.playerAttr.weakSpotID].curHealth <= 0 ||
            (battleController.playerControl.playerAttr.charUnits[2].curHealth <= 0 && battleController.playerControl.playerAttr.charUnits[3].curHealth <= 0))
        {
            battleController.playerControl.curPhase = PlayerBattlePhase.GAME_OVER;
            battleController.CallGameOver(true);
        }
        else if (enemyAttr.curActionPoint > 0)
        {
            StartCoroutine(ChooseAction());
        }
        else
        {
            isMechaActive = false;
            battleController.isPlayer = false;
            curPhase = EnemyBattlePhase.WAIT;
        }
    }
}
