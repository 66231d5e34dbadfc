/*
 * Picks a language from the system language in Awake and loads that language's font and battle
 * command labels into static fields that other scripts read.
 */
using UnityEngine;

public class StringsController : MonoBehaviour
{
    public static StringsController instance;

    public static int curLanguage;
    //Fonts
    public static Font curFont;
    public Font[] gameFonts = new Font[3];

    //Arrays String
    public static string[] battleCommandsMenu;

    void Awake()
    {
        instance = this;

        SystemLanguage playerLanguage = Application.systemLanguage;

        // Japanese maps to 2, Portuguese maps to 3, and any other language maps to 1.
        if (playerLanguage.ToString() == "Japanese")
        {
            ChangeLanguage(2);
        }
        else if (Application.systemLanguage.ToString() == "Portuguese")
        {
            ChangeLanguage(3);
        }
        else
        {
            ChangeLanguage(1);
        }
    }

    #region Methods
    public static void ChangeLanguage(int languageID)
    {
        curLanguage = languageID;
        // Language IDs run from 1 to 3 and pick fonts 0 to 2. With three fonts, any other ID
        // throws here.
        curFont = instance.gameFonts[curLanguage - 1];

        //English
        if (languageID == 1)
        {
            // The six labels keep the same order in each language, so callers can index them by
            // command.
            battleCommandsMenu = new string[]{ "Move", "Attack", "Defend", "Use Item", "Rest", "Give Up" };
        }

        //Japanese
        else if (languageID == 2)
        {
            battleCommandsMenu = new string[]{ "", "", "", "", "", "" };
        }

        //Portuguese Br
        else if (languageID == 3)
        {
            battleCommandsMenu = new string[]{ "Mover", "Atacar", "Defender", "Usar Item", "Descansar", "Desistir" };
        }
    }
    #endregion
}
