/*
 * Runs the battle flow between the player and enemy controllers: Start shows the opening banner,
 * then sets both sides to WAIT, and Update polls their phases each frame to start the wait phase
 * once per round or the commands phase for whichever single side became ACTIVE. The wait phase
 * switches to split-screen cameras, opens the move board and starts both timers; the commands
 * phase returns to one side's virtual camera, shakes it and stops the other side's timer. Camera
 * helpers swap between main and per-mecha virtual cameras by index, and CallGameOver chains fades,
 * defeat and victory timelines and the end panel.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;
using Cinemachine;
using UnityEngine.Playables;

/////
/* Controls the general transitions, animations, and SFX of the battle.
    * This script controls when the battle phases should exit and enter.
    */
/////

public class BattleController : MonoBehaviour
{
    public GameObject mainCamera;
    /// <summary>
    /// Main virtual cameras for the player side (P) and enemy side (E), used whenever the
    /// split-screen cameras are off.
    /// </summary>
    public GameObject mainCinemachineP;
    public GameObject mainCinemachineE;
    public GameObject playerSplitCamera;
    public GameObject playerSplitCinemachine;
    public GameObject enemySplitCamera;
    public GameObject enemySplitCinemachine;
    public GameObject startPanel;
    public GameObject waitPanel;
    public GameObject splitLineObj;
    public GameObject wideBarsPanelObj;
    public GameObject screenFlashPanelObj;
    public GameObject gameOverPanel;
    public Text gameOverText;
    public GameObject damageTextObj;
    public GameObject cutsceneEffectsObj;
    public GameObject cowboyRealObj;
    public GameObject wormRealObj;

    public PlayerController playerControl;
    public EnemyController enemyControl;

    public NoiseSettings shakeNoise;

    private Animator battleStartAC;
    private Animator battleWaitAC;

    /// <summary>
    /// Guard that lets Update start BattleWaitPhase only once while both sides sit in WAIT; each
    /// commands phase clears it so the next round's wait phase can start.
    /// </summary>
    [HideInInspector] public bool isWaitPhaseInit;

    /// <summary>
    /// Picks which main virtual camera BattleWaitPhase checks; nothing in this class changes it
    /// from true.
    /// </summary>
    public bool isPlayer = true;
    /// <summary>
    /// Makes the first wait phase delay 2 s before the timers start, and every later one 0.5 s.
    /// </summary>
    private bool isFirstWait = true;

    void Awake()
    {
        //Start fade-in transition.
        StartCoroutine(FadeController.FadeIn());
    }

    /// <summary>
    /// The battle theme is only started when it is not already the current track, so a running
    /// theme is not restarted.
    /// </summary>
    void Start()
    {
        //Play battle theme.
        if(GameController.curMusic != BGM_Database.battleTheme)
            BGM_Controller.PlayBGM(BGM_Database.battleTheme);
        //Initialize animators.
        battleStartAC = startPanel.GetComponent<Animator>();
        // Both animators are cached before BattleStartPhase starts, because that coroutine plays
        // battleStartAC at once.
        battleWaitAC = waitPanel.GetComponent<Animator>();
        //Call battle phase.
        StartCoroutine(BattleStartPhase());
    }

    void Update()
    {
        //If both canvases are in their wait phase and wait phase hasn't been initialize.
        if (playerControl.curPhase == PlayerBattlePhase.WAIT && enemyControl.curPhase == EnemyBattlePhase.WAIT && !isWaitPhaseInit)
        {
            //Call wait phase.
            isWaitPhaseInit = true;
            // The flag set just above keeps this branch from launching another wait coroutine on
            // every frame that both sides stay in WAIT.
            StartCoroutine(BattleWaitPhase());
        }

        //If only the player canvas is active and no player mecha is active.
        if (playerControl.curPhase == PlayerBattlePhase.ACTIVE && enemyControl.curPhase != EnemyBattlePhase.ACTIVE && !playerControl.isMechaActive)
        {
            //Call player commands phase.
            playerControl.CallCommandsPhaseInit();
            // Clearing the flag lets the wait phase start again once both sides return to WAIT.
            isWaitPhaseInit = false;
            // The true argument selects the player branch: player camera focused and shaken, enemy
            // timer stopped.
            StartCoroutine(BattleCommandsPhase(true));
        }

        //If only the enemy canvas is active and no enemy mecha is active.
        if (playerControl.curPhase != PlayerBattlePhase.ACTIVE && enemyControl.curPhase == EnemyBattlePhase.ACTIVE && !enemyControl.isMechaActive)
        {
            //Call enemy commands phase.
            enemyControl.CallCommandsPhaseInit();
            isWaitPhaseInit = false;
            // The false argument selects the enemy branch, which stops the player's timer instead.
            StartCoroutine(BattleCommandsPhase(false));
        }

        if (Input.GetKeyDown(KeyCode.Z))
        {
            playerControl.playerAttr.UpdateUnit(0, -200);
        }
    }

    /// <summary>
    /// Plays the opening animation for 2.5 s and the closing one for 0.5 s, so both sides enter
    /// WAIT about 3 s after Start.
    /// </summary>
    IEnumerator BattleStartPhase()
    {
        //Start phase via animations.
        startPanel.SetActive(true);
        battleStartAC.Play("Battle_Start_Open");
        yield return new WaitForSeconds(2.5f);
        battleStartAC.Play("Battle_Start_Close");
        yield return new WaitForSeconds(0.5f);
        startPanel.SetActive(false);
        //Switch the current battle phase.
        playerControl.curPhase = PlayerBattlePhase.WAIT;
        // With both phases at WAIT, Update's first check fires on a later frame and starts
        // BattleWaitPhase.
        enemyControl.curPhase = EnemyBattlePhase.WAIT;
    }

    IEnumerator BattleWaitPhase()
    {
        splitLineObj.SetActive(true);
        //Open the move boards for the next battle round.
        OpenMoveBoard();

        //Center the camera of the active canvas on the player or the enemy.
        if (isPlayer)
        {
            // Split view is only entered while the main virtual camera is the active one; if a
            // mecha camera is active the view is left as it is.
            if (mainCinemachineP.activeSelf)
                UpdateBattleCamera(mainCinemachineP, true);
        }
        else
        {
            if (mainCinemachineE.activeSelf)
                UpdateBattleCamera(mainCinemachineE, true); 
        }

        //Update the wait text.
        playerControl.UpdateWaitText();
        enemyControl.UpdateWaitText();
        //Wait some number of seconds on the first round.
        if (!isFirstWait)
        {
            // Later rounds wait 0.5 s; the first round takes the else branch, clears isFirstWait
            // and waits 2 s.
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            isFirstWait = false;
            yield return new WaitForSeconds(2f);
        }
        //Start the timers.
        enemyControl.startTimer = true;
        // Both timers start together; BattleCommandsPhase later stops only the timer of the side
        // that did not become active.
        playerControl.startTimer = true;
    }

    /// <summary>
    /// The isPlayer parameter hides the field of the same name, so the branch follows the argument
    /// passed from Update.
    /// </summary>
    IEnumerator BattleCommandsPhase(bool isPlayer)
    {
        splitLineObj.SetActive(false);
        //If the player canvas is the one being active.
        if (isPlayer){
            //Focus the camera on the player.
            UpdateBattleCamera(mainCinemachineP, false);
            // The 0.5 s shake (amplitude 1, frequency 2) runs as its own coroutine, in parallel
            // with the one-second GO image below.
            StartCoroutine(CameraShake(mainCinemachineP, 1, 2, 0.5f));
            //Update timer rules.
            enemyControl.startTimer = false;
            //Update the wait balloons and activate the "GO" wait image.
            enemyControl.waitBalloonAC.Play("Battle_WaitBalloon_WaitToActive");
            playerControl.waitBalloonObj.SetActive(false);
            playerControl.waitGoImage.SetActive(true);
            yield return new WaitForSeconds(1f);
            playerControl.waitGoImage.SetActive(false);
        }
        //...OTHERWISE...
        else{
            //Focus the camera on the enemy.
            UpdateBattleCamera(mainCinemachineE, false);
            StartCoroutine(CameraShake(mainCinemachineE, 1, 2, 0.5f));
            //Update timer rules.
            playerControl.startTimer = false;
            //Update the wait balloons and activate the "GO" wait image.
            playerControl.waitBalloonAC.Play("Battle_WaitBalloon_WaitToActive");
            enemyControl.waitBalloonObj.SetActive(false);
            enemyControl.waitGoImage.SetActive(true);
            yield return new WaitForSeconds(1f);
            enemyControl.waitGoImage.SetActive(false);
        }
    }

    /// <summary>
    /// With isSplit true, both split cameras turn on and the main camera plus the given virtual
    /// camera turn off; false reverses this. The other main virtual camera is left untouched.
    /// </summary>
    void UpdateBattleCamera(GameObject curCinemachine, bool isSplit)
    {
        playerSplitCamera.SetActive(isSplit);
        playerSplitCinemachine.SetActive(isSplit);
        enemySplitCamera.SetActive(isSplit);
        enemySplitCinemachine.SetActive(isSplit);

        curCinemachine.SetActive(!isSplit);
        mainCamera.SetActive(!isSplit);
    }

    public void PlayMoveCursorSFX()
    {
        SFX_Controller.PlaySFX(SFX_Database.uiCursor);
    }

    public void PlayConfirmSFX()
    {
        SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
    }

    /// <summary>
    /// Expects the object to carry a CinemachineVirtualCamera with a basic multi-channel Perlin
    /// noise component; otherwise vCamNoise is null and the next line throws.
    /// </summary>
    IEnumerator CameraShake(GameObject curCinemachine, float amplitude, float frequency, float duration)
    {
        CinemachineBasicMultiChannelPerlin vCamNoise = curCinemachine.GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        // The previous profile and gains are saved here so they can be restored once duration
        // seconds have passed.
        NoiseSettings vCamProfile = vCamNoise.m_NoiseProfile;
        float vCamAmplitude = vCamNoise.m_AmplitudeGain;
        float vCamFrequency = vCamNoise.m_FrequencyGain;

        vCamNoise.m_NoiseProfile = shakeNoise;
        vCamNoise.m_AmplitudeGain = amplitude;
        vCamNoise.m_FrequencyGain = frequency;

        yield return new WaitForSeconds(duration);

        vCamNoise.m_NoiseProfile = vCamProfile;
        vCamNoise.m_AmplitudeGain = vCamAmplitude;
        vCamNoise.m_FrequencyGain = vCamFrequency;
    }

    /// <summary>
    /// The activeSelf check keeps a second call while the board is open from replaying the open
    /// animation.
    /// </summary>
    public void OpenMoveBoard()
    {
        if (!waitPanel.activeSelf)
        {
            waitPanel.SetActive(true);
            battleWaitAC.Play("Battle_WaitMoveBoard_Open");
        }
    }

    /// <summary>
    /// Waits 0.5 s for the close animation before hiding the panel; if the panel is already hidden
    /// it ends at once.
    /// </summary>
    public IEnumerator CloseMoveBoard()
    {
        if (waitPanel.activeSelf)
        {
            battleWaitAC.Play("Battle_WaitMoveBoard_Close");
            yield return new WaitForSeconds(0.5f);
            waitPanel.SetActive(false);
        }
    }

    /// <summary>
    /// commandID 3 moves through the player's mecha cameras, 1 through the enemy's, and any other
    /// ID does nothing. A prevTargetID of -1 turns off mainCinemachineP instead: first selection
    /// (-1, 2) enables camera 2, then (2, 0) disables 2 and enables 0.
    /// </summary>
    public void UpdateTargetCinemachine(int commandID, int targetID, int prevTargetID)
    {
        if (commandID == 3)
        {
            if(prevTargetID == -1)
                mainCinemachineP.SetActive(false);
            else
                playerControl.playerAttr.mechaCinemachines[prevTargetID].SetActive(false);

            playerControl.playerAttr.mechaCinemachines[targetID].SetActive(true);
        }
        else if (commandID == 1)
        {
            if(prevTargetID == -1)
                mainCinemachineP.SetActive(false);
            else
                enemyControl.enemyAttr.mechaCinemachines[prevTargetID].SetActive(false);

            enemyControl.enemyAttr.mechaCinemachines[targetID].SetActive(true);
        }
    }

    /// <summary>
    /// weaponID 2 cuts to the enemy's main virtual camera; any other ID cuts to the enemy mecha
    /// camera at targetID.
    /// </summary>
    public void ChangeCameraPlayerToEnemy(int weaponID, int targetID)
    {
        mainCinemachineP.SetActive(false);

        if (weaponID == 2)
            mainCinemachineE.SetActive(true);
        else
            enemyControl.enemyAttr.mechaCinemachines[targetID].SetActive(true);
    }

    /// <summary>
    /// Must get the same weaponID and targetID as the matching ChangeCameraPlayerToEnemy call, so
    /// it turns off the camera that call turned on.
    /// </summary>
    public void BackCameraPlayerToEnemy(int weaponID, int targetID)
    {
        if (weaponID == 2)
            mainCinemachineE.SetActive(false);
        else
            enemyControl.enemyAttr.mechaCinemachines[targetID].SetActive(false);

        mainCinemachineP.SetActive(true);
    }

    /// <summary>
    /// Sets the orthographic size on the side's main virtual camera while it is active, otherwise
    /// on the mecha camera at cameraID.
    /// </summary>
    public void UseCameraZoom(bool isPlayer, int cameraID, float zoomSize)
    {
        if (isPlayer)
        {
            if (mainCinemachineP.activeSelf)
                mainCinemachineP.GetComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize = zoomSize;
            else
                playerControl.playerAttr.mechaCinemachines[cameraID].GetComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize = zoomSize;
        }
        else
        {
            if (mainCinemachineE.activeSelf)
                mainCinemachineE.GetComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize = zoomSize;
            else
                enemyControl.enemyAttr.mechaCinemachines[cameraID].GetComponent<CinemachineVirtualCamera>().m_Lens.OrthographicSize = zoomSize;
        }
    }

    /// <summary>
    /// Disables every mecha camera in the list chosen by commandID; mainCinemachineP is enabled for
    /// any ID.
    /// </summary>
    public void BackToPlayerCinemachine(int commandID)
    {
        if (commandID == 3)
        {
            for(int i = 0;i < playerControl.playerAttr.mechaCinemachines.Length;i++)
            {
                playerControl.playerAttr.mechaCinemachines[i].SetActive(false);
            }
        }
        else if (commandID == 1)
        {
            for (int i = 0; i < enemyControl.enemyAttr.mechaCinemachines.Length; i++)
            {
                enemyControl.enemyAttr.mechaCinemachines[i].SetActive(false);
            }
        }

        mainCinemachineP.SetActive(true);
    }

    /// <summary>
    /// True means the player lost: music stops, the player's character takes the defeat role and
    /// the enemy's the victory role. False plays the victory theme without looping and swaps the
    /// roles.
    /// </summary>
    public void CallGameOver(bool isPlayer)
    {
        if (isPlayer)
        {
            BGM_Controller.StopBGM();
            StartCoroutine(GameOver("Game Over", playerControl.cutsceneCharacter, enemyControl.cutsceneCharacter, enemyControl.enemyAttr.victoryCutscene, playerControl.playerAttr.defeatCutscene));
        }
        else
        {
            BGM_Controller.PlayBGM(BGM_Database.victoryTheme);
            BGM_Controller.LoopBGM(false);
            StartCoroutine(GameOver("Victory", enemyControl.cutsceneCharacter, playerControl.cutsceneCharacter, playerControl.playerAttr.victoryCutscene, enemyControl.enemyAttr.defeatCutscene));
        }
    }

    /// <summary>
    /// Fades out for 1 s, fades back in on the result text, then, unless the defeated character is
    /// already shown, plays the defeat and victory timelines before the end panel.
    /// </summary>
    IEnumerator GameOver(string endBattleText, GameObject defeatChar, GameObject victoryChar, PlayableDirector victoryPlayDirector, PlayableDirector defeatPlayDirector)
    {
        StartCoroutine(CloseMoveBoard());
        //Transition from game to cutscene.
        StartCoroutine(FadeController.FadeOut());
        yield return new WaitForSeconds(1f);
        StartCoroutine(FadeController.FadeIn());
        gameOverText.text = endBattleText;
        if (!defeatChar.activeSelf)
        {
            TransitionGameToCutscene();
            defeatChar.SetActive(true);
            defeatPlayDirector.gameObject.SetActive(true);
            defeatPlayDirector.Play();
            // duration is a double, hence the cast. Waiting 0.5 s less lets the fade-out end with
            // the timeline: a 3 s timeline waits 2.5 s, then fades for 0.5 s.
            yield return new WaitForSeconds((float)defeatPlayDirector.duration - 0.5f);
            StartCoroutine(FadeController.FadeOut());
            yield return new WaitForSeconds(0.5f);
            defeatChar.SetActive(false);
            defeatPlayDirector.gameObject.SetActive(false);
            StartCoroutine(FadeController.FadeIn());
            victoryChar.SetActive(true);
            victoryPlayDirector.gameObject.SetActive(true);
            victoryPlayDirector.Play();
            yield return new WaitForSeconds((float)victoryPlayDirector.duration - 1);
        }
        // The activeSelf check keeps the panel and the final one-second fade-out from repeating if
        // this path runs again.
        if (!gameOverPanel.activeSelf)
        {
            gameOverPanel.SetActive(true);
            yield return new WaitForSeconds(2f);
            StartCoroutine(FadeController.FadeOut(1));
        }
    }

    public void UpdateCutsceneDamageText(int damageAmount)
    {
        // Appends a literal "K": 250 is shown as "250K".
        damageTextObj.GetComponent<Text>().text = damageAmount.ToString() + "K";
    }

    /// <summary>
    /// Toggles on the state of cutsceneEffectsObj: entering the cutscene hides both characters and
    /// the main camera, leaving it restores them.
    /// </summary>
    public void TransitionGameToCutscene()
    {
        if (!cutsceneEffectsObj.activeSelf)
        {
            cowboyRealObj.SetActive(false);
            wormRealObj.SetActive(false);
            cutsceneEffectsObj.SetActive(true);
            mainCamera.SetActive(false);
        }
        //Transition from cutscene to game.
        else if (cutsceneEffectsObj.activeSelf)
        {
            cowboyRealObj.SetActive(true);
            // The guard and charge flags are reapplied to the idle animators as the characters are
            // reactivated, so their idle animation matches the current state.
            playerControl.idleCharacterAC.SetBool("isGuarding", playerControl.IsGuarding());
            wormRealObj.SetActive(true);
            enemyControl.idleCharacterAC.SetBool("isCharging", enemyControl.wormActions.IsCharging());
            cutsceneEffectsObj.SetActive(false);
            mainCamera.SetActive(true);
        }
    }

    /// <summary>
    /// Rewinds the music position to 0 and turns looping back on, undoing the LoopBGM(false) set by
    /// the victory path.
    /// </summary>
    void OnDestroy()
    {
        BGM_Controller.ResetBGM_TimePosition(0);
        BGM_Controller.LoopBGM(true);
    }
}
