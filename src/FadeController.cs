/*
 * Static fade helpers for a full-screen overlay on this object's first child. Each coroutine plays
 * an overlay animation and waits 0.5 s, and the scene-loading FadeOut then switches scene. Callers
 * that wait 0.5 s after starting a fade resume once the screen is fully covered or fully shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FadeController : MonoBehaviour
{
    public static FadeController instance;

    static GameObject fadeImageObject;
    static Animator fadeAC;

    void Awake()
    {
        instance = this;
        // Child 0 must hold the Animator with FadeIn and FadeOut states; it is activated here so
        // the first FadeIn has a visible overlay.
        fadeImageObject = this.gameObject.transform.GetChild(0).gameObject;
        fadeImageObject.SetActive(true);
        fadeAC = fadeImageObject.GetComponent<Animator>();
    }

    #region Fade Methods
    public static IEnumerator FadeIn()
    {
        fadeAC.Play("FadeIn");
        yield return new WaitForSeconds(0.5f);   
    }
    //Load Scene
    public static IEnumerator FadeOut(int sceneID)
    {
        fadeImageObject.SetActive(true);
        fadeAC.Play("FadeOut");
        yield return new WaitForSeconds(0.5f);
        SceneManager.LoadScene(sceneID);
    }
    //No Load Scene
    public static IEnumerator FadeOut()
    {
        fadeImageObject.SetActive(true);
        fadeAC.Play("FadeOut");
        yield return new WaitForSeconds(0.5f);
    }
    #endregion
}
