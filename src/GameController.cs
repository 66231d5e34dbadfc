/*
 * Holds static state shared across scenes and hides the mouse cursor; the first instance survives
 * scene loads, and any later copy destroys itself.
 */
using UnityEngine;

public class GameController : MonoBehaviour
{
    public static BGM_Database curMusic;
    public static int tempReloadActionPoints = 4;
    public static int curLocationID;

    static GameController instance;

    void Awake()
    {
        Cursor.visible = false;

        if (instance == null)
        {
            DontDestroyOnLoad(this.gameObject);
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this.gameObject);
        }
    }
}
