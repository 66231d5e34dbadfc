/*
 * Plays named UI sound effects on one AudioSource through a static instance set in Awake;
 * PlayOneShot lets sounds overlap, and a value with no case plays nothing.
 */
using UnityEngine;

public class SFX_Controller : MonoBehaviour
{
    #region Initialization Structure
    public AudioSource source;
    public AudioClip sfxUiCursor;
    public AudioClip sfxUiConfirm;
    public AudioClip sfxUiCancel;
    public AudioClip sfxUiChangeCityPart;

    public static SFX_Controller instance;

    void Awake()
    {
        instance = this;
    }
    #endregion

    public static void PlaySFX(SFX_Database currentSFX)
    {
        switch (currentSFX)
        {
            case SFX_Database.uiCursor:
                instance.source.PlayOneShot(instance.sfxUiCursor);
                break;

            case SFX_Database.uiConfirm:
                instance.source.PlayOneShot(instance.sfxUiConfirm);
                break;

            case SFX_Database.uiCancel:
                instance.source.PlayOneShot(instance.sfxUiCancel);
                break;

            case SFX_Database.uiChangeCityPart:
                instance.source.PlayOneShot(instance.sfxUiChangeCityPart);
                break;    
        }
    }

    public static void StopSFX()
    {
        // Stop also cuts any one-shot sounds still playing on the source.
        instance.source.Stop();
    }
}
