/*
 * Runs a scene with a pop-up command menu. On load it fades in and switches to the joy theme if
 * another theme is playing. Submit opens the menu, animating each active button open 0.1 s apart,
 * and then hands selection to SelectedInterfaceController starting at the first button. Choosing
 * an option closes the menu the same way. The leave option also fades out to scene 3 and clears
 * the shared selection state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MidniteRiderManager : MonoBehaviour
{
    public GameObject menuPanelObj;
    /// <summary>
    /// menuOptionsACs is indexed in step with menuOptionsBtns, so index i animates button i.
    /// </summary>
    public Button[] menuOptionsBtns;
    public Animator[] menuOptionsACs;
    public GameObject cursorObj;

    void Awake()
    {
        this.StartCoroutine(FadeController.FadeIn());
    }
    
    void Start()
    {
        if (GameController.curMusic != BGM_Database.joyTheme)
        {
            BGM_Controller.PlayBGM(BGM_Database.joyTheme);
            GameController.curMusic = BGM_Database.joyTheme;
        }
    }

    void Update()
    {
        if (Input.GetButtonDown("Submit"))
        {
            if (menuPanelObj.activeSelf == false)
            {
                SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
                this.StartCoroutine(OpenMenu());
            }
        }
    }

    IEnumerator OpenMenu()
    {
        if (menuPanelObj.activeSelf == false)
        {
            menuPanelObj.SetActive(true);

            for (int i = 0; i < menuOptionsBtns.Length; i++)
            {
                // Inactive buttons are skipped without a delay, so the stagger counts only the
                // buttons that are shown.
                if (menuOptionsBtns[i].gameObject.activeSelf == true)
                {
                    menuOptionsACs[i].Play("CommandsButtonOpen");
                    yield return new WaitForSeconds(0.1f);
                }
            }

            // Buttons and cursor become usable only after all open animations have played, so
            // input can't land mid-animation.
            if (cursorObj.activeSelf == false)
            {
                OptionButtonsInteractableChange(true);
                // Button 0 gets the first selection, so it has to be active.
                SelectedInterfaceController.InitSelectedInterface(menuOptionsBtns[0].gameObject, cursorObj.GetComponent<RectTransform>());
            }
        }
    }

    void OptionButtonsInteractableChange(bool change)
    {
        cursorObj.SetActive(change);

        for (int i = 0; i < menuOptionsBtns.Length; i++)
        {
            if (menuOptionsBtns[i].gameObject.activeSelf == true)
            {
                menuOptionsBtns[i].interactable = change;
            }
        }
    }

    IEnumerator CloseMenu(int optionID)
    {
        if (menuPanelObj.activeSelf == true)
        {
            // Disabled first so that no second option can be chosen while the close animations
            // run.
            if (cursorObj.activeSelf == true)
            {
                OptionButtonsInteractableChange(false);
            }

            // The chosen button plays its submit animation with no wait, while the others close
            // one by one, 0.1 s apart.
            menuOptionsACs[optionID].Play("CommandsButtonSubmit");

            for (int i = 0; i < menuOptionsBtns.Length; i++)
            {
                if (menuOptionsBtns[i].gameObject.activeSelf == true && i != optionID)
                {
                    menuOptionsACs[i].Play("CommandsButtonClose");
                    yield return new WaitForSeconds(0.1f);
                }
            }
            menuPanelObj.SetActive(false);
        }        
    }

    #region Menu Options Methods
    /// <summary>
    /// optionID must be the option's index in menuOptionsBtns, since CloseMenu uses it to pick the
    /// animator and to skip that button.
    /// </summary>
    public void TalkAction(int optionID)
    {
        this.StartCoroutine(CloseMenu(optionID));
        Debug.Log("Open Joy Dialogue");
    }

    public void OrderOption(int optionID)
    {

    }

    public void JobsOption(int optionID)
    {

    }

    public void BathroomOption(int optionID)
    {

    }

    public void LeaveOption(int optionID)
    {
        this.StartCoroutine(CloseMenu(optionID));
        // Both coroutines run side by side, so scene 3 loads 0.5 s later even if closing
        // animations remain.
        this.StartCoroutine(FadeController.FadeOut(3));
        // Clears the static selection so its Update stops referring to this scene's objects.
        SelectedInterfaceController.ResetSelectInterface();
    }
    #endregion

    #region Player Option SFX
    public void PlayMoveCursorSFX()
    {
        SFX_Controller.PlaySFX(SFX_Database.uiCursor);
    }

    public void PlayConfirmSFX()
    {
        SFX_Controller.PlaySFX(SFX_Database.uiConfirm);
    }

    public void PlayCancelSFX()
    {
        SFX_Controller.PlaySFX(SFX_Database.uiCancel);
    }
    #endregion
}
