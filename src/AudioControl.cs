/*
 * Two scene audio players that other scripts reach through static methods and a static instance
 * set in Awake, so each component must have woken before any call. BGM_Controller swaps the music
 * clip on one AudioSource and can resume each theme where it left off, keeping one saved position
 * per theme in a static array that outlives the component. BGS_Controller does the same clip swap
 * for background sound, without saved positions.
 */
using UnityEngine;

#region BGM
public class BGM_Controller : MonoBehaviour
{
    #region Initialization Structure
    public AudioSource source;
    public AudioClip bgmTitleTheme;
    public AudioClip bgmBattleTheme;
    public AudioClip bgmRainCityTheme;
    public AudioClip bgmShadeTheme;
    public AudioClip bgmJoyTheme;
    public AudioClip bgmRepairTheme;
    public AudioClip bgmVictoryTheme;
    
    public static BGM_Controller instance;
    /// <summary>
    /// Slots by theme, as read in PlayBGM: battle 0, title 1, rain city 2, shade 3, joy 4, repair
    /// 5, victory 6. Entries stay 0 until stored, so by default a theme starts from its beginning.
    /// </summary>
    public static float[] musicTime = new float[7];

    void Awake()
    {
        instance = this;
    }
    #endregion

    // Altera BGM
    public static void PlayBGM(BGM_Database currentBGM)
    {
        // curMusic is updated here, so callers need not set it themselves.
        GameController.curMusic = currentBGM;
        switch (currentBGM)
        {                
            case BGM_Database.battleTheme:
                instance.source.clip = instance.bgmBattleTheme;
                instance.source.time = musicTime[0];
                break;
            case BGM_Database.titleTheme:
                instance.source.clip = instance.bgmTitleTheme;
                instance.source.time = musicTime[1];
                break;
            case BGM_Database.rainCityTheme:
                instance.source.clip = instance.bgmRainCityTheme;
                instance.source.time = musicTime[2];
                break;
            case BGM_Database.shadeTheme:
                instance.source.clip = instance.bgmShadeTheme;
                instance.source.time = musicTime[3];
                break;
            case BGM_Database.joyTheme:
                instance.source.clip = instance.bgmJoyTheme;
                instance.source.time = musicTime[4];
                break;
            case BGM_Database.repairTheme:
                instance.source.clip = instance.bgmRepairTheme;
                instance.source.time = musicTime[5];
                break;
            case BGM_Database.victoryTheme:
                instance.source.clip = instance.bgmVictoryTheme;
                instance.source.time = musicTime[6];
                break;
        }
        instance.source.Play();
    }

    /// <summary>
    /// bgmID must be the slot PlayBGM reads for the theme now playing, for example 2 while the rain
    /// city theme plays; the index isn't matched against the clip.
    /// </summary>
    public static void StoreBGM_TimePosition(int bgmID)
    {
        musicTime[bgmID] = instance.source.time;
    }

    public static void ResetBGM_TimePosition(int bgmID)
    {
        musicTime[bgmID] = 0;
    }

    /// <summary>
    /// Stopping doesn't save the position, so call StoreBGM_TimePosition first if the theme should
    /// resume later.
    /// </summary>
    public static void StopBGM()
    {
        instance.source.Stop();
    }

    public static void LoopBGM(bool change)
    {
        instance.source.loop = change;
    }
}
#endregion

#region BGS
public class BGS_Controller : MonoBehaviour
{
    public AudioSource source;
    public AudioClip bgsTemp;

    public static BGS_Controller instance;

    void Awake()
    {
        instance = this;
    }

    public static void PlayBGS(BGS_Database currentBGS)
    {
        // Only the temp value has a case; any other value leaves the current clip in place and
        // plays it again.
        switch (currentBGS)
        {
            case BGS_Database.temp:
                instance.source.clip = instance.bgsTemp;
                break;
        }
        instance.source.Play();
    }
}
#endregion
