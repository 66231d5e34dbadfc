/*
 * Runs the city map screen, which is split into an up part and a down part of location buttons.
 * Horizontal input swaps parts with open and close animations, a 0.5 s input lock and a new
 * selection root in SelectedInterfaceController. Each frame, the selected location button's
 * Animator gets isSelected. Picking a location saves its index in GameController.curLocationID and
 * fades to its scene. On the next visit, Start opens the part that holds that index, with that
 * button selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RainCityManager : MonoBehaviour
{
    [Header("Shade Light Circle Animation")]
    public Animator ShadeCircleAC;

    [Header("Down Part of Rain City")]
    public GameObject downPartPanelObj;
    public Animator downPartAC;
    public Animator downPartSpritesAC;

    [Header("Up Part of Rain City")]
    public GameObject upPartPanelObj;
    public Animator upPartAC;
    public Animator upPartSpritesAC;

    [Header("UI Cursor Selected")]
    public GameObject downPartFirstSelectedObj;
    public RectTransform downPartCursorRectTransform;
    public GameObject upPartFirstSelectedObj;
    public RectTransform upPartCursorRectTransform;

    [Header("Location Buttons Objects")]
    public Animator[] locationsACs;
    public GameObject[] locationButtonObjs;
    /// <summary>
    /// Set during the 0.5 s part swap so that held or repeated horizontal input can't start another
    /// swap.
    /// </summary>
    bool blockInput;
    bool isDownPart = true;
    GameObject previousSelected;
    /// <summary>
    /// Index of the location Animator that currently has isSelected; it starts at 0.
    /// </summary>
    int previousSelectedID;
    /// <summary>
    /// Set when leaving, so selection tracking stops once the shared EventSystem reference is
    /// cleared.
    /// </summary>
    bool isSceneTransition;

    /// <summary>
    /// The index is the location button index and the value is its scene ID: button 5 leads to
    /// scene 4, and button 7 leads to scene 2.
    /// </summary>
    int[] locationSceneIDs = new int[] { 0, 0, 0, 0, 0,
                                        4, 0, 2, 0, 0, 0 };

    void Awake()
    {
        this.StartCoroutine(FadeController.FadeIn());    
    }

    void Start()
    {
        if (GameController.curMusic != BGM_Database.rainCityTheme)
        {
            BGM_Controller.PlayBGM(BGM_Database.rainCityTheme);
            GameController.curMusic = BGM_Database.rainCityTheme;
        }

        // Runs after the music check, so the saved location decides which part opens first.
        UpdateFirstSelectedLocation();
    }

    void Update()
    {
        ChangeRainCityPart();
        UpdateSelectedLocationSprite();
    }

    //---------------------Animation Part---------------------
    #region Rain City Part
    void ChangeRainCityPart()
    {
        // Any nonzero horizontal axis toggles the part; while the input is held, it toggles again
        // each time the 0.5 s lock ends.
        if (Input.GetAxisRaw("Horizontal") > 0 || Input.GetAxisRaw("Horizontal") < 0)
        {
            if (blockInput == false)
            {
                SFX_Controller.PlaySFX(SFX_Database.uiChangeCityPart);

                if (isDownPart)
                {
                    this.StartCoroutine(OpenUpPart());
                }
                else
                {
                    this.StartCoroutine(OpenDownPart());
                }
            }
        }
    }

    IEnumerator OpenUpPart()
    {
        // The guard makes the call do nothing when the up part is already open.
        if (upPartPanelObj.activeSelf == false)
        {
            upPartPanelObj.SetActive(true);
            upPartCursorRectTransform.gameObject.SetActive(true);
            // Selection moves before the down part closes, so the shared cursor logic follows the
            // panel being opened.
            SelectedInterfaceController.InitSelectedInterface(upPartFirstSelectedObj, upPartCursorRectTransform);

            blockInput = true;
            isDownPart = false;

            if (downPartPanelObj.activeSelf == true)
            {
                downPartAC.Play("DownPartClose");
                downPartSpritesAC.Play("DownPartSpritesClose");
                downPartCursorRectTransform.gameObject.SetActive(false);
            }

            upPartAC.Play("UpPartOpen");
            upPartSpritesAC.Play("UpPartSpritesOpen");
            ShadeCircleAC.Play("ShadeCircleUp");
            

            yield return new WaitForSeconds(0.5f);

            blockInput = false;
            // The old panel is deactivated only after its close animation has had 0.5 s.
            downPartPanelObj.SetActive(false);
        }
    }

    IEnumerator OpenDownPart()
    {
        if (downPartPanelObj.activeSelf == false)
        {
            downPartPanelObj.SetActive(true);
            downPartCursorRectTransform.gameObject.SetActive(true);
            SelectedInterfaceController.InitSelectedInterface(downPartFirstSelectedObj, downPartCursorRectTransform);

            blockInput = true;
            isDownPart = true;

            if (upPartPanelObj.activeSelf == true)
            {
                upPartAC.Play("UpPartClose");
                upPartSpritesAC.Play("UpPartSpritesClose");
                upPartCursorRectTransform.gameObject.SetActive(false);
            }

            downPartAC.Play("DownPartOpen");
            downPartSpritesAC.Play("DownPartSpritesOpen");
            ShadeCircleAC.Play("ShadeCircleDown");
            

            yield return new WaitForSeconds(0.5f);

            blockInput = false;
            upPartPanelObj.SetActive(false);
        }
    }
    #endregion

    void UpdateSelectedLocationSprite()
    {
        if (isSceneTransition == false)
        {
            // Work happens only when the EventSystem's selection changes, not on every frame.
            if (previousSelected != SelectedInterfaceController.currentES.currentSelectedGameObject)
            {
                previousSelected = SelectedInterfaceController.currentES.currentSelectedGameObject;

                // locationsACs and locationButtonObjs are parallel arrays, and a selection that
                // isn't a location button changes no Animator.
                for (int i = 0; i < locationsACs.Length; i++)
                {
                    if (SelectedInterfaceController.currentES.currentSelectedGameObject == locationButtonObjs[i])
                    {
                        locationsACs[previousSelectedID].SetBool("isSelected", false);
                        locationsACs[i].SetBool("isSelected", true);
                        previousSelectedID = i;
                    }
                }
            }
        }
    }

    //---------------------Scene Transition Part---------------------

    public void CallLocationScene(int sceneID)
    {
        // Must be set before ResetSelectInterface nulls currentES; otherwise
        // UpdateSelectedLocationSprite would dereference null on the next frame.
        isSceneTransition = true;
        SaveCurrentLocationID(sceneID);

        this.StartCoroutine(FadeController.FadeOut(sceneID));
        SelectedInterfaceController.ResetSelectInterface();
    }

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

    /// <summary>
    /// Reverse lookup from scene ID to button index. The last match wins, so scene 4 gives 5, scene
    /// 2 gives 7 and scene 0 gives 10. An unlisted ID leaves curLocationID unchanged.
    /// </summary>
    void SaveCurrentLocationID(int sceneID)
    {
        for (int i = 0; i < locationSceneIDs.Length; i++)
        {
            if (locationSceneIDs[i] == sceneID)
            {
                GameController.curLocationID = i;
            }
        }
    }
    
    /// <summary>
    /// Indices below 5 are in the up part, and the rest are in the down part. With curLocationID 7,
    /// button 7 becomes downPartFirstSelectedObj and the down part opens; with the default 0, the
    /// up part opens on button 0. An index past the button array opens no part.
    /// </summary>
    void UpdateFirstSelectedLocation()
    {
        for (int i = 0; i < locationButtonObjs.Length; i++)
        {
            if (GameController.curLocationID == i)
            {
                if (GameController.curLocationID < 5)
                {
                    upPartFirstSelectedObj = locationButtonObjs[i];
                    this.StartCoroutine(OpenUpPart());
                }
                else
                {
                    downPartFirstSelectedObj = locationButtonObjs[i];
                    this.StartCoroutine(OpenDownPart());
                }
            }
        }
    }
}
