/*
 * Runs the player's side of a turn-based battle, choosing what to do each frame from curPhase: a
 * wait countdown, the command menu, the move board, the attack, defend and item sub-menus, target
 * choice and the give-up popup. Public Call methods store the chosen command in curCommandID (1
 * attack, 2 defend, 3 item) and open the next panel. The sub-menu sets curSubOptionID and target
 * choice sets curTargetID, and the later checks and cutscenes read both. Each action runs as a
 * coroutine that fades out, plays a PlayableDirector cutscene, applies its effect to
 * PlayerAttributes or the enemy attributes, and fades back in. It then calls EndTurnVerification,
 * which ends the battle, starts the wait phase once AP run out, or reopens the commands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Playables;

/// <summary>
/// PlayerControllerInit finds PlayerAttributes on this object or a child and caches the panels'
/// Animators. Every other reference is assigned in the Inspector.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public EventSystem es;
    /// <summary>
    /// WaitPhase counts down only while this is true, and clears it when the countdown drops below
    /// zero.
    /// </summary>
    [HideInInspector]
    public bool startTimer;
    public BattleController battleController;
    public GameObject waitBalloonObj;
    public GameObject waitGoImage;
    /// <summary>
    /// Read by Update's switch every frame; changed by almost every open, close and end method
    /// below.
    /// </summary>
    public PlayerBattlePhase curPhase;
    [HideInInspector]
    public PlayerAttributes playerAttr;
    /// <summary>
    /// Set by CallCommandsPhaseInit; cleared by WaitPhaseInit half a second after the wait phase is
    /// requested.
    /// </summary>
    [HideInInspector]
    public bool isMechaActive;
    public GameObject cutsceneCharacter;
    public Animator idleCharacterAC;
    public GameObject commandsPanel;
    public GameObject hudStatusPanel;
    public GameObject subMenuChoosePanel;
    public GameObject chooseTargetPanel;
    public GameObject giveUpPanel;
    public GameObject criticalCardObj;
    public Button[] moveBoardButtons;
    public Button[] commandsButtons;
    public Button[] subMenuButtons;
    public GameObject[] targetsButtonsObjs;
    public Button[] giveUpButtons;
    public GameObject commandsFirstSelectedObj;
    public GameObject[] moveSelectedObjs;
    public GameObject subMenuFirstSelectedObj;
    public GameObject giveUpFirstSelectedObj;
    public GameObject commandsCursorObj;
    public GameObject moveCursorObj;
    public GameObject moveSubmitEffectObj;
    public GameObject subMenuChooseCursorObj;
    public GameObject subMenuNotificationObj;
    /// <summary>
    /// Slot i holds the icon for weapon range i + 1. Weapon ranges therefore have to lie between 1
    /// and 3 to fit these slots and curRangeTargetIDs.
    /// </summary>
    public GameObject[] targetRangeCursorObjs = new GameObject[3];
    public GameObject chooseTargetCursor;
    public GameObject giveUpCursorObj;
    public Text moveSignText;
    public Text subMenuNotificationText;
    public Text[] subMenuTexts;
    public GameObject subMenuOptionsBarObj;
    public GameObject[] subMenuDataObjs;
    public Text atkTargetText;
    public Image atkTargetIcon;
    public Sprite singleTargetIcon;
    public Sprite allTargetIcon;
    /// <summary>
    /// UpdateWeaponInfoToInterface lights the first apCost squares; with apCost 3, squares 0 to 2
    /// show and 3 to 4 hide.
    /// </summary>
    public GameObject[] atkApSquareIcons = new GameObject[5];
    public Text atkKnockbackText;
    /// <summary>
    /// Hidden entirely for weapons whose ammoSize is -1. Otherwise the first ammoSize icons are
    /// white and the rest dark grey.
    /// </summary>
    public GameObject[] atkAmmoIcons = new GameObject[3];
    /// <summary>
    /// Icon index elementProperty - 1 is shown alone, so an elementProperty of 0 shows none.
    /// </summary>
    public GameObject[] atkElementIcons = new GameObject[3];
    public Text defendDescriptionText;
    public Text itemTargetText;
    public Image itemTargetIcon;
    public Image itemQtdIcon;
    public Text itemQtdText;
    public Text itemDescriptionText;
    public Text targetUnitNameText;
    public Text targetUnitQtdText;
    public Text targetUnitStatusText;
    public Text targetUnitHealthText;
    [HideInInspector]
    public Animator waitBalloonAC;
    /// <summary>
    /// Zero means "refill from maxWaitPoint on the next UpdateWaitText". Any other value is a
    /// countdown that resumes where it stopped.
    /// </summary>
    private float curWaitTime;
    /// <summary>
    /// Set to maxWaitPoint / waitSpeed, so a full countdown always lasts waitSpeed seconds. For
    /// example, 100 points at 20 per second with waitSpeed 5.
    /// </summary>
    private float countDownSpeed;
    private Text waitBalloonText;
    private Animator battleCommandsAC;
    private Animator subMenuChooseAC;
    private Animator giveUpAC;
    /// <summary>
    /// 1 attack, 2 defend, 3 item in the sub-menu paths. It also indexes commandsButtonsAC and,
    /// minus one, subMenuTitles and subMenuDataObjs.
    /// </summary>
    private int curCommandID;
    /// <summary>
    /// Index into charWeapons, the defend options or charItems, depending on curCommandID. It moves
    /// by one per sideways selection change and resets to 0 when the sub-menu opens.
    /// </summary>
    private int curSubOptionID;
    private int curTargetID;
    /// <summary>
    /// -1 tells UpdateTargetCinemachine there was no earlier target; reset each time the target
    /// panel opens.
    /// </summary>
    private int prevTargetID = -1;
    /// <summary>
    /// Board positions the chosen weapon reaches, indexed by range - 1; -1 marks a range that is
    /// not used or falls off the board.
    /// </summary>
    private int[] curRangeTargetIDs = new int[3];
    /// <summary>
    /// Set while a move request is being answered, and cleared only by MoveSignTextEffect after its
    /// 0.5 s sign. It also blocks Cancel in the move phase.
    /// </summary>
    private bool blockMoveCommand;
    /// <summary>
    /// True while a move cutscene runs. It freezes the AP preview and rejects further move
    /// requests.
    /// </summary>
    private bool blockMoveInput;
    /// <summary>
    /// Board index under the move cursor, stepped by one each time the selection moves left or
    /// right.
    /// </summary>
    private int curMoveCursorPos;
    /// <summary>
    /// Change detector for the selection-driven interfaces. Setting it to null forces the next
    /// frame to refresh even if the selection did not change.
    /// </summary>
    private GameObject previousSelected;
    /// <summary>
    /// Last processed selection; its x position is compared with the new one to tell left from
    /// right.
    /// </summary>
    private GameObject prevCurSelected;
    /// <summary>
    /// True from WaitPhaseInit until the next OpenCommandsPanel, which uses it to grant the
    /// once-per-turn armor, AP and stance updates.
    /// </summary>
    private bool isBeginTurn = true;
    private string[] subMenuTitles = new string[] { "Attack", "Defend", "Item" };
    private Image[] subMenuImageNames;
    /// <summary>
    /// Marks that a stance was taken this turn (guard or attack). The next turn-start in
    /// OpenCommandsPanel reads it to decide whether the stance carries over.
    /// </summary>
    private bool isStanceActive;
    /// <summary>
    /// Weapon used in the previous attack this turn; -1 after each WaitPhaseInit, so the first
    /// attack of a turn always hits.
    /// </summary>
    private int prevWeaponID = -1;
    /// <summary>
    /// 1 means hit. A repeat of the same weapon draws Random.Range(1, 3), which returns 1 or 2,
    /// giving an even chance to miss.
    /// </summary>
    private int hitChance = 1;
    /// <summary>
    /// Set once an item or attack is committed, so Cancel in CHOOSE_TARGET cannot back out
    /// mid-cutscene; cleared by OpenCommandsPanel.
    /// </summary>
    private bool blockCancelInput;
    /// <summary>
    /// Set when the miss cutscene plays, so Attack_Cutscenes skips the morale change; cleared at
    /// the end of that coroutine.
    /// </summary>
    private bool isMissHit;
    [SerializeField]
    private Animator[] commandsButtonsAC;
    [SerializeField]
    private Animator[] hudStatusAC;
    [SerializeField]
    private Animator moveSignAC;

    void Start()
    {
        PlayerControllerInit();
    }
    /// <summary>
    /// Only the ACTIVE, MOVE and choose phases read input here; WAIT advances the countdown, and
    /// START, GIVE_UP and GAME_OVER do nothing.
    /// </summary>
    void Update()
    {
        switch (curPhase)
        {
            case PlayerBattlePhase.START:
                break;
            case PlayerBattlePhase.WAIT:
                WaitPhase();
                break;
            case PlayerBattlePhase.ACTIVE:
                // Shortcut that spends 4 AP and ends the command round. EndTurnVerification then
                // waits if AP reached zero, or reopens the commands if some remain.
                if (Input.GetKeyDown(KeyCode.RightControl) || Input.GetKeyDown(KeyCode.Joystick1Button3))
                {
                    SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
                    playerAttr.UpdateActionPoints(-4);
                    StartCoroutine(CloseCommandsPanel());
                    CloseCommandsOptionsMenu();
                    StartCoroutine(battleController.CloseMoveBoard());
                    EndTurnVerification();
                }
                break;
            case PlayerBattlePhase.MOVE:
                // The cost preview is frozen while UpdatePlayerBoardPosition plays a move.
                if (!blockMoveInput)
                {
                    UpdatePlayerMovementCost();
                }                
                // Cancel is ignored while a move request or its sign effect is still pending.
                if (Input.GetButtonDown("Cancel") && !blockMoveCommand)
                {
                    SFX_Controller.PlaySFX(SFX_Database.uiCancel);
                    EndMovePhase(false);
                }
                break;
            case PlayerBattlePhase.CHOOSE_ATTACK:
                UpdateSubMenuChooseInterface();
                if (Input.GetButtonDown("Cancel"))
                {
                    SFX_Controller.PlaySFX(SFX_Database.uiCancel);
                    EndSubMenuChoosePhase();
                }
                break;
            case PlayerBattlePhase.CHOOSE_TARGET:
                UpdateChooseTargetInterface();
                // Once an attack or item is committed, Cancel no longer returns to the sub-menu.
                if (Input.GetButtonDown("Cancel") && !blockCancelInput)
                {
                    SFX_Controller.PlaySFX(SFX_Database.uiCancel);
                    EndChooseTargetPhase();
                }
                break;
            case PlayerBattlePhase.CHOOSE_DEFEND:
                UpdateSubMenuChooseInterface();
                if (Input.GetButtonDown("Cancel"))
                {
                    SFX_Controller.PlaySFX(SFX_Database.uiCancel);
                    EndSubMenuChoosePhase();
                }
                break;
            case PlayerBattlePhase.CHOOSE_ITEM:
                UpdateSubMenuChooseInterface();
                if (Input.GetButtonDown("Cancel"))
                {
                    SFX_Controller.PlaySFX(SFX_Database.uiCancel);
                    EndSubMenuChoosePhase();
                }
                break;
            case PlayerBattlePhase.GIVE_UP:
                break;
        }
    }


    #region Called Functions
    /// <summary>
    /// Uses Time.deltaTime, so the countdown is in real seconds scaled by countDownSpeed.
    /// </summary>
    private void WaitPhase()
    {
        if (startTimer)
        {
            if (curWaitTime >= 0)
            {
                curWaitTime -= Time.deltaTime * countDownSpeed;
                // The cast truncates toward zero, so the last partial second before the switch
                // shows as 0.
                waitBalloonText.text = ((int)curWaitTime).ToString();
            }
            else
            {
                startTimer = false;
                // Zeroing here makes the next UpdateWaitText start a full countdown.
                curWaitTime = 0;
                curPhase = PlayerBattlePhase.ACTIVE;
            }
        }
    }
    /// <summary>
    /// Entry point for the player's turn; the turn-start refills happen inside OpenCommandsPanel.
    /// </summary>
    public void CallCommandsPhaseInit()
    {        
        isMechaActive = true;
        OpenCommandsPanel();
    }
    /// <summary>
    /// The move board cursor starts on the player's own cell; see OpenMoveMechanic.
    /// </summary>
    public void CallMoveCommand(int commandID)
    {
        curCommandID = commandID;
        CloseCommandsOptionsMenu();
        OpenMoveMechanic();
    }
    /// <summary>
    /// Attack and defend share the same opening; OpenSubMenuChooseMenu fills the menu from
    /// curCommandID.
    /// </summary>
    public void CallAttackCommand(int commandID)
    {
        curCommandID = commandID;
        CloseCommandsOptionsMenu();
        OpenSubMenuChooseMenu();
    }
    public void CallDefendCommand(int commandID)
    {
        curCommandID = commandID;
        CloseCommandsOptionsMenu();
        OpenSubMenuChooseMenu();
    }
    /// <summary>
    /// Dispatches the sub-menu confirm to the check for the current command. IDs other than 1 to 3
    /// do nothing.
    /// </summary>
    public void CallChoosedSubMenuOption()
    {
        if(curCommandID == 1)
        {
            AttackUsageVerification();
        }
        else if(curCommandID == 2)
        {
            DefendUsageVerification();
        }
        else if(curCommandID == 3)
        {
            ItemUsageVerification();
        }
    }
    /// <summary>
    /// Confirm from the target panel. An attack needs an enemy unit with damageLevel below 4. An
    /// item needs an own unit below max health. Otherwise only the cancel sound plays.
    /// </summary>
    public void CallChoosedTarget()
    {
        if (curCommandID == 1)
        {
            if(battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].damageLevel < 4)
            {
                SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
                // AP for a chosen single target is charged here; the other attack paths charge it
                // in AttackUsageVerification.
                playerAttr.UpdateActionPoints(-playerAttr.charWeapons[curSubOptionID].apCost);
                playerAttr.CallChangeStance(1);
                AttackTargetInit();
            }
            else
            {
                SFX_Controller.PlaySFX(SFX_Database.uiCancel);
            }            
        }
        else if (curCommandID == 3)
        {
            // Item AP and stock are charged later in UseItemTargetInit, not here.
            if (playerAttr.charUnits[curTargetID].curHealth < playerAttr.charUnits[curTargetID].maxHealth)
            {
                SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
                UseItemTargetInit();
            } 
            else
            {
                SFX_Controller.PlaySFX(SFX_Database.uiCancel);
            }
        }       
    }
    /// <summary>
    /// isStanceActive lets the guard survive the first turn-start check; see OpenCommandsPanel.
    /// </summary>
    private void CallGuardDefendCommand()
    {        
        playerAttr.CallChangeStance(2);
        isStanceActive = true;
        StartCoroutine(CloseSubMenuChooseMenu());
        StartCoroutine(Guard_Cutscene());
    }
    /// <summary>
    /// The armor refill itself is applied near the end of Recharge_Cutscene.
    /// </summary>
    private void CallFBMBRechargeCommand()
    {        
        StartCoroutine(CloseSubMenuChooseMenu());
        StartCoroutine(Recharge_Cutscene());
    }
    public void CallUseItemCommand(int commandID)
    {
        curCommandID = commandID;
        CloseCommandsOptionsMenu();
        OpenSubMenuChooseMenu();
    }
    public void CallGiveUpCommand(int commandID)
    {
        curCommandID = commandID;
        CloseCommandsOptionsMenu();
        StartCoroutine(OpenGiveUpPopup());
    }
    /// <summary>
    /// 1 closes everything and calls CallGameOver(true); 2 returns to the command buttons; other
    /// values do nothing.
    /// </summary>
    public void CallGiveUpOptions(int optionID)
    {
        if(optionID == 1)
        {
            StartCoroutine(CloseCommandsPanel());
            battleController.CallGameOver(true);
            StartCoroutine(CloseGiveUpPopup());
        }
        else if(optionID == 2)
        {
            StartCoroutine(OpenCommandsOptionsMenu());
            StartCoroutine(HUD_StatusOpenEffect());
            StartCoroutine(CloseGiveUpPopup());
        }
    }
    public void CallSpecialCommand(int commandID)
    {
        curCommandID = commandID;
        CloseCommandsOptionsMenu();
    }
    /// <summary>
    /// Checks run in order: a busy request, a cell at or behind the enemy, then direction. For
    /// example, with the enemy on 1, the player on 5 and target 3, the player moves 2 cells at
    /// direction -1 using moveCutscene.
    /// </summary>
    public void CallUpdatePlayerBoardPosition(int targetPosID)
    {
        if (!blockMoveCommand && !blockMoveInput)
        {
            blockMoveCommand = true;

            // Cells up to and including the enemy's boardPositionID are never reachable.
            if (targetPosID <= battleController.enemyControl.enemyAttr.boardPositionID)
            {
                SFX_Controller.PlaySFX(SFX_Database.uiCancel);
                StartCoroutine(MoveSignTextEffect("Blocked"));
            }
            else if (targetPosID < playerAttr.boardPositionID)
            {
                StartCoroutine(UpdatePlayerBoardPosition((playerAttr.boardPositionID - targetPosID), 
                    -1, playerAttr.moveCutscene));
            }
            else if (targetPosID > playerAttr.boardPositionID)
            {
                StartCoroutine(UpdatePlayerBoardPosition((targetPosID - playerAttr.boardPositionID), 
                    1, playerAttr.moveBackCutscene));
            }
            else
            {
                SFX_Controller.PlaySFX(SFX_Database.uiCancel);
                StartCoroutine(MoveSignTextEffect("Blocked"));
            }
        }
        else
        {
            SFX_Controller.PlaySFX(SFX_Database.uiCancel);
            StartCoroutine(MoveSignTextEffect("Blocked"));
        }
    }
    /// <summary>
    /// Recomputes the move AP preview only when the selection changes. It assumes each change moves
    /// the cursor by one cell.
    /// </summary>
    void UpdatePlayerMovementCost()
    {
        if(previousSelected != SelectedInterfaceController.currentES.currentSelectedGameObject)
        {
            previousSelected = SelectedInterfaceController.currentES.currentSelectedGameObject;
            playerAttr.ResetToIdleActionPoints();

            // Board index grows with anchored x, matching the +230 per cell used when the portrait
            // moves.
            if (SelectedInterfaceController.currentES.currentSelectedGameObject.GetComponent<RectTransform>().anchoredPosition.x > 
                prevCurSelected.GetComponent<RectTransform>().anchoredPosition.x)
            {
                curMoveCursorPos++;

                // The preview is the distance from the player's cell. With the player on 5, the
                // cursor on 3 and the enemy on 1, it shows 2 AP. Cells at or behind the enemy show
                // no cost.
                if(curMoveCursorPos > battleController.enemyControl.enemyAttr.boardPositionID)
                {
                    playerAttr.ChangeToActiveActionPoints(Mathf.Abs(playerAttr.boardPositionID - curMoveCursorPos));
                }
            }
            else if (SelectedInterfaceController.currentES.currentSelectedGameObject.GetComponent<RectTransform>().anchoredPosition.x <
                prevCurSelected.GetComponent<RectTransform>().anchoredPosition.x)
            {
                curMoveCursorPos--;

                if (curMoveCursorPos > battleController.enemyControl.enemyAttr.boardPositionID)
                {
                    playerAttr.ChangeToActiveActionPoints(Mathf.Abs(playerAttr.boardPositionID - curMoveCursorPos));
                }
            }

            prevCurSelected = SelectedInterfaceController.currentES.currentSelectedGameObject;
        }
    }
    /// <summary>
    /// Costs one AP per cell, and the whole request is refused when curActionPoint is below the
    /// cell count. Portrait, board index and AP change only inside the accepted branch.
    /// </summary>
    IEnumerator UpdatePlayerBoardPosition(int movePosQtd, int direction, PlayableDirector curMoveCutscene)
    {
        if (playerAttr.curActionPoint >= movePosQtd)
        {
            blockMoveInput = true;
            SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
            StartCoroutine(MoveSignTextEffect("GO!"));
            // Places the submit marker at the destination, 230 UI units per cell from the current
            // portrait.
            if (!moveSubmitEffectObj.activeSelf) 
            {
                moveSubmitEffectObj.GetComponent<RectTransform>().anchoredPosition = new Vector2
                    (playerAttr.playerPortraitRect.anchoredPosition.x + 230*movePosQtd*direction, 
                        playerAttr.playerPortraitRect.anchoredPosition.y);
                moveSubmitEffectObj.SetActive(true);
            }
            StartCoroutine(FadeController.FadeOut());
            yield return new WaitForSeconds(0.5f);
            if (!battleController.mainCinemachineP.activeSelf)
            {
                battleController.BackToPlayerCinemachine(curCommandID);
            }
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(FadeController.FadeIn());
            if (!cutsceneCharacter.activeSelf)
            {                
                battleController.TransitionGameToCutscene();
                cutsceneCharacter.SetActive(true);
                curMoveCutscene.gameObject.SetActive(true);
                curMoveCutscene.Play();
            }

            // The portrait steps once per cell, halfway through each equal slice of the cutscene.
            // For a 4 s cutscene over 2 cells it waits 1 s and then 2 s.
            for (int i = 0; i < movePosQtd; i++)
            {
                if(i == 0)
                {
                    yield return new WaitForSeconds((float)curMoveCutscene.duration / movePosQtd / 2);
                }
                else
                {
                    yield return new WaitForSeconds((float)curMoveCutscene.duration / movePosQtd);
                }
                
                playerAttr.playerPortraitRect.anchoredPosition = new Vector2(playerAttr.playerPortraitRect.anchoredPosition.x + 230 * direction,
                    playerAttr.playerPortraitRect.anchoredPosition.y);
            }

            // The last half slice minus 0.5 s, plus the 0.5 s fade below, makes the total equal
            // the cutscene duration. In the 4 s, 2-cell case this is 0.5 s.
            yield return new WaitForSeconds((float)curMoveCutscene.duration / movePosQtd / 2 - 0.5f);
            // Board index and AP change only after the animation, so a cancel mid-move cannot
            // happen (blockMoveInput) and the preview stays consistent.
            playerAttr.boardPositionID += movePosQtd*direction;
            playerAttr.UpdateActionPoints(-movePosQtd);
            StartCoroutine(FadeController.FadeOut());
            yield return new WaitForSeconds(0.5f);
            if (cutsceneCharacter.activeSelf)
            {
                cutsceneCharacter.SetActive(false);
                curMoveCutscene.gameObject.SetActive(false);
            }
            battleController.TransitionGameToCutscene();
            StartCoroutine(FadeController.FadeIn());
            blockMoveInput = false;
            if (moveSubmitEffectObj.activeSelf)
            {
                moveSubmitEffectObj.SetActive(false);

            }

            // Running out of AP on a move ends the turn directly instead of returning to the
            // commands.
            if(playerAttr.curActionPoint == 0)
            {
                EndMovePhase(true);
            }
            else
            {
                EndMovePhase(false);
            }
        }
        else
        {
            SFX_Controller.PlaySFX(SFX_Database.uiCancel);
            StartCoroutine(MoveSignTextEffect("No AP"));
        }        
    }
    /// <summary>
    /// Does nothing unless blockMoveCommand is set. Its 0.5 s reset is what allows the next move
    /// request.
    /// </summary>
    IEnumerator MoveSignTextEffect(string signText)
    {
        if (blockMoveCommand)
        {
            moveSignText.text = signText;
            moveSignAC.Play("MoveSignBlocked");
            yield return new WaitForSeconds(0.5f);
            moveSignText.text = "Move";
            blockMoveCommand = false;
        }
    }
    /// <summary>
    /// Runs each frame in the choose phases but only acts on a selection change. previousSelected
    /// is null right after the menu opens, so the first frame refreshes the details without moving
    /// the bar.
    /// </summary>
    void UpdateSubMenuChooseInterface()
    {
        if (previousSelected != SelectedInterfaceController.currentES.currentSelectedGameObject)
        {
            previousSelected = SelectedInterfaceController.currentES.currentSelectedGameObject;

            if (SelectedInterfaceController.currentES.currentSelectedGameObject.GetComponent<RectTransform>().anchoredPosition.x >
                prevCurSelected.GetComponent<RectTransform>().anchoredPosition.x)
            {
                curSubOptionID++;
                // Moving selection right slides the options bar 480 units left, and left slides it
                // right, keeping the chosen option under the fixed cursor set below.
                subMenuOptionsBarObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                    subMenuOptionsBarObj.GetComponent<RectTransform>().anchoredPosition.x - 480, 
                    subMenuOptionsBarObj.GetComponent<RectTransform>().anchoredPosition.y);
            }
            else if (SelectedInterfaceController.currentES.currentSelectedGameObject.GetComponent<RectTransform>().anchoredPosition.x <
                prevCurSelected.GetComponent<RectTransform>().anchoredPosition.x)
            {
                curSubOptionID--;
                subMenuOptionsBarObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                    subMenuOptionsBarObj.GetComponent<RectTransform>().anchoredPosition.x + 480,
                    subMenuOptionsBarObj.GetComponent<RectTransform>().anchoredPosition.y);
            }            

            // Each branch clears the AP preview and then shows the new option's cost, but only
            // when it is affordable.
            if (curCommandID == 1)
            {
                UpdateWeaponInfoToInterface();
                playerAttr.ResetToIdleActionPoints();
                if (playerAttr.curActionPoint >= playerAttr.charWeapons[curSubOptionID].apCost)
                {
                    playerAttr.ChangeToActiveActionPoints(playerAttr.charWeapons[curSubOptionID].apCost);
                }
            }
            else if(curCommandID == 2)
            {
                UpdateDefendInfoToInterface();
                playerAttr.ResetToIdleActionPoints();
                // The guard preview is capped at the current AP, while DefendUsageVerification
                // charges a flat 4.
                if (curSubOptionID == 0)
                {
                    if (playerAttr.curActionPoint >= 1)
                    {
                        playerAttr.ChangeToActiveActionPoints(Mathf.Min(4, playerAttr.curActionPoint));
                    }
                }
                else if(curSubOptionID == 1)
                {
                    if (playerAttr.curActionPoint >= 1)
                    {
                        playerAttr.ChangeToActiveActionPoints(1);
                    }
                }
            }
            else if (curCommandID == 3)
            {
                UpdateItemInfoToInterface();
                playerAttr.ResetToIdleActionPoints();
                if (playerAttr.curActionPoint >= 1)
                {
                    playerAttr.ChangeToActiveActionPoints(1);
                }
            }

            // Keeps the cursor pinned at the same spot; the bar moves instead.
            subMenuChooseCursorObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(-13f, 0f);
            prevCurSelected = SelectedInterfaceController.currentES.currentSelectedGameObject;
        }
    }
    /// <summary>
    /// Refreshes the attack details for the weapon at curSubOptionID and recomputes whether it is
    /// usable.
    /// </summary>
    void UpdateWeaponInfoToInterface()
    {
        int prerequisitesCount = 0;
        DeactivateRangeTargetIcons();

        // The weapon is active only when every listed prerequisite unit has damageLevel below 4. A
        // weapon with no prerequisites is always active (0 equals 0).
        for (int i = 0; i < playerAttr.charWeapons[curSubOptionID].unitPrerequisites.Length; i++)
        {
            if (playerAttr.charUnits[playerAttr.charWeapons[curSubOptionID].unitPrerequisites[i]].damageLevel < 4)
            {
                prerequisitesCount++;
            }            
        }
        if (prerequisitesCount == playerAttr.charWeapons[curSubOptionID].unitPrerequisites.Length)
        {
            playerAttr.charWeapons[curSubOptionID].isActive = true;
        }
        else
        {
            playerAttr.charWeapons[curSubOptionID].isActive = false;
        }

        UpdateRangeIconPosition();

        if (playerAttr.charWeapons[curSubOptionID].isSingle)
        {
            atkTargetText.text = "Single";
            atkTargetIcon.sprite = singleTargetIcon;
        }
        else
        {
            atkTargetText.text = "All";
            atkTargetIcon.sprite = allTargetIcon;
        }

        // Square icons show the AP cost; any cost above the icon count lights them all.
        for (int i = 0; i < atkApSquareIcons.Length; i++)
        {
            if (i < playerAttr.charWeapons[curSubOptionID].apCost)
            {
                atkApSquareIcons[i].SetActive(true);
            }
            else
            {
                atkApSquareIcons[i].SetActive(false);
            }
        }

        atkKnockbackText.text = "X " + playerAttr.charWeapons[curSubOptionID].knockbackPower.ToString();

        // An ammoSize of -1 marks a weapon that does not use ammo; 0 still shows the icons, all
        // dimmed.
        if (playerAttr.charWeapons[curSubOptionID].ammoSize == -1)
        {
            for (int i = 0; i < atkAmmoIcons.Length; i++)
            {
                atkAmmoIcons[i].SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < atkAmmoIcons.Length; i++)
            {
                atkAmmoIcons[i].SetActive(true);

                if (i < playerAttr.charWeapons[curSubOptionID].ammoSize)
                {
                    atkAmmoIcons[i].GetComponent<Image>().color = new Color(1f, 1f, 1f);                    
                }
                else
                {
                    atkAmmoIcons[i].GetComponent<Image>().color = new Color(0.25f, 0.25f, 0.25f);
                }
            }
        }

        // elementProperty counts from 1, so it is shifted down to index the icons.
        for (int i = 0; i < atkElementIcons.Length; i++)
        {
            if (i == playerAttr.charWeapons[curSubOptionID].elementProperty - 1)
            {
                atkElementIcons[i].SetActive(true);
            }
            else
            {
                atkElementIcons[i].SetActive(false);
            }
        }
    }
    /// <summary>
    /// Fills curRangeTargetIDs and places an icon per reachable range, from maxRange down to
    /// minRange.
    /// </summary>
    void UpdateRangeIconPosition()
    {
        for (int i = 0; i < curRangeTargetIDs.Length; i++)
        {
            curRangeTargetIDs[i] = -1;
        }
        // Slots are cleared first, so ranges that fall off the board stay -1 and never match the
        // enemy.
        for (int i = playerAttr.charWeapons[curSubOptionID].maxRange; i >= playerAttr.charWeapons[curSubOptionID].minRange; i--)
        {
            float rangeIconPosX = playerAttr.playerPortraitRect.anchoredPosition.x - (230f * i);
            // Icons further left than -690 are off the board and are skipped. Their icons stay
            // hidden from the DeactivateRangeTargetIcons call made before this.
            if (rangeIconPosX >= -690f)
            {
                if (!targetRangeCursorObjs[i - 1].activeSelf)
                {
                    targetRangeCursorObjs[i - 1].SetActive(true);
                }
                targetRangeCursorObjs[i - 1].GetComponent<RectTransform>().anchoredPosition = new Vector2(rangeIconPosX, targetRangeCursorObjs[i - 1].GetComponent<RectTransform>().anchoredPosition.y);
                // Ranges count leftward from the player. With the player on 4 and range 1 to 2,
                // slots 0 and 1 become 3 and 2.
                curRangeTargetIDs[i - 1] = playerAttr.boardPositionID - i;
            }
        }
    }
    void UpdateDefendInfoToInterface()
    {
        defendDescriptionText.text = playerAttr.defendDescriptions[curSubOptionID];        
    }
    void UpdateItemInfoToInterface()
    {
        if (playerAttr.charItems[curSubOptionID].isSingle)
        {
            itemTargetText.text = "Single";
            itemTargetIcon.sprite = singleTargetIcon;
        }
        else
        {
            itemTargetText.text = "All";
            itemTargetIcon.sprite = allTargetIcon;
        }

        itemQtdIcon.sprite = playerAttr.charItems[curSubOptionID].itemIconSprite;
        itemQtdText.text = "X " + playerAttr.charItemsQtd[curSubOptionID].ToString();
        itemDescriptionText.text = playerAttr.charItems[curSubOptionID].itemDescription;
    }
    /// <summary>
    /// Checks in a fixed order, each showing its own popup: weapon offline, AP, ammo, then whether
    /// the enemy's cell is in curRangeTargetIDs. Only when all pass is the attack committed.
    /// </summary>
    void AttackUsageVerification()
    {
        int minConditionToUse = 0;
        // The enemy occupies one cell, so this counts 0 or 1.
        for (int i = 0; i < curRangeTargetIDs.Length; i++)
        {
            if(battleController.enemyControl.enemyAttr.boardPositionID == curRangeTargetIDs[i])
            {
                minConditionToUse++;
            }
        }

        if (!playerAttr.charWeapons[curSubOptionID].isActive)
        {
            StartCoroutine(BlockUsagePopupNotification("Unit is Offline"));
        }
        else if (playerAttr.curActionPoint < playerAttr.charWeapons[curSubOptionID].apCost)
        {
            StartCoroutine(BlockUsagePopupNotification("Out of AP"));
        }
        else if (playerAttr.charWeapons[curSubOptionID].ammoSize == 0)
        {
            StartCoroutine(BlockUsagePopupNotification("Out of Ammo"));
        }
        else if (minConditionToUse <= 0)
        {
            StartCoroutine(BlockUsagePopupNotification("Out of Range"));
        }
        else
        {
            SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
            StartCoroutine(CloseSubMenuChooseMenu());
            // Single-target weapons go to the target panel unless charUnits[0] reports "Offline",
            // in which case a random target is picked and the attack starts at once.
            if (playerAttr.charWeapons[curSubOptionID].isSingle)
            {  
                if(playerAttr.charUnits[0].curStatus != "Offline")
                {
                    OpenChooseTargetPanel();
                }
                else
                {
                    RandomTargetDef();
                    playerAttr.UpdateActionPoints(-playerAttr.charWeapons[curSubOptionID].apCost);
                    playerAttr.CallChangeStance(1);
                    AttackTargetInit();
                }                
            }
            else
            {
                playerAttr.UpdateActionPoints(-playerAttr.charWeapons[curSubOptionID].apCost);
                playerAttr.CallChangeStance(1);
                AttackTargetInit();
            }
        }            
    }
    /// <summary>
    /// Draws an enemy unit from 0 to 3 and redraws until it finds one with damageLevel below 4.
    /// </summary>
    void RandomTargetDef()
    {
        curTargetID = Random.Range(0, 4);
        if (battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].damageLevel >= 4)
        {
            RandomTargetDef();
        }
    }
    /// <summary>
    /// Shows a message for 0.67 s with the cancel sound.
    /// </summary>
    IEnumerator BlockUsagePopupNotification(string message)
    {
        SFX_Controller.PlaySFX(SFX_Database.uiCancel);
        if (!subMenuNotificationObj.activeSelf)
        {
            subMenuNotificationObj.SetActive(true);
        }
        subMenuNotificationText.text = message;
        yield return new WaitForSeconds(0.67f);
        if (subMenuNotificationObj.activeSelf)
        {
            subMenuNotificationObj.SetActive(false);
        }
    }
    /// <summary>
    /// Option 0 (guard) needs armor above zero, stance 2 not blocked and charUnits[3] with health;
    /// it costs 4 AP. Option 1 (recharge) needs armor below max and costs 1 AP.
    /// </summary>
    void DefendUsageVerification()
    {
        if(curSubOptionID == 0)
        {
            if(playerAttr.curArmorPoint <= 0)
            {
                StartCoroutine(BlockUsagePopupNotification("FBMB is Discharged"));
            }
            else if (playerAttr.charStances[2].isBlocked)
            {
                StartCoroutine(BlockUsagePopupNotification("Already in Use"));
            }
            else if (playerAttr.charUnits[3].curHealth <= 0)
            {
                StartCoroutine(BlockUsagePopupNotification("R-Arm Unit Offline"));
            }
            else
            {
                SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
                playerAttr.UpdateActionPoints(-4);
                CallGuardDefendCommand();
            }            
        }
        else if(curSubOptionID == 1)
        {
            if(playerAttr.curArmorPoint >= playerAttr.maxArmorPoint)
            {
                StartCoroutine(BlockUsagePopupNotification("F.B.M.B. at Max"));
            }
            else
            {
                SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
                playerAttr.UpdateActionPoints(-1);
                CallFBMBRechargeCommand();
            }
        }
    }
    /// <summary>
    /// Repair items 0 and 1 are refused when all four units are at full health. Item 2 is refused
    /// when weapon 2's ammo is full. Any item is refused at zero stock.
    /// </summary>
    void ItemUsageVerification()
    {
        int minConditionToUse = 0;

        if (curSubOptionID == 0 || curSubOptionID == 1)
        {
            // The loop length comes from the enemy unit count but indexes charUnits, so both sides
            // need the same number of units. The check below expects four.
            for (int i = 0; i < battleController.enemyControl.enemyAttr.enemyUnits.Length; i++)
            {
                if (playerAttr.charUnits[i].curHealth >= playerAttr.charUnits[i].maxHealth)
                {
                    minConditionToUse++;
                }
            }
        }        

        if (playerAttr.charItemsQtd[curSubOptionID] <= 0)
        {
            StartCoroutine(BlockUsagePopupNotification("Not Available"));
        }
        else if (minConditionToUse == 4) 
        {
            StartCoroutine(BlockUsagePopupNotification("No Damaged Units"));
        }
        else if(curSubOptionID == 2 && playerAttr.charWeapons[2].ammoSize >= playerAttr.charWeapons[2].maxAmmoSize)
        {
            StartCoroutine(BlockUsagePopupNotification("Max Ammo Size"));
        }
        else
        {
            SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
            StartCoroutine(CloseSubMenuChooseMenu());
            
            // Only single-target item 0 goes through target choice; any other item is used
            // immediately.
            if (playerAttr.charItems[curSubOptionID].isSingle)
            {
                if(curSubOptionID == 0)
                {
                    OpenChooseTargetPanel();
                }
                else
                {
                    UseItemTargetInit();
                }
                
            }
            else
            {
                UseItemTargetInit();
            }
        }
    }
    /// <summary>
    /// Maps the selected button to curTargetID by its position in targetsButtonsObjs and moves the
    /// camera from prevTargetID to it.
    /// </summary>
    void UpdateChooseTargetInterface()
    {
        if (previousSelected != SelectedInterfaceController.currentES.currentSelectedGameObject)
        {
            previousSelected = SelectedInterfaceController.currentES.currentSelectedGameObject;
            // A selection that is not one of the target buttons leaves curTargetID unchanged.
            for (int i = 0; i < targetsButtonsObjs.Length; i++)
            {
                if (SelectedInterfaceController.currentES.currentSelectedGameObject == targetsButtonsObjs[i])
                {
                    curTargetID = i; 
                    battleController.UpdateTargetCinemachine(curCommandID, curTargetID, prevTargetID);
                }
            }
            // Attack shows enemy units, with all figures hidden until isRevealed. Item shows the
            // player's own units. Health is printed with a K suffix.
            if(curCommandID == 1)
            {
                targetUnitNameText.text = battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].unitName;
                // Only an attack with weapon 1 sets isRevealed; see AttackTargetInit.
                if (!battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].isRevealed)
                {
                    targetUnitQtdText.text = "? / ?";
                    targetUnitStatusText.text = "Status: Unknown";
                    targetUnitHealthText.text = "Health: ???K / ???K";
                }
                else
                {
                    targetUnitQtdText.text = (curTargetID + 1).ToString() + " / "
                        + battleController.enemyControl.enemyAttr.enemyUnits.Length.ToString();
                    // The unit at weakSpotID gets " - Weak Spot" appended.
                    if (curTargetID != battleController.enemyControl.enemyAttr.weakSpotID)
                    {
                        targetUnitStatusText.text = "Status: "
                            + battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].curStatus;
                    }
                    else
                    {
                        targetUnitStatusText.text = "Status: "
                            + battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].curStatus + " - Weak Spot";
                    }

                    targetUnitHealthText.text = "Health: " + battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].curHealth +
                        "K / " + battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].maxHealth + "K";
                }
            }
            else if(curCommandID == 3)
            {
                targetUnitNameText.text = playerAttr.charUnits[curTargetID].unitName;
                targetUnitQtdText.text = (curTargetID + 1).ToString() + " / " 
                    + playerAttr.charUnits.Length.ToString();
                if (curTargetID != playerAttr.weakSpotID)
                {
                    targetUnitStatusText.text = "Status: " + playerAttr.charUnits[curTargetID].curStatus;
                }
                else
                {
                    targetUnitStatusText.text = "Status: " + playerAttr.charUnits[curTargetID].curStatus + " - Weak Spot";
                }

                targetUnitHealthText.text = "Health: " + playerAttr.charUnits[curTargetID].curHealth + "K / "
                    + playerAttr.charUnits[curTargetID].maxHealth + "K";
            }

            prevCurSelected = SelectedInterfaceController.currentES.currentSelectedGameObject;              
            prevTargetID = curTargetID;
        }                
    }
    /// <summary>
    /// true when AP is spent: the wait phase starts and the commands close. false: back to ACTIVE
    /// with the command buttons.
    /// </summary>
    void EndMovePhase(bool isAllAP_Used)
    {
        if (!isAllAP_Used)
        {
            curPhase = PlayerBattlePhase.ACTIVE;
            CloseMoveMechanic();
            StartCoroutine (OpenCommandsOptionsMenu());
            StartCoroutine(HUD_StatusOpenEffect());
        }
        else
        {
            StartCoroutine(WaitPhaseInit());
            CloseMoveMechanic();
            StartCoroutine(CloseCommandsPanel());
        }
    }
    /// <summary>
    /// Clears any AP preview left by the sub-menu before returning to the commands.
    /// </summary>
    void EndSubMenuChoosePhase()
    {
        curPhase = PlayerBattlePhase.ACTIVE;
        playerAttr.ResetToIdleActionPoints();
        StartCoroutine(CloseSubMenuChooseMenu());
        StartCoroutine(OpenCommandsOptionsMenu());
        StartCoroutine(HUD_StatusOpenEffect());
    }
    /// <summary>
    /// Always restores CHOOSE_ATTACK first. OpenSubMenuChooseMenu then sets the phase again from
    /// curCommandID, so an item target cancel ends in CHOOSE_ITEM.
    /// </summary>
    void EndChooseTargetPhase()
    {
        curPhase = PlayerBattlePhase.CHOOSE_ATTACK;
        CloseChooseTargetPanel();
        battleController.BackToPlayerCinemachine(curCommandID);
        // The sub-menu reopens at option 0, not at the option that led here.
        OpenSubMenuChooseMenu();
    }
    /// <summary>
    /// Shows the wait balloon and sets the countdown speed. It refills the countdown only when none
    /// is in progress.
    /// </summary>
    public void UpdateWaitText()
    {
        // maxWaitPoint 100 with waitSpeed 5 gives 20 per second, so the wait lasts 5 s.
        countDownSpeed = playerAttr.maxWaitPoint / playerAttr.waitSpeed;
        if (!waitBalloonObj.activeSelf)
        {
            waitBalloonObj.SetActive(true);
        }
        waitBalloonAC.Play("Battle_WaitBalloon_ActiveToWait");
        // A countdown cut short stays above zero and resumes from there.
        if (curWaitTime == 0)
        {
            curWaitTime = playerAttr.maxWaitPoint;
        }
        waitBalloonText.text = ((int)curWaitTime).ToString();
    }
    /// <summary>
    /// Resets per-turn state before the half-second delay that precedes the WAIT phase.
    /// </summary>
    IEnumerator WaitPhaseInit()
    {
        // Resetting here makes the repeated-weapon miss rule apply within one turn only.
        prevWeaponID = -1;
        battleController.isPlayer = true;
        isBeginTurn = true;                
        yield return new WaitForSeconds(0.5f);        
        isMechaActive = false;
        curPhase = PlayerBattlePhase.WAIT;        
    }
    /// <summary>
    /// Does nothing while the panel is already active, so calling it from several end paths is
    /// harmless. The turn-start block runs once per turn, gated by isBeginTurn.
    /// </summary>
    void OpenCommandsPanel()
    {
        if (!commandsPanel.activeSelf)
        {
            if (blockCancelInput)
            {
                blockCancelInput = false;
            }
            commandsPanel.SetActive(true);
            hudStatusPanel.SetActive(true);
            playerAttr.UpdateToIdleActionPoints();
            if (isBeginTurn)
            {
                isBeginTurn = false;                
                // Adds a quarter of max armor, truncated; for example, max 30 gives 7.
                playerAttr.UpdateArmorPoints((int)(0.25f * playerAttr.maxArmorPoint));
                playerAttr.UpdateActionPoints(playerAttr.reloadActionPoint);

                // A stance with isStanceActive set survives this check once and is only refreshed.
                // Otherwise it is reset to stance 0 with both stance levels zeroed. A guard
                // (stance 2) still active after that is switched off here, so it lasts until the
                // start of the next own turn.
                if (playerAttr.curStanceID != 0)
                {
                    if (isStanceActive)
                    {
                        isStanceActive = false;
                        playerAttr.UpdateStancePoints();
                    }
                    else
                    {
                        playerAttr.CallChangeStance(0);
                        playerAttr.charStances[1].curStanceLevel = 0;
                        playerAttr.charStances[2].curStanceLevel = 0;
                    }

                    if (playerAttr.curStanceID == 1)
                    {
                        playerAttr.charStances[2].curStanceLevel = 0;
                    }                    
                    else if (playerAttr.curStanceID == 2)
                    {
                        Debug.Log("Desliga Guard");
                        idleCharacterAC.SetBool("isGuarding", false);
                        playerAttr.CallChangeStance(0);
                        playerAttr.charStances[1].curStanceLevel = 0;
                    }
                }

                // Both stances become selectable again each new turn.
                playerAttr.charStances[1].isBlocked = false;
                playerAttr.charStances[2].isBlocked = false;
            }            
            battleCommandsAC.Play("Battle_Commands_Open");             
            StartCoroutine(OpenCommandsOptionsMenu());
            StartCoroutine(HUD_StatusOpenEffect());
        }
    }
    /// <summary>
    /// Waits 0.6 s for the close animation before deactivating the panel and HUD.
    /// </summary>
    IEnumerator CloseCommandsPanel()
    {
        if (commandsPanel.activeSelf)
        {
            battleCommandsAC.Play("Battle_Commands_Close");
            yield return new WaitForSeconds(0.6f);
            commandsPanel.SetActive(false);
            hudStatusPanel.SetActive(false);
        }
    }
    /// <summary>
    /// Shows only the command panel's AP bar, without buttons, HUD or turn-start updates.
    /// OpenCommandsPanel returns early while this panel is active, so CloseAP_BarOnly has to finish
    /// first.
    /// </summary>
    public void OpenAP_BarOnly()
    {
        if (!commandsPanel.activeSelf)
        {            
            commandsPanel.SetActive(true);
            playerAttr.UpdateToIdleActionPoints();
            battleCommandsAC.Play("Battle_Commands_Open");           
        }
    }
    /// <summary>
    /// Closes after 0.5 s, leaving hudStatusPanel as it was.
    /// </summary>
    public IEnumerator CloseAP_BarOnly()
    {
        if (commandsPanel.activeSelf)
        {
            battleCommandsAC.Play("Battle_Commands_Close");
            yield return new WaitForSeconds(0.5f);
            commandsPanel.SetActive(false);
        }
    }

    /// <summary>
    /// The cursor object's activity doubles as the open flag for this mode.
    /// </summary>
    void OpenMoveMechanic()
    {
        if (!moveCursorObj.activeSelf)
        {
            MoveButtonsInteractableChange(true);
            previousSelected = null;
            // moveSelectedObjs is indexed by board position, so its length has to cover every cell
            // the player can occupy.
            SelectedInterfaceController.InitSelectedInterface(moveSelectedObjs[playerAttr.boardPositionID],
                moveCursorObj.GetComponent<RectTransform>());
            prevCurSelected = SelectedInterfaceController.currentES.currentSelectedGameObject;
            curMoveCursorPos = playerAttr.boardPositionID;
            curPhase = PlayerBattlePhase.MOVE;
        }
    }
    void CloseMoveMechanic()
    {
        if (moveCursorObj.activeSelf)
        {
            MoveButtonsInteractableChange(false);
            playerAttr.ResetToIdleActionPoints();
        }
    }
    /// <summary>
    /// Plays each visible button's open animation 0.075 s apart. Only after the last one is
    /// selection enabled, on commandsFirstSelectedObj.
    /// </summary>
    IEnumerator OpenCommandsOptionsMenu()
    {
        if (commandsPanel.activeSelf)
        {
            for (int i = 0; i < commandsButtons.Length; i++)
            {
                if (commandsButtons[i].gameObject.activeSelf)
                {
                    commandsButtonsAC[i].Play("CommandsButtonOpen");
                    yield return new WaitForSeconds(0.075f);
                }
            }

            // The active cursor means the buttons are already enabled, so a second call does not
            // reinitialise the selection.
            if (!commandsCursorObj.activeSelf)
            {
                CommandsButtonsInteractableChange(true);
                SelectedInterfaceController.InitSelectedInterface(commandsFirstSelectedObj, commandsCursorObj.GetComponent<RectTransform>());
            }
        }

    }
    void CloseCommandsOptionsMenu()
    {
        if (commandsPanel.activeSelf)
        {
            if (commandsCursorObj.activeSelf)
            {
                CommandsButtonsInteractableChange(false);
            }
            StartCoroutine(CommandsButtonSubmitCloseEffect());
            StartCoroutine(HUD_StatusCloseEffect());
        }
    }
    /// <summary>
    /// Builds the sub-menu for curCommandID, which has to be 1 to 3 since it indexes subMenuTitles
    /// and subMenuDataObjs. It shows one button per weapon, defend option or item, so
    /// subMenuButtons needs at least that many entries.
    /// </summary>
    void OpenSubMenuChooseMenu()
    {
        if (!subMenuChoosePanel.activeSelf)
        {
            subMenuChoosePanel.SetActive(true);
            subMenuChooseAC.Play("Battle_ChooseAttack_Open");

            for (int i = 0; i < subMenuTexts.Length; i++)
            {
                // Every title text shows the same word for the current command.
                subMenuTexts[i].text = subMenuTitles[curCommandID - 1];
            }

            curSubOptionID = 0;

            subMenuDataObjs[curCommandID - 1].SetActive(true);

            // Each branch also sets the phase that Update uses to drive the sub-menu.
            if (curCommandID == 1)
            {
                for (int i = 0; i < playerAttr.charWeapons.Length; i++)
                {
                    subMenuButtons[i].gameObject.SetActive(true);
                    subMenuImageNames[i].sprite = playerAttr.charWeapons[i].atkNameSprite;
                }
                curPhase = PlayerBattlePhase.CHOOSE_ATTACK;
            }
            else if (curCommandID == 2)
            {                
                for (int i = 0; i < playerAttr.defendNameImageTexts.Length; i++)
                {
                    subMenuButtons[i].gameObject.SetActive(true);
                    subMenuImageNames[i].sprite = playerAttr.defendNameImageTexts[i];
                }
                curPhase = PlayerBattlePhase.CHOOSE_DEFEND;
            }
            else if(curCommandID == 3)
            {
                for (int i = 0; i < playerAttr.charItems.Count; i++)
                {
                    subMenuButtons[i].gameObject.SetActive(true);
                    subMenuImageNames[i].sprite = playerAttr.charItems[i].itemNameSprite;
                }
                curPhase = PlayerBattlePhase.CHOOSE_ITEM;
            }

            // previousSelected is nulled so UpdateSubMenuChooseInterface fills in option 0's
            // details on the next frame.
            if (!subMenuChooseCursorObj.activeSelf)
            {
                SubMenuButtonsInteractableChange(true);
                previousSelected = null;
                subMenuButtons[0].interactable = true;
                SelectedInterfaceController.InitSelectedInterface(subMenuFirstSelectedObj, 
                    subMenuChooseCursorObj.GetComponent<RectTransform>());
                prevCurSelected = SelectedInterfaceController.currentES.currentSelectedGameObject;
            }
        }

    }
    /// <summary>
    /// Hides the buttons and range icons at once, but waits 0.5 s for the close animation before
    /// resetting the bar and deactivating the panel.
    /// </summary>
    IEnumerator CloseSubMenuChooseMenu()
    {
        if (subMenuChoosePanel.activeSelf)
        {
            subMenuChooseAC.Play("Battle_ChooseAttack_Close");

            subMenuDataObjs[curCommandID - 1].SetActive(false);            

            for (int i = 0; i < subMenuButtons.Length; i++)
            {
                subMenuButtons[i].gameObject.SetActive(false);
            }
            if (subMenuChooseCursorObj.activeSelf)
            {
                SubMenuButtonsInteractableChange(false);
            }
            DeactivateRangeTargetIcons();
            yield return new WaitForSeconds(0.5f);
            // Undoes the 480-unit slides from UpdateSubMenuChooseInterface, so the next opening
            // starts at option 0.
            subMenuOptionsBarObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f,
                    subMenuOptionsBarObj.GetComponent<RectTransform>().anchoredPosition.y);
            subMenuChoosePanel.SetActive(false);           
        }        
    }
    /// <summary>
    /// Starts on the first target button with no previous camera target.
    /// </summary>
    void OpenChooseTargetPanel()
    {
        if (!chooseTargetPanel.activeSelf)
        {
            chooseTargetPanel.SetActive(true);
            curTargetID = 0;
            prevTargetID = -1;

            if (!chooseTargetCursor.activeSelf)
            {
                TargetsButtonsInteractableChange(true);
                previousSelected = null;
                SelectedInterfaceController.InitSelectedInterface(targetsButtonsObjs[0],
                    chooseTargetCursor.GetComponent<RectTransform>());
                prevCurSelected = SelectedInterfaceController.currentES.currentSelectedGameObject;
            }

            curPhase = PlayerBattlePhase.CHOOSE_TARGET;
        }
    }
    void CloseChooseTargetPanel()
    {
        if (chooseTargetPanel.activeSelf)
        {
            if (chooseTargetCursor.activeSelf)
            {
                TargetsButtonsInteractableChange(false);
            }
            chooseTargetPanel.SetActive(false);
        }
    }
    /// <summary>
    /// The 0.4 s delay lets the command buttons close first; the phase becomes GIVE_UP only after
    /// the 0.6 s open animation.
    /// </summary>
    IEnumerator OpenGiveUpPopup()
    {
        if (!giveUpPanel.activeSelf)
        {            
            yield return new WaitForSeconds(0.4f);
            giveUpPanel.SetActive(true);
            giveUpAC.Play("GiveUpPopupOpen");
            yield return new WaitForSeconds(0.6f);
            if (!giveUpCursorObj.activeSelf)
            {
                GiveUpButtonsInteractableChange(true);
                SelectedInterfaceController.InitSelectedInterface(giveUpFirstSelectedObj, giveUpCursorObj.GetComponent<RectTransform>());
            }
            // Update does nothing in GIVE_UP, so the popup is driven only by CallGiveUpOptions.
            curPhase = PlayerBattlePhase.GIVE_UP;
        }
    }
    /// <summary>
    /// Returns to ACTIVE immediately and deactivates the popup 0.6 s later.
    /// </summary>
    IEnumerator CloseGiveUpPopup()
    {
        if (giveUpPanel.activeSelf)
        {            
            giveUpAC.Play("GiveUpPopupClose");
            if (giveUpCursorObj.activeSelf)
            {
                GiveUpButtonsInteractableChange(false);
            }
            curPhase = PlayerBattlePhase.ACTIVE;
            yield return new WaitForSeconds(0.6f);
            giveUpPanel.SetActive(false);
        }
    }

    void DeactivateRangeTargetIcons()
    {
        for (int i = 0; i < targetRangeCursorObjs.Length; i++)
        {
            if (targetRangeCursorObjs[i].activeSelf)
            {
                targetRangeCursorObjs[i].SetActive(false);
            }
        }
    }
    /// <summary>
    /// The interactable helpers toggle the matching cursor object with the buttons. The Open and
    /// Close methods test that cursor's activity to know whether a menu is live. Hidden buttons are
    /// left untouched.
    /// </summary>
    void MoveButtonsInteractableChange(bool change)
    {
        moveCursorObj.SetActive(change);
        for (int i = 0; i < moveBoardButtons.Length; i++)
        {
            if (moveBoardButtons[i].gameObject.activeSelf)
            {
                moveBoardButtons[i].interactable = change;
            }
        }
    }
    void CommandsButtonsInteractableChange(bool change)
    {
        commandsCursorObj.SetActive(change);
        for (int i = 0; i < commandsButtons.Length; i++)
        {
            if (commandsButtons[i].gameObject.activeSelf)
            {
                // When enabling while stance 2 is blocked, button 1 stays disabled only if the
                // player is currently guarding. The short-circuit also keeps playerAttr from being
                // read when disabling.
                if(i == 1 && change != false && playerAttr.charStances[2].isBlocked)
                {
                    if(playerAttr.curStanceID == 2)
                    {
                        commandsButtons[1].interactable = false;
                    }
                    else
                    {
                        commandsButtons[1].interactable = true;
                    }
                }
                else
                {
                    commandsButtons[i].interactable = change;
                }
                

                
            }
        }
    }
    void SubMenuButtonsInteractableChange(bool change)
    {
        subMenuChooseCursorObj.SetActive(change);
        for (int i = 0; i < subMenuButtons.Length; i++)
        {
            if (subMenuButtons[i].gameObject.activeSelf)
            {
                subMenuButtons[i].interactable = change;
            }
        }
    }
    void TargetsButtonsInteractableChange(bool change)
    {
        chooseTargetCursor.SetActive(change);
        for (int i = 0; i < targetsButtonsObjs.Length; i++)
        {
            if (targetsButtonsObjs[i].activeSelf)
            {
                targetsButtonsObjs[i].GetComponent<Button>().interactable = change;
            }
        }
    }
    void GiveUpButtonsInteractableChange(bool change)
    {
        giveUpCursorObj.SetActive(change);
        for (int i = 0; i < giveUpButtons.Length; i++)
        {
            if (giveUpButtons[i].gameObject.activeSelf)
            {
                giveUpButtons[i].interactable = change;
            }
        }
    }
    /// <summary>
    /// Plays the submit animation on the button whose index equals curCommandID and closes the
    /// others 0.075 s apart. Button order therefore has to match the command IDs.
    /// </summary>
    IEnumerator CommandsButtonSubmitCloseEffect()
    {
        commandsButtonsAC[curCommandID].Play("CommandsButtonSubmit");
        for (int i = 0; i < commandsButtons.Length; i++)
        {
            if (commandsButtons[i].gameObject.activeSelf && i != curCommandID)
            {
                commandsButtonsAC[i].Play("CommandsButtonClose");
                yield return new WaitForSeconds(0.075f);
            }
        }
    }
    /// <summary>
    /// Staggers the HUD open triggers 0.1 s apart over the active status elements; the close
    /// version mirrors it.
    /// </summary>
    IEnumerator HUD_StatusOpenEffect()
    {
        for (int i = 0; i < hudStatusAC.Length; i++)
        {
            if (hudStatusAC[i].gameObject.activeSelf)
            {
                hudStatusAC[i].SetTrigger("open");
                yield return new WaitForSeconds(0.1f);
            }            
        }
    }
    IEnumerator HUD_StatusCloseEffect()
    {
        for (int i = 0; i < hudStatusAC.Length; i++)
        {
            if (hudStatusAC[i].gameObject.activeSelf)
            {
                hudStatusAC[i].SetTrigger("close");
                yield return new WaitForSeconds(0.1f);
            }            
        }
    }
    /// <summary>
    /// Fades out, closes the command panel and move board, plays the guard cutscene, then fades
    /// back. It always ends in WaitPhaseInit, so guarding ends the turn whatever AP remain.
    /// </summary>
    IEnumerator Guard_Cutscene()
    {        
        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(CloseCommandsPanel());
        StartCoroutine(battleController.CloseMoveBoard());
        if (!battleController.mainCinemachineP.activeSelf)
        {
            battleController.BackToPlayerCinemachine(curCommandID);
        }
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(FadeController.FadeIn());
        if (!cutsceneCharacter.activeSelf)
        {            
            battleController.TransitionGameToCutscene();
            cutsceneCharacter.SetActive(true);

            playerAttr.guardCutscene.gameObject.SetActive(true);
            playerAttr.guardCutscene.Play();
            // Stopping 0.5 s early lets the 0.5 s fade-out below finish as the cutscene does.
            yield return new WaitForSeconds((float)playerAttr.guardCutscene.duration - 0.5f);
        }
        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);
        if (cutsceneCharacter.activeSelf)
        {
            cutsceneCharacter.SetActive(false);
            playerAttr.guardCutscene.gameObject.SetActive(false);
        }
        battleController.TransitionGameToCutscene();
        StartCoroutine(FadeController.FadeIn());        
        yield return new WaitForSeconds(0.5f);
        // Unlike the other actions, this skips EndTurnVerification.
        StartCoroutine(WaitPhaseInit());
    }
    public bool IsGuarding()
    {
        if(playerAttr.curStanceID == 2)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Same fade and cutscene frame as the guard. The quarter-max armor refill comes after the
    /// cutscene is hidden, and EndTurnVerification follows, so leftover AP can still be used.
    /// </summary>
    IEnumerator Recharge_Cutscene()
    {
        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(CloseCommandsPanel());
        StartCoroutine(battleController.CloseMoveBoard());
        if (!battleController.mainCinemachineP.activeSelf)
        {
            battleController.BackToPlayerCinemachine(curCommandID);
        }
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(FadeController.FadeIn());
        if (!cutsceneCharacter.activeSelf)
        {
            
            battleController.TransitionGameToCutscene();
            cutsceneCharacter.SetActive(true);

            playerAttr.fbmbRechargeCutscene.gameObject.SetActive(true);
            playerAttr.fbmbRechargeCutscene.Play();
            yield return new WaitForSeconds((float)playerAttr.fbmbRechargeCutscene.duration - 0.5f);
        }
        
        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);
        if (cutsceneCharacter.activeSelf)
        {
            cutsceneCharacter.SetActive(false);
            playerAttr.fbmbRechargeCutscene.gameObject.SetActive(false);
        }
        // A quarter of max armor, truncated, as at the start of a turn.
        playerAttr.UpdateArmorPoints((int)(0.25f * playerAttr.maxArmorPoint));
        battleController.TransitionGameToCutscene();
        StartCoroutine(FadeController.FadeIn());
        yield return new WaitForSeconds(0.5f);
        EndTurnVerification();
    }
    /// <summary>
    /// Charges 1 AP and one item before the cutscene starts; blockCancelInput keeps Cancel from
    /// backing out.
    /// </summary>
    void UseItemTargetInit()
    {
        playerAttr.UpdateActionPoints(-1);
        playerAttr.UpdateItemQTD(curSubOptionID, -1);
        blockCancelInput = true;
        CloseChooseTargetPanel();
        StartCoroutine(UseItem_Cutscenes());
    }
    /// <summary>
    /// Repair items 0 and 1 switch to the repair music and unmute their repair tracks for the
    /// cutscene. Item 2 only plays its cutscene.
    /// </summary>
    IEnumerator UseItem_Cutscenes()
    {
        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(CloseCommandsPanel());
        StartCoroutine(battleController.CloseMoveBoard());
        if (!battleController.mainCinemachineP.activeSelf)
        {
            battleController.BackToPlayerCinemachine(curCommandID);
        }
        yield return new WaitForSeconds(0.5f);
        // The battle music position is stored before the repair theme plays; the battle theme is
        // played again after the cutscene.
        if(curSubOptionID == 0 || curSubOptionID == 1)
        {
            BGM_Controller.StoreBGM_TimePosition(0);
            BGM_Controller.PlayBGM(BGM_Database.repairTheme);
        }
        
        StartCoroutine(FadeController.FadeIn());
        if (!cutsceneCharacter.activeSelf)
        {
            
            battleController.TransitionGameToCutscene();
            cutsceneCharacter.SetActive(true);

            if(curSubOptionID == 0 || curSubOptionID == 1)
            {
                RepairChangeTracks(false);
            }

            playerAttr.charItems[curSubOptionID].useItemCutscene.gameObject.SetActive(true);
            playerAttr.charItems[curSubOptionID].useItemCutscene.Play();
 

            // The repair is applied 4.5 s (item 0) or 5.5 s (item 1) before the cutscene ends.
            // Each is followed by a matching 4 or 5 s wait, which with the 0.5 s fade keeps the
            // total equal to the cutscene duration.
            if(curSubOptionID == 0)
            {
                yield return new WaitForSeconds((float)playerAttr.charItems[curSubOptionID].useItemCutscene.duration - 4.5f);
            }
            else if (curSubOptionID == 1)
            {
                yield return new WaitForSeconds((float)playerAttr.charItems[curSubOptionID].useItemCutscene.duration - 5.5f);
            }
            else
            {
                yield return new WaitForSeconds((float)playerAttr.charItems[curSubOptionID].useItemCutscene.duration - 0.5f);
            }
        }
        // Heals itemAmount of the target's max health, truncated; 0.5 of 30 gives 15. Item 1
        // applies the same fraction to every unit.
        if (curSubOptionID == 0)
        {            
            playerAttr.UpdateUnit(curTargetID, (int)(playerAttr.charItems[curSubOptionID].itemAmount * playerAttr.charUnits[curTargetID].maxHealth));                                  
            yield return new WaitForSeconds(4f);
        }
        else if (curSubOptionID == 1)
        {
            for (int i = 0; i < playerAttr.charUnits.Length; i++)
            {
                playerAttr.UpdateUnit(i, (int)(playerAttr.charItems[curSubOptionID].itemAmount * playerAttr.charUnits[i].maxHealth));             
            }
            yield return new WaitForSeconds(5f); 
        }
        else if (curSubOptionID == 2)
        {            
            // Item 2 refills one round of weapon 2, which ItemUsageVerification only allows below
            // maxAmmoSize.
            playerAttr.charWeapons[2].ammoSize++;
        }
        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);
        if (cutsceneCharacter.activeSelf)
        {
            cutsceneCharacter.SetActive(false);
            if (curSubOptionID == 0 || curSubOptionID == 1)
            {
                RepairChangeTracks(true);
            }
            playerAttr.charItems[curSubOptionID].useItemCutscene.gameObject.SetActive(false);
        }

        battleController.TransitionGameToCutscene();
        StartCoroutine(FadeController.FadeIn());
        if (curSubOptionID == 0 || curSubOptionID == 1)
        {
            BGM_Controller.PlayBGM(BGM_Database.battleTheme);
        }
        yield return new WaitForSeconds(0.5f);
        
        EndTurnVerification();
    }
    /// <summary>
    /// false unmutes the tracks before the cutscene and true mutes them after. Item 0 also toggles
    /// the target's own repair track. The pair of tracks used follows duqueUsage: uses 0, 1 and 2
    /// take pairs (0,1), (2,3) and (4,5), and later uses repeat (4,5).
    /// </summary>
    void RepairChangeTracks(bool mutedChange)
    {
        if (curSubOptionID == 0)
        {
            playerAttr.charUnits[curTargetID].repairTrackAsset.muted = mutedChange;

            // duqueUsage 1 selects assets 2 and 3.
            if (playerAttr.duqueUsage < 3)
            {
                playerAttr.duqueSingleRepairTrackAssets[playerAttr.duqueUsage * 2].muted = mutedChange;
                playerAttr.duqueSingleRepairTrackAssets[playerAttr.duqueUsage * 2 + 1].muted = mutedChange;
            }
            else
            {
                playerAttr.duqueSingleRepairTrackAssets[4].muted = mutedChange;
                playerAttr.duqueSingleRepairTrackAssets[5].muted = mutedChange;
            }
        }
        else if (curSubOptionID == 1)
        {
            if (playerAttr.duqueUsage < 3)
            {
                playerAttr.duqueAllRepairTrackAssets[playerAttr.duqueUsage * 2].muted = mutedChange;
                playerAttr.duqueAllRepairTrackAssets[playerAttr.duqueUsage * 2 + 1].muted = mutedChange;
            }
            else
            {
                playerAttr.duqueAllRepairTrackAssets[4].muted = mutedChange;
                playerAttr.duqueAllRepairTrackAssets[5].muted = mutedChange;
            }
        }

        // Counted on the muting call, so each item use advances the pair once.
        if (mutedChange)
        {
            playerAttr.duqueUsage++;
        }
    }
    /// <summary>
    /// Weapon 1 reveals the target's details; weapon 2 spends one round. isStanceActive keeps the
    /// attack stance through the next turn start.
    /// </summary>
    void AttackTargetInit()
    {
        isStanceActive = true;        
        
        // For all-target weapons curTargetID is whatever was last set.
        if(curSubOptionID == 1 && !battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].isRevealed)
        {
            battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].isRevealed = true;
        }
        else if (curSubOptionID == 2)
        {
            playerAttr.charWeapons[curSubOptionID].ammoSize--;

        }
        blockCancelInput = true;
        CloseChooseTargetPanel();      
        StartCoroutine(Attack_Cutscenes());
    }
    /// <summary>
    /// Plays the attack, then either the enemy's damage, damage-all or miss cutscene. Next comes an
    /// optional knockback, then morale changes, and it ends in EndTurnVerification. The critical
    /// roll happens after the panels close, so the critical card can be shown during the attack.
    /// </summary>
    IEnumerator Attack_Cutscenes()
    {
        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(CloseCommandsPanel());
        StartCoroutine(battleController.CloseMoveBoard());
        if (!battleController.mainCinemachineP.activeSelf)
        {
            battleController.BackToPlayerCinemachine(curCommandID);
        }
        yield return new WaitForSeconds(0.5f);
        // The roll uses curSubOptionID; isCritical stays set through DamageCalculation and is
        // cleared after the hit.
        playerAttr.CriticalHitVerification(curSubOptionID);
        if (playerAttr.isCritical)
        {
            criticalCardObj.SetActive(true);
        }
        StartCoroutine(FadeController.FadeIn());
        if (!cutsceneCharacter.activeSelf)
        {
            battleController.TransitionGameToCutscene();
            cutsceneCharacter.SetActive(true);
            playerAttr.charWeapons[curSubOptionID].attackCutscene.gameObject.SetActive(true);
            playerAttr.charWeapons[curSubOptionID].attackCutscene.Play();
            yield return new WaitForSeconds((float)playerAttr.charWeapons[curSubOptionID].attackCutscene.duration);
        }
        if (cutsceneCharacter.activeSelf)
        {
            cutsceneCharacter.SetActive(false);
            playerAttr.charWeapons[curSubOptionID].attackCutscene.gameObject.SetActive(false);
            if (criticalCardObj.activeSelf)
            {
                criticalCardObj.SetActive(false);
            }
        }        
        // The enemy's reaction plays only if its cutscene character is not already active.
        if (!battleController.enemyControl.cutsceneCharacter.activeSelf)
        {
            battleController.enemyControl.cutsceneCharacter.SetActive(true);

            // A different weapon from the previous attack always hits. Repeating one gives
            // hitChance 1 or 2.
            if (prevWeaponID == curSubOptionID)
            {
                hitChance = Random.Range(1, 3);
            }
            else
            {
                prevWeaponID = curSubOptionID;
                hitChance = 1;
            }
            if (hitChance == 1)
            {
                // Weapon 2 hits all four enemy units in the order 1, 2, 3, 0, timed to
                // damageAllCutscene. Other weapons damage curTargetID 0.6 s into damageCutscene.
                // Afterwards curTargetID is left at 0.
                if (curSubOptionID != 2)
                {
                    battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].damageTrackAsset.muted = false;
                    battleController.enemyControl.enemyAttr.damageCutscene.gameObject.SetActive(true);
                    battleController.enemyControl.enemyAttr.damageCutscene.Play();
                    yield return new WaitForSeconds(0.6f);
                    DamageUpdateUnit();
                    yield return new WaitForSeconds((float)battleController.enemyControl.enemyAttr.damageCutscene.duration - 1.1f);
                }
                else
                {
                    battleController.enemyControl.enemyAttr.damageAllCutscene.gameObject.SetActive(true);
                    battleController.enemyControl.enemyAttr.damageAllCutscene.Play();
                    yield return new WaitForSeconds(0.33f);
                    // These delays have to line up with the damage-all timeline, since each
                    // DamageUpdateUnit also pushes its number to the cutscene text.
                    curTargetID = 1;
                    DamageUpdateUnit();
                    yield return new WaitForSeconds(1.35f);
                    curTargetID = 2;
                    DamageUpdateUnit();
                    yield return new WaitForSeconds(1.78f);
                    curTargetID = 3;
                    DamageUpdateUnit();
                    yield return new WaitForSeconds(2f);
                    curTargetID = 0;
                    DamageUpdateUnit();
                    yield return new WaitForSeconds(0.6f);
                }
            }
            else
            {
                // The miss waits on damageCutscene's duration, not on the miss cutscene's.
                isMissHit = true;
                battleController.enemyControl.enemyAttr.missHitCutscene.gameObject.SetActive(true);
                battleController.enemyControl.enemyAttr.missHitCutscene.Play();
                yield return new WaitForSeconds((float)battleController.enemyControl.enemyAttr.damageCutscene.duration - 0.5f);
                hitChance = 1;
            }             
        }
        if (playerAttr.isCritical)
        {
            playerAttr.isCritical = false;
        }
        StartCoroutine(FadeController.FadeOut());
        // The miss cutscene object staying active is how a miss is recognised here.
        if (!battleController.enemyControl.enemyAttr.missHitCutscene.gameObject.activeSelf)
        {
            // Knockback applies only when the weapon has knockbackPower and the enemy is not
            // already at position 0. The enemy moves toward 0 by that power.
            if (playerAttr.charWeapons[curSubOptionID].knockbackPower > 0 && battleController.enemyControl.enemyAttr.boardPositionID != 0)
            {
                yield return new WaitForSeconds(0.5f);
                StartCoroutine(FadeController.FadeIn());
                EnemyDamageCutsceneFinalization();
                battleController.enemyControl.enemyAttr.knockbackCutscene.gameObject.SetActive(true);
                battleController.enemyControl.enemyAttr.knockbackCutscene.Play();
                yield return new WaitForSeconds(0.5f);
                battleController.OpenMoveBoard();
                yield return new WaitForSeconds(0.5f);
                // The negative sign pushes the enemy toward position 0.
                battleController.enemyControl.UpdateEnemyBoardPosition(-playerAttr.charWeapons[curSubOptionID].knockbackPower);
                yield return new WaitForSeconds((float)battleController.enemyControl.enemyAttr.knockbackCutscene.duration - 1.5f);
                StartCoroutine(FadeController.FadeOut());
                yield return new WaitForSeconds(0.5f);

                if (battleController.enemyControl.cutsceneCharacter.activeSelf)
                {
                    battleController.enemyControl.cutsceneCharacter.SetActive(false);
                    battleController.enemyControl.enemyAttr.knockbackCutscene.gameObject.SetActive(false);
                }                    
            }
            else
            {
                battleController.OpenMoveBoard();
                yield return new WaitForSeconds(0.5f);
                if (battleController.enemyControl.cutsceneCharacter.activeSelf)
                {
                    battleController.enemyControl.cutsceneCharacter.SetActive(false);
                    EnemyDamageCutsceneFinalization();                    
                }
            }
        }
        else
        {
            yield return new WaitForSeconds(0.5f);
            if (battleController.enemyControl.cutsceneCharacter.activeSelf)
            {
                battleController.enemyControl.cutsceneCharacter.SetActive(false);
                battleController.enemyControl.enemyAttr.missHitCutscene.gameObject.SetActive(false);
            }                
        }
        // After a hit, if enemy unit 3 has reached damageLevel 4 or more, its charging animation
        // is switched off.
        if(hitChance == 1)
        {
            if (battleController.enemyControl.enemyAttr.enemyUnits[3].damageLevel >= 4)
            {
                battleController.enemyControl.idleCharacterAC.SetBool("isCharging", false);
            }                
        }                      
        // On a hit the enemy loses and the player gains the weapon's moraleUpAmount; a miss
        // changes neither.
        if (!isMissHit)
        {
            battleController.OpenMoveBoard();
            battleController.enemyControl.idleCharacterAC.gameObject.SetActive(true);
            idleCharacterAC.gameObject.SetActive(true);
            battleController.enemyControl.enemyAttr.UpdateMorale(-playerAttr.charWeapons[curSubOptionID].moraleUpAmount);
            playerAttr.UpdateMorale(playerAttr.charWeapons[curSubOptionID].moraleUpAmount);
        }
        else
        {
            isMissHit = false;
        }
        yield return new WaitForSeconds(0.5f);
        if(battleController.enemyControl.idleCharacterAC.gameObject.activeSelf)
        {
            battleController.enemyControl.idleCharacterAC.gameObject.SetActive(false);
            idleCharacterAC.gameObject.SetActive(false);
        }   
        battleController.TransitionGameToCutscene();
        StartCoroutine(FadeController.FadeIn());
        EndTurnVerification();        
    }
    /// <summary>
    /// Applies DamageCalculation for curTargetID's element as a negative change to that enemy unit.
    /// </summary>
    void DamageUpdateUnit()
    {
        battleController.enemyControl.enemyAttr.UpdateUnit(curTargetID,
           -DamageCalculation(battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].element));
    }
    /// <summary>
    /// Re-mutes the target's damage track that Attack_Cutscenes unmuted, and hides whichever damage
    /// cutscene weapon 2 or the others used.
    /// </summary>
    void EnemyDamageCutsceneFinalization()
    {
        if (curSubOptionID != 2)
        {
            battleController.enemyControl.enemyAttr.enemyUnits[curTargetID].damageTrackAsset.muted = true;
            battleController.enemyControl.enemyAttr.damageCutscene.gameObject.SetActive(false);
        }
        else
        {
            battleController.enemyControl.enemyAttr.damageAllCutscene.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Decides what follows every action: battle won, turn over, or back to the commands.
    /// </summary>
    void EndTurnVerification()
    {        
        // && binds tighter than ||: the player wins if the weak-spot unit is down, or if units 2
        // and 3 are both down.
        if (battleController.enemyControl.enemyAttr.enemyUnits[battleController.enemyControl.enemyAttr.weakSpotID].curHealth <= 0 ||
            battleController.enemyControl.enemyAttr.enemyUnits[2].curHealth <= 0 && 
                battleController.enemyControl.enemyAttr.enemyUnits[3].curHealth <= 0)
        {
            curPhase = PlayerBattlePhase.GAME_OVER;
            StartCoroutine(CloseCommandsPanel());
            battleController.CallGameOver(false);
        }
        else if (playerAttr.curActionPoint <= 0)
        {
            StartCoroutine(WaitPhaseInit());
        }
        else
        {
            OpenCommandsPanel();
            battleController.OpenMoveBoard();
            curPhase = PlayerBattlePhase.ACTIVE;
            playerAttr.ResetToIdleActionPoints();
        }
    }
    /// <summary>
    /// Public entry for enemy knockback on the player. It pushes toward higher cells, clamps at
    /// cell 6 and moves the portrait 230 units per cell actually moved.
    /// </summary>
    public void UpdatePlayerBoardPosition(int knockbackPower)
    {
        int actualKnockPower = knockbackPower;

        int difToMaxPos = playerAttr.boardPositionID + knockbackPower;

        playerAttr.boardPositionID += knockbackPower;
        // With the player on 5 and knockback 3, the position clamps to 6 and actualKnockPower is 3
        // - (8 - 6) = 1, moving the portrait 230 units.
        if(playerAttr.boardPositionID > 6)
        {
            actualKnockPower = knockbackPower - (difToMaxPos - 6);
            playerAttr.boardPositionID = 6;
        }
        else
        {
            actualKnockPower = knockbackPower;
        }        

        playerAttr.playerPortraitRect.anchoredPosition = new Vector2(playerAttr.playerPortraitRect.anchoredPosition.x + 230*actualKnockPower,
                playerAttr.playerPortraitRect.anchoredPosition.y);
    }
    #endregion

    #region Function Calculations
    /// <summary>
    /// Each multiplier truncates to int in turn. Base 100 with stance level 2 gives 120, a critical
    /// gives 180, and an advantaged element gives 270. The result is also sent to the cutscene
    /// damage text.
    /// </summary>
    int DamageCalculation(int targetElementID)
    {
        int damage = playerAttr.charWeapons[curSubOptionID].damage;

        // Each level of stance 1 adds 10 percent.
        damage = (int)(damage * (playerAttr.charStances[1].curStanceLevel * 0.1f + 1));

        if (playerAttr.isCritical)
        {
            damage = (int)(damage * 1.5f);
        }

        // A target whose element is the weapon's element plus one takes 1.5 times; plus two takes
        // half; any other element is unchanged.
        if (targetElementID == ElementVerification(curSubOptionID, 1))
        {
            damage = (int)(damage * 1.5f);
        }
        else if (targetElementID == ElementVerification(curSubOptionID, 2))
        {
            damage = (int)(damage * 0.5f);
        }
        battleController.UpdateCutsceneDamageText(damage);
        return damage;
    }
    /// <summary>
    /// Adds factor to the weapon's element and wraps values above 3 back into 1 to 3.
    /// </summary>
    int ElementVerification(int weaponID, int factor)
    {
        int elementID = playerAttr.charWeapons[weaponID].elementProperty + factor;

        // Element 3 with factor 1 gives 4 % 3 = 1; element 2 with factor 2 gives 1.
        if(elementID > 3)
        {
            elementID %= 3;
        }
        

        return elementID;
    }
    #endregion

    /// <summary>
    /// Called from Start. Every method that reads playerAttr or the cached Animators relies on it
    /// having run.
    /// </summary>
    void PlayerControllerInit()
    {
        playerAttr = this.GetComponentInChildren<PlayerAttributes>();        
        waitBalloonText = waitBalloonObj.GetComponentInChildren<Text>();
        waitBalloonAC = waitBalloonObj.GetComponent<Animator>();
        battleCommandsAC = commandsPanel.GetComponent<Animator>();
        subMenuChooseAC = subMenuChoosePanel.GetComponent<Animator>();
        giveUpAC = giveUpPanel.GetComponent<Animator>();
        // Menus start disabled with their cursors hidden, so the first Open call passes the cursor
        // checks and initialises selection.
        MoveButtonsInteractableChange(false);
        CommandsButtonsInteractableChange(false);
        SubMenuButtonsInteractableChange(false);
        subMenuImageNames = new Image[subMenuButtons.Length];

        for (int i = 0; i < subMenuImageNames.Length; i++)
        {
            subMenuImageNames[i] = subMenuButtons[i].GetComponent<Image>();
        }
    }
}
