/*
 * Picks the boss enemy's action for one turn and starts it through enemyControl. ChooseAnAction
 * branches on the distance to the player, the current action points, whether enemy unit 3 is at
 * damage level 4 and whether weapon 1 is charged. It then moves, attacks or charges. Attacks aim
 * at player units in a fixed rotation that skips units at level 4, or at random once enemy unit 0
 * reaches level 4. Charging is a coroutine that fades around a cutscene, marks weapon 1 as charged
 * and ends the turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WormageddonActions : MonoBehaviour
{
    public BattleController battleController;
    public EnemyController enemyControl;

    /// <summary>
    /// Position in targetOrder, kept across turns so that consecutive attacks rotate through
    /// targets.
    /// </summary>
    int nextTargetDef;
    int targetID;
    /// <summary>
    /// Rotation of player unit indices: attacks go to 0, then 2, then 1, then 3, and repeat.
    /// </summary>
    int[] targetOrder = new int[] { 0, 2, 1, 3 };

    public void ChooseAnAction(int distance)
    {
        // Random.Range with ints excludes the upper bound, so this is 0 or 1 with even odds.
        int dirChoose = Random.Range(0, 2);

        //Distance 1
        if (distance == 1)
        {
            // At distance 1 with no action points, no action is started.
            if (enemyControl.enemyAttr.curActionPoint >= 1) //AP 1+
            {
                if (enemyControl.enemyAttr.enemyUnits[3].damageLevel < 4)
                {
                    // At distance 1, a charged weapon 1 is fired whenever unit 3 is below level 4.
                    if (enemyControl.enemyAttr.enemyWeapons[1].isActive)
                    {
                        WormAttackAction(1);
                        Debug.Log("D1, AP1, Power Punch");
                    }
                    else if (dirChoose == 1)
                    {
                        WormChargeAction();
                        Debug.Log("D1, AP1, Charge 50%");
                    }
                    else
                    {
                        // On this branch, weapon 0 is used only while unit 2 is below level 4;
                        // otherwise the worm charges instead.
                        if (enemyControl.enemyAttr.enemyUnits[2].damageLevel < 4)
                        {
                            WormAttackAction(0);
                            Debug.Log("D1, AP1, Left Punch 50%");
                        }
                        else
                        {
                            WormChargeAction();
                            Debug.Log("D1, AP1, Charge 50% | Left Arm Breaked");
                        }
                    }
                }
                else //Power Arm Broken
                {
                    // With unit 3 at level 4, only weapon 0 is used here, whatever unit 2's state.
                    WormAttackAction(0);
                    Debug.Log("D1, AP1, Left Punch | Power Arm Breaked");
                }
            }
        }

        //Distance 2
        if (distance == 2)
        {
            // At distance 2, only AP values of 1 and 2 lead to an action.
            if (enemyControl.enemyAttr.curActionPoint == 1) //AP 1
            {
                if (enemyControl.enemyAttr.enemyUnits[3].damageLevel < 4)
                {
                    // Charges with its last point when weapon 1 isn't charged yet; otherwise it
                    // closes in by one.
                    if (!enemyControl.enemyAttr.enemyWeapons[1].isActive)
                    {
                        WormChargeAction();
                        Debug.Log("D2, AP1, Charge");
                    }
                    else
                    {
                        WormMoveAction(1, 1, enemyControl.enemyAttr.moveCutscene);
                        Debug.Log("D2, AP1, Move+1 | Power Arm Charged");
                    }
                }
                else //Power Arm Broken
                {
                    WormMoveAction(1, 1, enemyControl.enemyAttr.moveCutscene);
                    Debug.Log("D2, AP1, Move+1 | Power Arm Breaked");
                }
            }
            else if (enemyControl.enemyAttr.curActionPoint == 2) // AP 2
            {
                WormMoveAction(1, 1, enemyControl.enemyAttr.moveCutscene);
                Debug.Log("D2, AP2, Move+1");
            }
        }

        //Distance 3
        if (distance == 3)
        {
            // Distance 3 doesn't check AP. It closes in by 2 when weapon 1 is charged or unit 3 is
            // down, and by 1 when weapon 1 is uncharged.
            if (enemyControl.enemyAttr.enemyUnits[3].damageLevel < 4)
            {
                if (enemyControl.enemyAttr.enemyWeapons[1].isActive)
                {
                    WormMoveAction(2, 1, enemyControl.enemyAttr.moveCutscene);
                    Debug.Log("D3, AP2, Move+2 | Power Arm Charged");
                }
                else
                {
                    WormMoveAction(1, 1, enemyControl.enemyAttr.moveCutscene);
                    Debug.Log("D3, AP2, Move+1 | Power Arm Not Charged");
                }
            }
            else // Power Arm Break
            {
                WormMoveAction(2, 1, enemyControl.enemyAttr.moveCutscene);
                Debug.Log("D3, AP2, Move+2 | Power Arm Break");
            }
        }

        //Distance 4
        if (distance >= 4)
        {
            // Distances of 0 or below match no branch and start nothing.
            WormMoveAction(2, 1, enemyControl.enemyAttr.moveCutscene);
            Debug.Log("D4, AP2, Move+2");
        }
    }

    /// <summary>
    /// Every call in this class passes direction 1.
    /// </summary>
    void WormMoveAction(int moveAmount, int moveDirection, UnityEngine.Playables.PlayableDirector curMoveCutscene)
    {
        this.StartCoroutine(enemyControl.MoveAction(moveAmount, moveDirection, curMoveCutscene));
    }

    void WormAttackAction(int weaponID)
    {
        // While enemy unit 0 stands, targets follow targetOrder, trying at most charUnits.Length
        // steps and skipping any unit at level 4. For example, if nextTargetDef is 1 and player
        // unit 2 is at level 4, it steps to 2 and targets unit 1, leaving nextTargetDef at 3.
        if (enemyControl.enemyAttr.enemyUnits[0].damageLevel < 4)
        {
            for (int i = 0; i < battleController.playerControl.playerAttr.charUnits.Length; i++)
            {
                if (battleController.playerControl.playerAttr.charUnits[targetOrder[nextTargetDef]].damageLevel < 4) // if Unit isn't RIP
                {
                    targetID = targetOrder[nextTargetDef];
                    UpdateNextTargetDef();

                    break; //Escape the loop
                } 
                else
                {
                    UpdateNextTargetDef();
                }
            }
        }
        else // Random
        {
            RandomTargetDef();
        }    

        this.StartCoroutine(enemyControl.AttackAction(weaponID, targetID));

        //Power Punch used = Supercharge
        if (weaponID == 1)
        {
            // Spends the charge once the attack has been started, so weapon 1 needs a new charge
            // before its next use.
            enemyControl.enemyAttr.enemyWeapons[1].isActive = false;
        }
    }

    void UpdateNextTargetDef()
    {
        nextTargetDef++;
        if (nextTargetDef >= 4)
        {
            nextTargetDef = 0;
        }
    }

    /// <summary>
    /// Rerolls among units 0 to 3 until one below level 4 comes up.
    /// </summary>
    void RandomTargetDef()
    {
        targetID = Random.Range(0, 4);
        if (battleController.playerControl.playerAttr.charUnits[targetID].damageLevel >= 4)
        {
            RandomTargetDef();
        }
    }

    void WormChargeAction()
    {
        this.StartCoroutine(ChargePowerPunchAction());
    }
    
    IEnumerator ChargePowerPunchAction()
    {
        // Charging costs one action point.
        enemyControl.enemyAttr.curActionPoint--;

        // Each fade out runs for 0.5 s, so the board and cutscene swaps happen behind a covered
        // screen.
        this.StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);

        this.StartCoroutine(battleController.CloseMoveBoard());
        yield return new WaitForSeconds(0.5f);

        this.StartCoroutine(FadeController.FadeIn());

        //Go to cutscene if isnt playing
        if (enemyControl.cutsceneCharacter.activeSelf == false)
        {
            battleController.TransitionGameToCutscene();
            enemyControl.cutsceneCharacter.SetActive(true);
            enemyControl.enemyAttr.chargeCutscene.gameObject.SetActive(true);
            enemyControl.enemyAttr.chargeCutscene.Play();
            // Waits 0.5 s less than the cutscene, so the following fade out ends as the cutscene
            // does.
            yield return new WaitForSeconds((float) enemyControl.enemyAttr.chargeCutscene.duration - 0.5f);  
        }

        //Charge Power Punch
        enemyControl.enemyAttr.enemyWeapons[1].isActive = true;

        this.StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);
        
        battleController.OpenMoveBoard();

        //Reset Cutscene
        if (enemyControl.cutsceneCharacter.activeSelf == true)
        {
            enemyControl.cutsceneCharacter.SetActive(false);
            enemyControl.enemyAttr.chargeCutscene.gameObject.SetActive(false);
        }

        //Idle Cutscene
        battleController.TransitionGameToCutscene();
        // The idle animation shows the charged state after the cutscene objects are hidden.
        enemyControl.idleCharacterAC.SetBool("isCharging", true);

        this.StartCoroutine(FadeController.FadeIn());
        
        // Called after the fade in starts, which hands control back to the enemy turn flow.
        enemyControl.EndTurnVerification();
    }

    /// <summary>
    /// Reports weapon 1's charged flag.
    /// </summary>
    public bool IsCharging()
    {
        if (enemyControl.enemyAttr.enemyWeapons[1].isActive)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
